using ValdanoSimulationTechnologyInfra = Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using BendingModel = Valdano.DradaRio.BendProcessDataModel;
using SpaceClaimInfrastructure = Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;

namespace Valdano.DradaRio.BendMotionController
{
    public class TcOperationWrapper
    {
        private readonly ValdanoSimulationTechnologyInfra.TcOperation mOperation;

        public TcOperationWrapper(ValdanoSimulationTechnologyInfra.TcOperation operation)
        {
            this.mOperation = operation;
            this.Cast();
        }
        public double BendLineLength { get; set; } = 0;
        public double AssemblyTolerance { get; set; } = 0;
        public SpaceClaimInfrastructure.TcPosition StartPoint { get; set; } = new SpaceClaimInfrastructure.TcPosition(0, 0, 0);
        public SpaceClaimInfrastructure.TcPosition EndPoint { get; set; } = new SpaceClaimInfrastructure.TcPosition(0, 0, 0);


        private void Cast()
        {
            if (mOperation == null)
            {
                return;
            }

            var bendOperation = mOperation as BendingModel.TcBendOperation;
            if (bendOperation != null)
            {
                this.BendLineLength = bendOperation.BendLineLength.Value;
                this.AssemblyTolerance = bendOperation.AssemblyTolerance.Value;
                this.StartPoint = bendOperation.StartPoint;
                this.EndPoint = bendOperation.EndPoint;
            }

            var joggleBendOperation = mOperation as BendingModel.TcJoggleBendOperation;
            if (joggleBendOperation != null)
            {
                this.BendLineLength = joggleBendOperation.BendLineLength.Value;
                this.AssemblyTolerance = joggleBendOperation.AssemblyTolerance.Value;
                this.StartPoint = joggleBendOperation.DownwardStartPoint;
                this.EndPoint = joggleBendOperation.DownwardEndPoint;
            }

            var doublewallBendOperation = mOperation as BendingModel.TcDoublewallBendOperation;
            if (doublewallBendOperation != null)
            {
                this.BendLineLength = doublewallBendOperation.BendLineLength.Value;
                this.AssemblyTolerance = doublewallBendOperation.AssemblyTolerance.Value;
                this.StartPoint = doublewallBendOperation.StartPoint;
                this.EndPoint = doublewallBendOperation.EndPoint;
            }

            if (mOperation is BendingModel.TcFormOperation)
            {
                this.BendLineLength = 0;
                this.AssemblyTolerance = 0;
                this.StartPoint = new SpaceClaimInfrastructure.TcPosition(0, 0, 0);
                this.EndPoint = new SpaceClaimInfrastructure.TcPosition(0, 0, 0);
            }
        }
    }
}

/*
 * Reads the bend line length, the assembly tolerance and the start and end points from an
 * operation into plain properties, so callers can read them the same way for any operation
 * subtype. The reading happens once, in the constructor. The wrapper does not read the operation
 * again, so later changes to the operation do not show up here.
 */
using TechnologyProcessDataModel = Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using BendingModel = Valdano.DradaRio.BendProcessDataModel;
using SpaceClaimInfrastructure = Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;

namespace Valdano.DradaRio.BendMotionController
{
    public class TcOperationWrapper
    {
        private readonly TechnologyProcessDataModel.TcOperation mOperation;

        public TcOperationWrapper(TechnologyProcessDataModel.TcOperation operation)
        {
            this.mOperation = operation;
            this.ReadOperationProperties();
        }
        /// <summary>
        /// These defaults of zero and the origin remain when the operation is null or is none of
        /// the handled subtypes.
        /// </summary>
        public double BendLineLength { get; set; } = 0;
        public double AssemblyTolerance { get; set; } = 0;
        public SpaceClaimInfrastructure.TcPosition StartPoint { get; set; } = SpaceClaimInfrastructure.TcPosition.Origin;
        public SpaceClaimInfrastructure.TcPosition EndPoint { get; set; } = SpaceClaimInfrastructure.TcPosition.Origin;


        private void ReadOperationProperties()
        {
            if (mOperation == null)
            {
                return;
            }

            // The subtype checks are separate if statements, not else-if branches. If an operation
            // matches more than one cast, the block that runs last decides the values.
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
                // For a joggle bend, the downward start and end points serve as the ends of the
                // bend line.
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

            // A form operation is set back to zero and the origin. This overrides any values an
            // earlier block wrote if the form operation also matched one of those casts.
            if (mOperation is BendingModel.TcFormOperation)
            {
                this.BendLineLength = 0;
                this.AssemblyTolerance = 0;
                this.StartPoint = SpaceClaimInfrastructure.TcPosition.Origin;
                this.EndPoint = SpaceClaimInfrastructure.TcPosition.Origin;
            }
        }
    }
}

/*
 * Moves a single bend table along its joint axis in response to move-tool transforms, ignoring
 * every other object and doing nothing at the start or end of a move.
 */
using Valdano.DradaRio.AppFW.MoveToolFramework;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;

namespace Valdano.DradaRio.BendMotionController
{
    public class TcAuxiliaryCompMotionController : TcMotionControllerBase
    {
        #region Fields

        private TcBendTable mBendTable;

        #endregion

        public TcAuxiliaryCompMotionController(TcPDMObject aPDMObject)
        {
            // Holds null when the constructor receives anything other than a bend table.
            mBendTable = aPDMObject as TcBendTable;
        }

        public override void MoveObject(TcPDMObject pdmObject, TcTransform transform, bool isFinalTransformation)
        {
            TcBendTable bendTable = pdmObject as TcBendTable;
            
            if (bendTable == null)
                return;

            // set translation only for own bend table
            if (!mBendTable.Equals(bendTable))
                return;

            TcVector tableJointAxis = bendTable.Joint.GetJointAxis();
            // Only the translation projected onto the joint axis is applied. For an axis (0,0,1)
            // and a translation (5,2,10), the table moves by (0,0,10) and the off-axis parts are
            // discarded.
            double translationInAxisDirection = transform.GetTransformComponentData().TranslationVector.Dot(tableJointAxis);

            bendTable.ApplyTransform(TcTransform.CreateTranslation((tableJointAxis.Normalize() * translationInAxisDirection)));
        }

        public override void MoveObjectAtEnd() { }

        public override void MoveObjectAtStart(TcPDMObject pdmObject) { }
    }
}

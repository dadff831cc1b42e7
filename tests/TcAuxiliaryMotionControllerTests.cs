/*
 * Drags auxiliary cell objects and checks where they end up. A bend table follows only the z part
 * of a drag, a controller built for one bend table leaves another table unmoved, and the motion
 * plan takes the whole drag.
 */
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcAuxiliaryMotionControllerTests
    {
        [Fact]
        public void TheBendTableFollowsOnlyItsJointAxis()
        {
            var host = new TcExampleHost();
            // Of the drag (0.1, 0, 0.05), the table keeps x 0 and takes z 0.05.
            host.Drag(host.BendTable, new TcVector(0.1, 0, 0.05));

            TcVector position = host.BendTable.GetAbsoluteTransform().Translation;
            Assert.Equal(0, position.X, 6);
            Assert.Equal(0.05, position.Z, 6);
        }

        [Fact]
        public void AnotherBendTableIsLeftAlone()
        {
            var host = new TcExampleHost();
            var otherTable = new TcBendTable();
            TiMotionController controller = host.MotionControllerFactory.CreateMotionController(host.BendTable, host.Repository);
            controller.MoveObject(otherTable, TcTransform.CreateTranslation(new TcVector(0, 0, 0.05)), true);

            Assert.Equal(0, otherTable.GetAbsoluteTransform().Translation.Z, 6);
        }

        [Fact]
        public void TheMotionPlanMovesByTheDrag()
        {
            var host = new TcExampleHost();
            host.Drag(host.MotionPlan, new TcVector(0.1, 0.2, 0.3));

            // The control point controller sets drag * start transform. The plan starts
            // untranslated, so it ends at the drag vector itself.
            Assert.Equal("(0.1, 0.2, 0.3)", host.MotionPlan.GetAbsoluteTransform().Translation.ToString());
        }
    }
}

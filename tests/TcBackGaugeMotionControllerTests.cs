/*
 * Drags the back gauge fingers and checks where each finger ends, the task queued for the move,
 * and when it snaps to a stop of the part. The right finger starts at (2.2, 0.3, 0). A drag ending
 * close to a stop snaps to it unless left control is held, and a drag beyond the snap distance
 * keeps its raw end point.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.BaseFramework.AppFWInterface;
using Valdano.DradaRio.AppFW.MoveToolFramework.Confinements;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcBackGaugeMotionControllerTests
    {
        private readonly TcExampleHost mHost = new TcExampleHost();

        /// <summary>
        /// Reads the single Backgauge_MoveBackgauge task; Single throws when a test queued none or
        /// several.
        /// </summary>
        private TcMoveBackgaugeFingerParam Task => (TcMoveBackgaugeFingerParam)mHost.TaskFactory.Tasks.Single(t => t.TaskType.Name == "Backgauge_MoveBackgauge").Parameter;

        [Fact]
        public void AFingerEndingCloseToThePartEdgeSnapsToTheStop()
        {
            TcBackGaugeFinger finger = mHost.Fingers["Right"];
            // Dragging y by -0.04 would end at 0.26, which is 0.01 from Stop1 at y 0.25. The
            // finger therefore snaps to 0.25, and the task records Stop1 for bend 0 with neither
            // manual nor coupled motion.
            mHost.Drag(finger, new TcVector(0, -0.04, 0));

            Assert.Equal("(2.2, 0.25, 0)", finger.CurrentFingerOrigin.ToString());
            Assert.Same(finger, Task.BackGaugeFinger);
            Assert.Equal(0, Task.BendIndex);
            Assert.Equal("Stop1 at (2.2, 0.25, 0)", Task.ClosestStrategy.ToString());
            Assert.False(Task.IsManualPositioining);
            Assert.False(Task.IsCoupledMotion);
        }

        /// <summary>
        /// The left finger dragged 2.0 along x stops at x 2.1, short of the right finger at 2.2.
        /// The right finger dragged 1.0 along y stops at y 0.6.
        /// </summary>
        [Theory]
        [InlineData("Left", 2.0, 0, "(2.1, 0.3, 0)")]
        [InlineData("Right", 0, 1.0, "(2.2, 0.6, 0)")]
        public void AFingerStaysInItsBoundsAndClearOfItsNeighbour(string side, double dx, double dy, string expected)
        {
            mHost.Drag(mHost.Fingers[side], new TcVector(dx, dy, 0));

            Assert.Equal(expected, mHost.Fingers[side].CurrentFingerOrigin.ToString());
        }

        /// <summary>
        /// A +0.1 drag ends at y 0.4, too far from the stop to snap. A -0.04 drag with left control
        /// held keeps its raw 0.26 and marks the move manual.
        /// </summary>
        [Theory]
        [InlineData(0.1, false, "Unknown at (2.2, 0.4, 0)")]
        [InlineData(-0.04, true, "Unknown at (2.2, 0.26, 0)")]
        public void NoSnapBeyondTheSnapDistanceOrWithCtrlHeld(double dy, bool ctrl, string strategy)
        {
            if (ctrl)
            {
                TcKeyboard.PressedKeys.Add(TeKey.LeftControl);
            }

            mHost.Drag(mHost.Fingers["Right"], new TcVector(0, dy, 0));

            Assert.Equal(strategy, Task.ClosestStrategy.ToString());
            Assert.Equal(ctrl, Task.IsManualPositioining);
        }

        [Fact]
        public void MoveBeforeStartDoesNothingAndCancelLeavesNoTask()
        {
            TcBackGaugeFinger finger = mHost.Fingers["Right"];
            TiMotionController controller = mHost.MotionControllerFactory.CreateMotionController(finger, mHost.Repository);
            // MoveObject without a prior MoveObjectAtStart leaves the finger at its start point.
            controller.MoveObject(finger, TcTransform.CreateTranslation(new TcVector(0, -0.04, 0)), true);
            Assert.Equal("(2.2, 0.3, 0)", finger.CurrentFingerOrigin.ToString());

            // A cancelled drag queues no task.
            mHost.Drag(finger, new TcVector(0, -0.04, 0), cancel: true);
            Assert.Empty(mHost.TaskFactory.Tasks);
        }
    }
}

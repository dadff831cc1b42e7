/*
 * Drives the tool assembly L1 through motion-controller drags on an example host, then checks its
 * placement, the recorded positioning task, the commands run, the part offset, the reported
 * messages and the preview colour. xUnit creates a new class instance for each test, so each test
 * gets a fresh host, and L1 starts at x 0.5 in every case.
 */
using System.Drawing;
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SystemFW.Helper;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcToolMotionControllerTests
    {
        private readonly TcExampleHost mHost = new TcExampleHost();

        private TcToolAssembly L1 => mHost.ToolAssemblies["L1"];

        /// <summary>
        /// Element (0,3) is the x translation of the absolute transform.
        /// </summary>
        private double L1X => L1.GetAbsoluteTransform().GetElement(0, 3);

        /// <summary>
        /// Single throws unless exactly one task of that type exists, so every read also checks
        /// that one positioning task was recorded.
        /// </summary>
        private double TaskPosition => ((TcToolAssemblyPositionParam)mHost.TaskFactory.Tasks.Single(t => t.TaskType.Name == "ToolingPlan_SetPositionOfToolAssembly").Parameter).Position;

        [Fact]
        public void DraggingL1SetsItsPositionAndMovesThePartOfItsOperation()
        {
            mHost.Drag(L1, new TcVector(0.2, 0, 0));

            // The start of 0.5 plus the 0.2 drag gives 0.7, compared to six decimal places.
            Assert.Equal(0.7, L1X, 6);
            Assert.Equal(0.7, TaskPosition, 6);
            Assert.Equal(1, mHost.Commands.Commands.Single(c => c.Name == "MoveCmd").ExecutionCount);
            Assert.Equal(0.2, TcKernelInteractionHandler.PartOffsets[0], 6);
        }

        /// <summary>
        /// From 0.5, a 2.0 drag would reach 2.5 but stops at 2.25, and a -1.0 drag would reach -0.5
        /// but stops at -0.05.
        /// </summary>
        [Theory]
        [InlineData(2.0, 2.25)]
        [InlineData(-1.0, -0.05)]
        public void DraggingBeyondTheRetainerStopsAtTheBoundary(double dx, double expected)
        {
            mHost.Drag(L1, new TcVector(dx, 0, 0));

            Assert.Equal(expected, L1X, 6);
            Assert.Equal(expected, TaskPosition, 6);
        }

        [Theory]
        [InlineData(0.35, 23313031, null)]
        [InlineData(0.295, 23313051, "10 mm")]
        public void EndingTooCloseToAnotherAssemblyPutsItBack(double dx, int messageId, string gap)
        {
            mHost.Drag(L1, new TcVector(dx, 0, 0));

            TcReportedMessage message = TcMessageUtility.Reported.Single();
            Assert.Equal(messageId, message.Id);
            // SingleOrDefault yields null when the message has no arguments, which matches the
            // first case.
            Assert.Equal(gap, message.Arguments.SingleOrDefault());
            Assert.Equal(0.5, L1X, 6);
            Assert.Equal(0.5, TaskPosition, 6);
        }

        /// <summary>
        /// MoveObject is called without finishing the drag, so the colour that is read is the
        /// preview shown during the drag.
        /// </summary>
        [Theory]
        [InlineData(0.35, "Red")]
        [InlineData(-0.52, "DarkOrange")]
        [InlineData(0.1, "DarkGray")]
        public void ThePreviewColourShowsOverlapAndLeftExtent(double dx, string colour)
        {
            TiMotionController controller = StartDrag();
            controller.MoveObject(L1, TcTransform.CreateTranslation(new TcVector(dx, 0, 0)), false);

            Assert.Equal(Color.FromName(colour), L1.GetComponentForElement().Color);
        }

        [Fact]
        public void CancelRestoresPlacementAndColourWithoutATask()
        {
            TiMotionController controller = StartDrag();
            controller.MoveObject(L1, TcTransform.CreateTranslation(new TcVector(0.35, 0, 0)), false);
            controller.CancelOperation();

            Assert.Equal(0.5, L1X, 6);
            Assert.Equal(TcToolLoader.ToolColor, L1.GetComponentForElement().Color);
            // A null graphic shows that cancelling leaves no preview graphic behind.
            Assert.Null(mHost.Repository.Resolve(L1).Graphic);
            Assert.Empty(mHost.TaskFactory.Tasks);
        }

        [Fact]
        public void CancelBeforeAnyStepKeepsThePlacementOfAnEarlierMove()
        {
            // Starting again on the returned controller begins from the already moved 0.7, so
            // cancelling keeps that position.
            TiMotionController controller = mHost.Drag(L1, new TcVector(0.2, 0, 0));
            controller.MoveObjectAtStart(L1);
            controller.CancelOperation();

            Assert.Equal(0.7, L1X, 6);
        }

        [Fact]
        public void MoveBeforeStartDoesNothing()
        {
            // MoveObject comes with no MoveObjectAtStart first, so a single message id is logged
            // and L1 stays at 0.5.
            TiMotionController controller = mHost.MotionControllerFactory.CreateMotionController(L1, mHost.Repository);
            controller.MoveObject(L1, TcTransform.CreateTranslation(new TcVector(0.2, 0, 0)), true);

            Assert.Equal(23313024, TcMessageUtility.Logged.Single());
            Assert.Equal(0.5, L1X, 6);
        }

        /// <summary>
        /// Selects L1 before the controller is created and started.
        /// </summary>
        private TiMotionController StartDrag()
        {
            mHost.ResourceManager.SelectionManager.Select(L1);
            TiMotionController controller = mHost.MotionControllerFactory.CreateMotionController(L1, mHost.Repository);
            controller.MoveObjectAtStart(L1);
            return controller;
        }
    }
}

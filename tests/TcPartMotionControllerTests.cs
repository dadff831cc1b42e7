/*
 * Drags the part and checks the part and back gauge offsets the kernel handler records under each
 * operation's key, and the task queued for the move. A completed drag queues a
 * PartPosition_MovePart task for the current operation. A cancelled drag puts the part back and
 * queues nothing, and an operation that is no bend leaves the offsets empty.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendInfrastructureInterface;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcPartMotionControllerTests
    {
        [Fact]
        public void DraggingThePartQueuesItsMoveAndMovesTheBackGauge()
        {
            var host = new TcExampleHost();
            // A 0.1 drag along x moves both the part and the back gauge under key 0 by 0.1. The
            // task carries no tool assembly and aligns to the tool assembly reference point.
            host.Drag(host.Part, new TcVector(0.1, 0, 0));

            Assert.Equal(0.1, TcKernelInteractionHandler.TransientPartOffsets[0], 6);
            Assert.Equal(0.1, TcKernelInteractionHandler.BackGaugeOffsets[0], 6);
            var param = (TcMoveToolAssemblyParam)host.TaskFactory.Tasks.Single(t => t.TaskType.Name == "PartPosition_MovePart").Parameter;
            Assert.Same(host.Sequence[0], param.Operation);
            Assert.Null(param.ToolAssembly);
            Assert.Equal(TeMovableObjectType.Part, param.MovableObjectType);
            Assert.Equal(TePartAlignment.ToolAssemblyRefPointAlignment, param.PartAlignment);
        }

        [Fact]
        public void EachMoveAddsItsIncrementAndCancelMovesThePartBack()
        {
            var host = new TcExampleHost();
            // The drag covers 0.3 in three steps. After step n the transient offset is 0.1 * n,
            // the sum of the increments so far. Cancelling returns both offsets to 0 and queues
            // nothing.
            host.Drag(host.Part, new TcVector(0.3, 0, 0), cancel: true, steps: 3,
                afterStep: step => Assert.Equal(0.1 * step, TcKernelInteractionHandler.TransientPartOffsets[0], 6));

            Assert.Equal(0, TcKernelInteractionHandler.TransientPartOffsets[0], 6);
            Assert.Equal(0, TcKernelInteractionHandler.PartOffsets[0], 6);
            Assert.Empty(host.TaskFactory.Tasks);
        }

        [Fact]
        public void AnOperationThatIsNoBendMovesNothingInTheKernel()
        {
            // Bend index 3 selects the operation that is no bend, so neither offset collection
            // gets an entry.
            var host = new TcExampleHost(bendIndex: 3);
            host.Drag(host.Part, new TcVector(0.1, 0, 0));

            Assert.Empty(TcKernelInteractionHandler.TransientPartOffsets);
            Assert.Empty(TcKernelInteractionHandler.BackGaugeOffsets);
        }
    }
}

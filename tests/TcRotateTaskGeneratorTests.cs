/*
 * Turns tool assemblies and the part through the generators the factory returns. It checks how
 * often the turn command runs, the queued rotation task, and the messages reported and logged. L1
 * is turned by one run of TurnPositionCmd, and L2 is refused with a message. The part queues a
 * PartOrientation_RotatePart task for the current bend, unless it sits on the form bend at index
 * 2, where an information message is given instead.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendMotionController;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SystemFW.Helper;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcRotateTaskGeneratorTests
    {
        [Theory]
        [InlineData("L1", 1, null)]
        [InlineData("L2", 0, 23313025)]
        public void TurningAToolAssemblyRunsTheTurnCommandUnlessItServesAFold(string name, int executions, int? messageId)
        {
            var host = new TcExampleHost();
            // Rotate returns true for L2 as well, even though the turn command does not run.
            Assert.True(Rotate(host, host.ToolAssemblies[name]));

            Assert.Equal(executions, host.Commands.Commands.Single(c => c.Name == "TurnPositionCmd").ExecutionCount);
            // SingleOrDefault gives null when nothing was reported, matching the L1 case's null
            // id. Casting the logged ints to int? lets the log give that same null.
            Assert.Equal(messageId, TcMessageUtility.Reported.SingleOrDefault()?.Id);
            Assert.Equal(messageId, TcMessageUtility.Logged.Cast<int?>().SingleOrDefault());
        }

        [Fact]
        public void TurningThePartQueuesItsRotationForTheCurrentBend()
        {
            var host = new TcExampleHost();
            Assert.True(Rotate(host, host.Part));

            var param = (TcBendTaskParam)host.TaskFactory.Tasks.Single(t => t.TaskType.Name == "PartOrientation_RotatePart").Parameter;
            // For bend index 0, the task lists the single bend 0.
            Assert.Equal(0, param.BendIndex);
            Assert.Equal(new[] { 0 }, param.BendIndicies);
            Assert.Equal(1, host.PropertyPages.RefreshCount);
        }

        [Fact]
        public void APartOnAFormBendIsNotTurned()
        {
            var host = new TcExampleHost(bendIndex: 2);
            Rotate(host, host.Part);

            Assert.Equal(TeMessageType.Information, TcMessageUtility.Reported.Single(m => m.Id == 23315017).Type);
            Assert.Equal(23315017, TcMessageUtility.Logged.Single());
            Assert.Empty(host.TaskFactory.Tasks);
        }

        [Fact]
        public void OnlyToolAssembliesAndThePartHaveAGenerator()
        {
            var host = new TcExampleHost();

            // A partial bend state gets the part generator. A back gauge finger gets none, so
            // Rotate would throw for it.
            Assert.IsType<TcPartRotateTaskGenerator>(host.RotateTaskGeneratorFactory.CreateRotateTaskGenerator(new TcPartialBendState()));
            Assert.Null(host.RotateTaskGeneratorFactory.CreateRotateTaskGenerator(host.Fingers["Left"]));
        }

        private static bool Rotate(TcExampleHost host, TcPDMObject selected) => host.RotateTaskGeneratorFactory.CreateRotateTaskGenerator(selected).CreateAndExecuteRotateTask(selected);
    }
}

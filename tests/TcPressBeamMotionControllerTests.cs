/*
 * Drags the press beam and checks how it steps the bend simulation and places the beam and upper
 * tools. With frames, each drag step moves the frame by one towards the bend frame, operation
 * index * 10 + 5, and the frame holds once it gets there. Without frames, the beam and upper tools
 * follow the drag directly. The upper tools carried are those in the tool setup when a move
 * starts.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcPressBeamMotionControllerTests
    {
        [Fact]
        public void LoweringTheBeamStepsTheSimulationToTheBendFrameAndBack()
        {
            var host = new TcExampleHost();
            // Operation 0 starts at frame 0 with bend frame 5. Steps 1 to 5 reach it and steps 6
            // and 7 stay there; the drag then ends back at frame 0 with nothing selected.
            host.Drag(host.PressBeam, new TcVector(0, 0, -0.07), steps: 7,
                afterStep: step => Assert.Equal(System.Math.Min(step, 5), host.Simulation.SimulationManager.State.Frame));

            Assert.Equal(0, host.Simulation.SimulationManager.State.Frame);
            Assert.Empty(host.ResourceManager.GetSelectedObjects());
        }

        [Fact]
        public void RaisingTheBeamStepsTheSimulationBack()
        {
            var host = new TcExampleHost(bendIndex: 1);
            // Bend index 1 starts at frame 10, and raising the beam steps the frame down to 9 and
            // then 8.
            host.Drag(host.PressBeam, new TcVector(0, 0, 0.02), steps: 2,
                afterStep: step => Assert.Equal(10 - step, host.Simulation.SimulationManager.State.Frame));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutFramesTheBeamAndUpperToolsArePlacedAndPutBack(bool withoutSequence)
        {
            var host = new TcExampleHost();
            // With no operations the story board has 0 * 10 = 0 frames. With the sequence removed
            // as well, the null check still gives a count of 0.
            host.Sequence.Operations.Clear();
            if (withoutSequence)
            {
                host.DataScope.Roots.Remove(host.Sequence);
            }

            TcComponent upperTools = host.ToolAssemblies["U1"].GetComponentForElement();
            // Each -0.02 step lowers the beam and U1 together while L1 stays at z 0. Afterwards
            // the beam is back at z 0 and U1 at its placement (0.45, 0, 0).
            host.Drag(host.PressBeam, new TcVector(0, 0, -0.04), steps: 2, afterStep: step =>
            {
                Assert.Equal(-0.02 * step, host.PressBeam.GetComponentForElement().GetPlacementMatrix().Translation.Z, 6);
                Assert.Equal(-0.02 * step, upperTools.GetPlacementMatrix().Translation.Z, 6);
                Assert.Equal(0, host.ToolAssemblies["L1"].GetComponentForElement().GetPlacementMatrix().Translation.Z, 6);
            });

            Assert.Equal(0, host.PressBeam.GetComponentForElement().GetPlacementMatrix().Translation.Z, 6);
            Assert.Equal("(0.45, 0, 0)", upperTools.GetPlacementMatrix().Translation.ToString());
        }

        [Fact]
        public void ASecondMoveCarriesOnlyTheUpperToolsOfTheSetupAtItsStart()
        {
            var host = new TcExampleHost(withSimulation: false);
            TiMotionController controller = host.Drag(host.PressBeam, new TcVector(0, 0, -0.02));
            // U1 leaves the tool setup before the second move starts, so that move does not carry
            // it and U1 stays at z 0.
            host.ToolSetup.ToolAssemblyPositions.Remove(host.ToolAssemblies["U1"]);
            controller.MoveObjectAtStart(host.PressBeam);
            controller.MoveObject(host.PressBeam, TcTransform.CreateTranslation(new TcVector(0, 0, -0.02)), true);

            Assert.Equal(0, host.ToolAssemblies["U1"].GetComponentForElement().GetPlacementMatrix().Translation.Z, 6);
        }
    }
}

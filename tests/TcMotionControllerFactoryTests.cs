/*
 * Checks which motion controller the factory builds for each object of the example cell, with null
 * for an operation of the sequence. It also checks that the entry point returns 2 when --bend is
 * not a number.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcMotionControllerFactoryTests
    {
        [Fact]
        public void EachObjectOfTheCellGetsItsController()
        {
            var host = new TcExampleHost();
            // Gives the controller's type name, or null when the factory builds none.
            string Controller(object o) => host.MotionControllerFactory.CreateMotionController(o, host.Repository)?.GetType().Name;

            Assert.All(host.Fingers.Values, f => Assert.Equal("TcBackGaugeMotionController", Controller(f)));
            Assert.Equal("TcPartMotionController", Controller(host.Part));
            Assert.All(host.ToolAssemblies.Values, a => Assert.Equal("TcToolMotionController", Controller(a)));
            Assert.Equal("TcControlPointMotionController", Controller(host.MotionPlan));
            Assert.Equal("TcAuxiliaryCompMotionController", Controller(host.BendTable));
            Assert.Equal("TcPressBeamMotionController", Controller(host.PressBeam));
            Assert.Null(Controller(host.Sequence[0]));
        }

        [Fact]
        public void ANonNumericOptionGivesTheUsage()
        {
            Assert.Equal(2, Program.Main(new[] { "controllers", "--bend", "x" }));
        }
    }
}

/*
 * Reads bend line length and start point through the wrapper for three operations. Operation 3,
 * which the part tests use as an operation that is no bend, gives length 0 and the origin.
 */
using BendMotionExample;
using Valdano.DradaRio.BendMotionController;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcOperationWrapperTests
    {
        [Theory]
        [InlineData(0, 0.7, "(0.55, 0.25, 0)")]
        [InlineData(1, 0.5, "(1.65, 0.19, 0)")]
        [InlineData(3, 0, "(0, 0, 0)")]
        public void TheWrapperReadsEachKindOfOperation(int index, double bendLine, string start)
        {
            var host = new TcExampleHost();
            var wrapper = new TcOperationWrapper(host.Sequence[index]);

            Assert.Equal(bendLine, wrapper.BendLineLength, 6);
            Assert.Equal(start, wrapper.StartPoint.ToString());
        }
    }
}

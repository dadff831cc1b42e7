/*
 * Checks the align conditions the factory builds for pairs of cell objects, and what aligning does
 * to the example cell. It covers where a tool assembly lands along x, which task is queued, and
 * which message is reported when an alignment is refused. Most tests go through Align, which
 * builds the condition for a movable and a fixed object and aligns them. Results are then read
 * with X and from the host's task and message collections.
 */
using System.Linq;
using BendMotionExample;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendInfrastructureInterface;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW.Helper;
using Xunit;

namespace BendMotionController.Tests
{
    public class TcAlignConditionTests
    {
        /// <summary>
        /// Tests that need another bend index build their own host. xUnit creates a new instance of
        /// the class for each test, so changes one test makes to mHost never reach another.
        /// </summary>
        private readonly TcExampleHost mHost = new TcExampleHost();

        [Fact]
        public void AligningU1ToL1MovesItAndQueuesItsPosition()
        {
            // U1 is an upper and L1 a lower assembly, so the pair is not both upper or both lower
            // and the setup is valid. START puts U1 at x 0.5, and the single queued task carries
            // the same 0.5.
            TiAlignCondition condition = Align("U1", "L1", TeAlignmentPosition.START);

            Assert.False(condition.IsBothUpperOrLower(mHost.ToolAssemblies["U1"], mHost.ToolAssemblies["L1"]));
            Assert.True(condition.IsValidToolSetUp(mHost.ToolAssemblies["U1"], mHost.ToolAssemblies["L1"]));
            Assert.Equal(0.5, X("U1"), 6);
            Assert.Equal(0.5, ((TcToolAssemblyPositionParam)mHost.TaskFactory.Tasks.Single().Parameter).Position, 6);
            // One alignment refreshes the property pages once.
            Assert.Equal(1, mHost.PropertyPages.RefreshCount);
        }

        [Fact]
        public void AligningThePartQueuesItsMoveForTheCurrentBend()
        {
            // Bend index 1 makes the queued part move refer to the second operation of the
            // sequence.
            var host = new TcExampleHost(bendIndex: 1);
            TiAlignCondition condition = host.AlignConditionFactory.CreateAlignCondition(host.Part, host.ToolAssemblies["L2"], host.Repository, host.ResourceManager);
            condition.AlignObjects(host.Part, host.ToolAssemblies["L2"], TeAlignmentPosition.Top);

            var param = (TcMoveToolAssemblyParam)host.TaskFactory.Tasks.Single(t => t.TaskType.Name == "PartPosition_MovePart").Parameter;
            Assert.Same(host.Sequence[1], param.Operation);
            Assert.Same(host.ToolAssemblies["L2"], param.ToolAssembly);
            Assert.Equal(TePartAlignment.Top, param.PartAlignment);
            // Aligning the part leaves the view navigation without a pending collision check and
            // reports no message.
            Assert.False(host.ViewNavigation.IsRequiredToCheckCollision);
            Assert.Empty(TcMessageUtility.Reported);
        }

        [Theory]
        [InlineData("part", "L1", "TcBendOperationToolAssemblyAlignCondition")]
        [InlineData("bend", "bend", "TcBendOperationToolAssemblyAlignCondition")]
        [InlineData("L2", "L1", "TcToolAssemblyPairAlignCondition")]
        [InlineData("tool", "L1", "TcToolAssemblyPairAlignCondition")]
        [InlineData("finger", "L1", null)]
        public void TheFactoryChoosesTheConditionForThePair(string movable, string fixedObject, string expected)
        {
            // A back gauge finger gets no condition, and condition?.GetType() turns that null into
            // a null name. A single tool of L2 gets the same pair condition as an assembly. A bend
            // paired with itself gets the bend-operation condition.
            TiAlignCondition condition = mHost.AlignConditionFactory.CreateAlignCondition(Find(movable), Find(fixedObject), mHost.Repository, mHost.ResourceManager);

            Assert.Equal(expected, condition?.GetType().Name);
        }

        [Fact]
        public void WithOnlyTheMovableObjectThePartGetsACondition()
        {
            // With the overload that takes no fixed object, the part gets a condition and the tool
            // assembly L1 gets null.
            Assert.NotNull(mHost.AlignConditionFactory.CreateAlignCondition(mHost.Part, mHost.Repository));
            Assert.Null(mHost.AlignConditionFactory.CreateAlignCondition(mHost.ToolAssemblies["L1"], mHost.Repository));
        }

        /// <summary>
        /// Unrotated, START, CENTER and END put U1 at 0.5, 0.45 and 0.4, steps of 0.05 along x. A
        /// rotated U1 at START lands at 1.4 instead of 0.5.
        /// </summary>
        [Theory]
        [InlineData(TeAlignmentPosition.START, false, 0.5)]
        [InlineData(TeAlignmentPosition.CENTER, false, 0.45)]
        [InlineData(TeAlignmentPosition.END, false, 0.4)]
        [InlineData(TeAlignmentPosition.START, true, 1.4)]
        public void ThePositionGivesTheOffset(TeAlignmentPosition position, bool rotated, double expectedX)
        {
            mHost.ToolAssemblies["U1"].IsRotated = rotated;
            Align("U1", "L1", position);

            Assert.Equal(expectedX, X("U1"), 6);
        }

        [Theory]
        [InlineData("L2", "L1", "L1", 0.5, TeAlignmentPosition.START, 23313032)]
        [InlineData("U1", "L2", "L2", 2.5, TeAlignmentPosition.END, 23313029)]
        [InlineData("L2", "U1", "U1", 2.5, TeAlignmentPosition.END, 23313030)]
        public void AnAlignmentOutsideTheExtentsIsRefused(string movable, string fixedName, string placed, double placedAt, TeAlignmentPosition position, int messageId)
        {
            // Placing the named assembly at placedAt pushes the alignment past the extents. Each
            // case reports its own message id, leaves the movable assembly at its earlier x and
            // queues no task.
            mHost.ToolSetup.ToolAssemblyPositions[mHost.ToolAssemblies[placed]] = placedAt;
            double before = X(movable);
            Align(movable, fixedName, position);

            Assert.Equal(messageId, TcMessageUtility.Reported.Single().Id);
            Assert.Equal(before, X(movable), 6);
            Assert.Empty(mHost.TaskFactory.Tasks);
        }

        [Fact]
        public void AZBendAssemblyIsNotAlignedWithAnotherKind()
        {
            // With L2 marked as a Z-bend assembly, aligning the ordinary U1 to it does nothing: U1
            // stays at 0.45 and no task is queued.
            mHost.ToolAssemblies["L2"].IsZBendAssembly = true;
            Align("U1", "L2", TeAlignmentPosition.START);

            Assert.Equal(0.45, X("U1"), 6);
            Assert.Empty(mHost.TaskFactory.Tasks);
        }

        [Fact]
        public void AligningALowerAssemblyMovesThePartOfItsOperations()
        {
            // Aligning the lower L1 to U1 puts L1 at 0.45 and shifts the part under key 0 by
            // -0.05, while key 1 gets no entry in PartOffsets.
            Align("L1", "U1", TeAlignmentPosition.START);

            Assert.Equal(0.45, X("L1"), 6);
            Assert.Equal(-0.05, TcKernelInteractionHandler.PartOffsets[0], 6);
            Assert.False(TcKernelInteractionHandler.PartOffsets.ContainsKey(1));
        }

        [Theory]
        [InlineData("L1", true, 23313023, 0)]
        [InlineData("L2", false, 23315016, 1)]
        public void TheReferenceAssemblyIsCheckedForTheBend(string assembly, bool unserved, int messageId, int tasks)
        {
            // Removing operation 0 from OperationAssemblies means L1 serves no bend there, so
            // aligning the part to it reports a message and queues nothing. With L2 a different
            // message is reported, but its task is still queued.
            if (unserved)
            {
                mHost.ToolSetup.OperationAssemblies.Remove(mHost.Sequence[0]);
            }

            Align("part", assembly, TeAlignmentPosition.Middle);

            Assert.Equal(messageId, TcMessageUtility.Reported.Single().Id);
            Assert.Equal(tasks, mHost.TaskFactory.Tasks.Count);
        }

        /// <summary>
        /// Builds the condition and aligns the same two objects. A null condition from the factory
        /// would throw a NullReferenceException here, so Align is only called for pairs that get
        /// one.
        /// </summary>
        private TiAlignCondition Align(string movable, string fixedName, TeAlignmentPosition position)
        {
            TiAlignCondition condition = mHost.AlignConditionFactory.CreateAlignCondition(Find(movable), Find(fixedName), mHost.Repository, mHost.ResourceManager);
            condition.AlignObjects(Find(movable), Find(fixedName), position);
            return condition;
        }

        /// <summary>
        /// Maps test names to cell objects: bend is the first operation, tool the first tool of L2
        /// and finger the left finger. Any other name is looked up in ToolAssemblies.
        /// </summary>
        private TcPDMObject Find(string name)
        {
            switch (name)
            {
                case "part": return mHost.Part;
                case "bend": return mHost.Sequence[0];
                case "tool": return mHost.ToolAssemblies["L2"].GetTools().First();
                case "finger": return mHost.Fingers["Left"];
                default: return mHost.ToolAssemblies[name];
            }
        }

        /// <summary>
        /// Element (0, 3) of the absolute 4x4 transform is its x translation.
        /// </summary>
        private double X(string name) => mHost.ToolAssemblies[name].GetAbsoluteTransform().GetElement(0, 3);
    }
}

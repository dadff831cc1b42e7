using System;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.MoveToolFramework;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using BendingModelCommon = Valdano.DradaRio.BendInfrastructureInterface;

namespace Valdano.DradaRio.BendMotionController
{
    /// <summary>
    /// Class defining the motion controller for the part.
    /// </summary>
    /// <seealso cref="TcMotionControllerBase" />
    /// <seealso cref="Valdano.DradaRio.AppFW.ViewManagement.TiMotionController" />
    public sealed class TcPartMotionController : TcMotionControllerBase
    {
        /// <summary>
        /// The data scope
        /// </summary>
        private readonly TiDataScope mDataScope;

        /// <summary>
        /// The task factory
        /// </summary>
        private readonly TiTaskFactory mTaskFactory;

        /// <summary>
        /// The view navigation manager
        /// </summary>
        private readonly TiViewNavigationManager mViewNavigationManager;

        /// <summary>
        /// The part offset is used to take care of the changes caused due to moving the part, for the next iteration.
        /// </summary>
        private double mPartOffset;

        /// <summary>
        /// Set in MoveObjectAtStart. MoveObject, MoveObjectAtEnd and the kernel calls depend on it.
        /// </summary>
        private TcBendSequence mBendSequence;

        private TcOperation mOperation;

        /// <summary>
        /// Initializes a new instance of the <see cref="TcPartMotionController"/> class.
        /// </summary>
        /// <param name="dataScope">The data scope.</param>
        /// <param name="viewNavigationManager">The view navigation manager.</param>
        /// <param name="taskFactory">The task factory</param>
        /// <param name="customObjectRepository">The custom object repository</param>
        public TcPartMotionController(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory, TiCustomObjectRepository customObjectRepository)
        {
            mDataScope = dataScope;
            mViewNavigationManager = viewNavigationManager;
            mTaskFactory = taskFactory;
        }

        /// <summary>
        /// Cleanup Work post the MoveStart is processed.
        /// </summary>
        /// <param name="pdmObject">The PDM object.</param>
        public override void MoveObjectAtStart(TcPDMObject pdmObject)
        {
            // Must run before any other move call, otherwise the sequence and operation are still
            // null. Each drag starts again from offset zero.
            mBendSequence = mDataScope.GetPDMObject<TcBendSequence>();
            mOperation = mBendSequence[this.mViewNavigationManager.CurrentBendOperationIndex];
            this.mPartOffset = 0;
        }

        /// <summary>
        /// Moves the object.
        /// </summary>
        /// <param name="pdmObject">The PDM object.</param>
        /// <param name="translateInX">The translate in x direction.</param>
        /// <param name="isFinalTransformation">if set to <c>true</c> [is final transformation].</param>
        public override void MoveObject(TcPDMObject pdmObject, TcTransform translateInX, bool isFinalTransformation)
        {
            // Only the x translation is used. It is the total since the drag started, so only the
            // change since the last call is sent: totals 2, 5 and 9 send 2, 3 and 4.
            var partOffset = translateInX.GetTransformComponentData().TranslationVector.GetX();

            // For an operation that is not a bend operation, nothing moves, but the offset is
            // still tracked.
            TriggerKernelMove(mOperation as TcBendOperation, partOffset - this.mPartOffset, true);

            this.mPartOffset = partOffset;
        }

        /// <summary>
        /// Move Completed.
        /// </summary>
        public override void MoveObjectAtEnd()
        {
            // The part position task is queued with no reference assembly and with reference point
            // alignment. The fingers are then moved by the total drag offset.
            TcMoveToolAssemblyParam moveAssemblyParam = new TcMoveToolAssemblyParam(mOperation, null,
            0, BendingModelCommon.TeMovableObjectType.Part, BendingModelCommon.TePartAlignment.ToolAssemblyRefPointAlignment);

            this.mTaskFactory.CreateAndQueueTask(new TcTaskTypeIdentification("PartPosition_MovePart"), moveAssemblyParam);
            TriggerMoveBackgaugeFingers(mOperation as TcBendOperation, this.mPartOffset);
        }

        /// <summary>
        /// Cleanup Work post the move is canceled.
        /// </summary>
        protected override void OperationCanceled()
        {
            //After cancel move, we are triggering move with the offset difference to bring back the part to its old state.
            if (mOperation != null)
            {
                // Sends the negative total (for example -7 after a drag of 7) to undo the
                // transient moves, then makes a non-transient move of zero.
                TriggerKernelMove(mOperation as TcBendOperation, -this.mPartOffset, true);
                TriggerKernelMove(mOperation as TcBendOperation, 0, false);
                this.mPartOffset = 0;
            }
        }

        private void TriggerKernelMove(TcBendOperation operation, double offset, bool transient)
        {
            if (operation == null)
            {
                return;
            }

            // An operation not found in the sequence gives -1, which is passed on unchanged.
            int index = mBendSequence.Operations.IndexOf(operation);

            BendInfrastructure.TcKernelInteractionHandler interactionHandler = new BendInfrastructure.TcKernelInteractionHandler();
            if (transient)
            {
                interactionHandler.MovePartTransient(offset, index);
            }
            else
            {
                interactionHandler.MovePart(offset, index);
            }
            
        }

        private void TriggerMoveBackgaugeFingers(TcBendOperation operation, double offset)
        {
            if (operation == null)
            {
                return;
            }

            int index = mBendSequence.Operations.IndexOf(operation);
            var interactionHandler = new BendInfrastructure.TcKernelInteractionHandler();
            interactionHandler.MoveBG(offset, index);
        }

    }
}

using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendInfrastructureInterface;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW.Helper;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ReactorTaskData;
using TcToolSetupValidationAlgorithm = Valdano.DradaRio.BendAlgorithms.TcToolSetupValidationAlgorithm;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.BendProcessDataModel.Extensions;
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.SystemFW;


namespace Valdano.DradaRio.BendMotionController
{
    /// <summary>
    /// Align condition for Bending operationds with Tool assembly
    /// </summary>
    public class TcBendOperationToolAssemblyAlignCondition : TcAlignCondition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TcBendOperationToolAssemblyAlignCondition"/> class.
        /// </summary>
        /// <param name="dataScope">The data scope.</param>
        /// <param name="taskFactory">The task factory.</param>
        public TcBendOperationToolAssemblyAlignCondition(TiDataScope dataScope, TiTaskFactory taskFactory)
        {
            mDataScope = dataScope;
            mTaskFactory = taskFactory;
        }

        /// <summary>
        /// Method to align the object
        /// </summary>
        /// <param name="movableObj">The object that is to be moved.</param>
        /// <param name="fixedObj">The object to which the movableObj needs to be moved and aligned.</param>
        /// <param name="alignPosition">The align position - top, center or bottom</param>
        public override void AlignObjects(TcPDMObject movableObj, TcPDMObject fixedObj, TeAlignmentPosition alignPosition)
        {
            // Kept in a field because the validation and the queued move read it from there, not
            // from the parameters.
            mToolAssembly = GetToolAssembly(fixedObj);
            var operation = GetOperation(movableObj) as TcOperation;
            // Nothing happens when the resolved object is not a TcOperation, for example when a
            // tool assembly was passed as movable.
            if (operation == null)
            {
                return;
            }

            ValidateAndUpdatePartPositionPlan(alignPosition, operation);
        }

        /// <summary>
        /// Method to check weather the movableObj and fixedObj both are uppers or lowers
        /// </summary>
        /// <param name="movableObj">The object that is to be moved.</param>
        /// <param name="fixedObj">The object to which the movableObj needs to be moved and aligned.</param>
        /// <returns>Returns true if movableObj and fixedObj are both either uppers or lowers otherwise returns false</returns>
        public override bool IsBothUpperOrLower(TcPDMObject movableObj, TcPDMObject fixedObj)
        {
            // Always false for this condition.
            return false;
        }

        /// <summary>
        /// Method to check weather the movableObj and fixedObj are valid for the align operation or not
        /// </summary>
        /// <param name="movableObj">The object that is to be moved.</param>
        /// <param name="fixedObj">The object to which the movableObj needs to be moved and aligned.</param>
        /// <returns>Returns true if the align operation is valid otherwise returns false</returns>
        public override bool IsValidToolSetUp(TcPDMObject movableObj, TcPDMObject fixedObj)
        {
            // Always false for this condition, whatever the objects are.
            return false;
        }

        /// <summary>
        /// Only Top, Bottom and Middle have a part alignment of their own. START, CENTER, END and
        /// any other value fall back to aligning on the tool assembly reference point.
        /// </summary>
        private static TePartAlignment GetPartAlignment(TeAlignmentPosition alignPosition)
        {
            switch (alignPosition)
            {
                case TeAlignmentPosition.Top:
                    return TePartAlignment.Top;
                case TeAlignmentPosition.Bottom:
                    return TePartAlignment.Bottom;
                case TeAlignmentPosition.Middle:
                    return TePartAlignment.Center;
                default:
                    return TePartAlignment.ToolAssemblyRefPointAlignment;
            }
        }

        /// <summary>
        /// A bend operation or the part is replaced by the current operation. Anything else is
        /// returned unchanged.
        /// </summary>
        private TcPDMObject GetOperation(TcPDMObject movableElement)
        {
            TcPDMObject operation = movableElement;
            if (IsBendOperation(movableElement) || IsPart(movableElement))
            {
                operation = GetCurrentOperation();
            }
            return operation;
        }

        private void ValidateAndUpdatePartPositionPlan(TeAlignmentPosition alignPosition, TcOperation operation)
        {
            // validating selected Assembly
            var bendSequence = mDataScope.GetPDMObject<TcBendSequence>();
            var toolingPlan = mDataScope.GetPDMObject<TcToolingPlan>();
            // Without a bend sequence or a tooling plan, the method returns without moving
            // anything and without reporting a message.
            if (bendSequence == null || toolingPlan == null)
            {
                return;
            }

            var toolSetupValidationAlgo = new TcToolSetupValidationAlgorithm(bendSequence, toolingPlan);
            TcToolSetup toolSetup = toolingPlan.GetToolSetUpForGivenToolAssembly(mToolAssembly);
            // A failed setup check warns and stops, so no move is queued.
            if (!toolSetupValidationAlgo.IsValidForBendOperation(operation, toolSetup))
            {
                TcMessageUtility.ReportStatus(23313023, TeMessageType.Warning);
                return;
            }

            // A failed assembly check only warns; the part position update still goes ahead.
            if (!BendAlgorithms.TcToolAssemblyValidator.ValidateSelectedAssemblyForBendOperation(mToolAssembly, operation))
            {
                TcMessageUtility.ReportStatus(23315016, TeMessageType.Warning);
            }

            // update part position plan
            UpdatePartPositionPlan(mToolAssembly, operation, GetPartAlignment(alignPosition));

        }

        private void UpdatePartPositionPlan(TcToolAssembly updatedRefAssembly, TcOperation operation, TePartAlignment partAlignment)
        {
            //Refresh the current bend operation index based. This is for currentBendOperationIndex chnages from GUI for which this methos is called.
            var currentDataSession = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession;
            // With no current data session, the index is not updated but the move task is still
            // queued.
            if (currentDataSession != null)
            {
                var operationIndex = currentDataSession.InteractionResourceManager.ViewNavigationManager.CurrentBendOperationIndex;
                var sequence = currentDataSession.InteractionResourceManager.DataScope.GetPDMObject<TcBendSequence>();
                // When a sequence is present, the operation's own position in it overrides the
                // navigation index.
                if (sequence != null)
                {
                    operationIndex = TcBendSequenceExtensions.GetOperationIndex(sequence, operation);
                }

                // This method switches the collision check off and never switches it back on.
                currentDataSession.InteractionResourceManager.ViewNavigationManager.IsRequiredToCheckCollision = false;
                currentDataSession.InteractionResourceManager.ViewNavigationManager.SetCurrentIndex(operationIndex);
            }

            // start Move task
            var taskTypeId = new TcTaskTypeIdentification("PartPosition_MovePart");
            // The move runs later as the queued PartPosition_MovePart task, the same task type the
            // part controller queues when a drag ends.
            var moveToolAssemblyParam = new TcMoveToolAssemblyParam(operation, updatedRefAssembly,
                0, TeMovableObjectType.Part, partAlignment);

            mTaskFactory.CreateAndQueueTask(taskTypeId, moveToolAssemblyParam);
        }
    }
}

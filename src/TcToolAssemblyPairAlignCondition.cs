namespace Valdano.DradaRio.BendMotionController
{
    using System.Collections.Generic;
    using System.Linq;

    using Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings;
    using Valdano.DradaRio.AppFW.BaseFramework.Command;
    using Valdano.DradaRio.AppFW.BaseFramework.InteractionControl;
    using Valdano.DradaRio.AppFW.BaseFramework.ResourceService;
    using Valdano.DradaRio.AppFW.BaseFramework.ResourceService.Interfaces;
    using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
    using Valdano.DradaRio.AppFW.MVVM.ViewModel;
    using Valdano.DradaRio.AppFW.UIFramework;
    using Valdano.DradaRio.BendAlgorithms;
    using Valdano.DradaRio.BendInfrastructure;
    using Valdano.DradaRio.BendProcessDataModel;
    using Valdano.DradaRio.BendProcessDataModel.Extensions;
    using Valdano.DradaRio.Common.Infrastructure.Logging;
    using Valdano.DradaRio.CoreComponents.Interface.DataScope;
    using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
    using Valdano.DradaRio.ProcessDataModel;
    using Valdano.DradaRio.ReactorTaskData;
    using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
    using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
    using Valdano.DradaRio.SpaceClaimInfra.ViewModel;
    using Valdano.DradaRio.SystemFW;
    using Valdano.DradaRio.SystemFW.Helper;
    using Valdano.DradaRio.TaskFramework;
    using Valdano.DradaRio.ValdanoTechnologyInfra.Command;
    using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
    using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;

    /// <summary>
    /// Class used for aligning two tools.
    /// </summary>
    public class TcToolAssemblyPairAlignCondition : TcAlignCondition
    {
        #region Fields

        /// <summary>
        /// Status message shown when the lower press beam must not be moved.
        /// </summary>
        private const int DoNotMoveLowerPressBeamMessageId = 23313032;

        /// <summary>
        /// Status message shown when a lower tool assembly exceeds the working length.
        /// </summary>
        private const int DoNotMoveLowerBucklingMessageId = 23313030;

        /// <summary>
        /// Status message shown when an upper tool assembly exceeds the working length.
        /// </summary>
        private const int DoNotMovePressBeamWhileWorkingLengthMessageId = 23313029;

        /// <summary>
        /// Tool assembly that will be moved using the align command.
        /// </summary>
        private TcToolAssembly mMovableToolAssembly;

        /// <summary>
        /// Tool assembly with which the movable tool assembly has to be aligned.
        /// </summary>
        private TcToolAssembly mFixedToolAssembly;

        /// <summary>
        /// Tooling plan of the part.
        /// </summary>
        private TcToolingPlan mToolingPlan;

        #endregion Fields

        #region ConstructorsAndDestructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TcToolAssemblyPairAlignCondition" /> class.
        /// </summary>
        /// <param name="dataScope">Data scope of the align condition.</param>
        /// <param name="taskFactory">Task factory of the align condition.</param>
        public TcToolAssemblyPairAlignCondition(TiDataScope dataScope, TiTaskFactory taskFactory)
        {
            this.mDataScope = dataScope;
            this.mTaskFactory = taskFactory;
        }

        #endregion ConstructorsAndDestructor

        #region PublicMethods

        /// <summary>
        /// Aligns the two given tool assemblies in the given position.
        /// </summary>
        /// <param name="movableObj"> Object that needs to be moved.</param>
        /// <param name="fixedObj">Reference object. Object that is fixed in the operation.</param>
        /// <param name="alignPosition">Crosspiece position that needs to be aligned.</param>
        public override void AlignObjects(TcPDMObject movableObj, TcPDMObject fixedObj, TeAlignmentPosition alignPosition)
        {
            this.mMovableToolAssembly = GetToolAssembly(movableObj);
            this.mFixedToolAssembly = GetToolAssembly(fixedObj);
            this.mToolingPlan = this.mDataScope.GetPDMObject<TcToolingPlan>();

            this.UpdateToolPositionPlan(alignPosition);

            // After alignment, we need to make sure if the properties are also updated so that the user gets the correct position.
            TiPropertyPageManager propPageService = TcComponentRegistry.Instance.GetRegisteredComponent<TiPropertyPageManager>();
            // Refreshed even when UpdateToolPositionPlan returned early without moving anything.
            propPageService.RefreshPropertyPage();
        }

        /// <summary>
        /// Checks whether both the objects should be either upper or lower tool assemblies.
        /// </summary>
        /// <param name="movableObj"> Object that needs to be moved.</param>
        /// <param name="fixedObj">Reference object. Object that is fixed in the operation.</param>
        /// <returns>Returns true if both are upper or lower tool assemblies else returns false.</returns>
        public override bool IsBothUpperOrLower(TcPDMObject movableObj, TcPDMObject fixedObj)
        {
            bool validToAlign = true;
            TcToolAssembly movingAssembly = GetToolAssembly(movableObj);
            TcToolAssembly fixingAssembly = GetToolAssembly(fixedObj);

            if (movingAssembly != null && fixingAssembly != null)
            {
                // Rejects only the case where exactly one of the two is a lower assembly. If
                // either assembly is null, the result stays true.
                if (movingAssembly.IsLowerToolAssembly && !fixingAssembly.IsLowerToolAssembly || !movingAssembly.IsLowerToolAssembly && fixingAssembly.IsLowerToolAssembly)
                {
                    validToAlign = false;
                }
            }

            return validToAlign;
        }

        /// <summary>
        /// Checks whether both the tool assemblies belongs to same tool setup.
        /// </summary>
        /// <param name="movableObj"> Object that needs to be moved.</param>
        /// <param name="fixedObj">Reference object. Object that is fixed in the operation.</param>
        /// <returns>Returns true if both the tool assemblies belong to same tool setup else returns false.</returns>
        public override bool IsValidToolSetUp(TcPDMObject movableObj, TcPDMObject fixedObj)
        {
            // Stays false when either assembly or the tooling plan is null.
            bool isValidSetUpForAlignment = false;
            TcToolAssembly movingAssembly = GetToolAssembly(movableObj);
            TcToolAssembly fixingAssembly = GetToolAssembly(fixedObj);

            if (movingAssembly != null && fixingAssembly != null)
            {
                TcToolingPlan toolingPlan = this.mDataScope.GetPDMObject<TcToolingPlan>();
                if (toolingPlan != null)
                {
                    TcToolSetup movingAssemblyToolSetup = toolingPlan.GetToolSetUpForGivenToolAssembly(movingAssembly);
                    TcToolSetup fixingAssemblyToolSetup = toolingPlan.GetToolSetUpForGivenToolAssembly(fixingAssembly);

                    if (movingAssemblyToolSetup.Equals(fixingAssemblyToolSetup))
                    {
                        isValidSetUpForAlignment = true;
                    }
                }
            }

            return isValidSetUpForAlignment;
        }
        #endregion PublicMethods

        #region PrivateMethods

        /// <summary>
        /// Calculates the offset for the tool assembly that need to be aligned based on the align position.
        /// </summary>
        /// <param name="alignPosition">Position where the movable tool assembly shall align.</param>
        /// <returns>Offset that need to be applied on the tool assembly.</returns>
        private double CalculateOffsetForToolAssembly(TeAlignmentPosition alignPosition)
        {
            // The result is the new assembly offset that makes the moving tools span line up with
            // the fixed one. Example: fixed offset 100, fixed tools 10..60, moving tools 5..25.
            // START gives 100+10-5=105 (tools at 110..130). CENTER gives 100+10+25-5-10=120
            // (centre 135). END gives 100+60-20-5=135 (tools end at 160).
            double offset = this.mToolingPlan.GetToolSetUpForGivenToolAssembly(this.mFixedToolAssembly).GetAssemblyOffset(this.mFixedToolAssembly).Value;
            double minOffSet = this.mFixedToolAssembly.GetMinXPositionOfBendingTools().Value;
            double maxOffSet = this.mFixedToolAssembly.GetMaxXPositionOfBendingTools().Value;
            double fixingXSize = maxOffSet - minOffSet;

            double minPos = this.mMovableToolAssembly.GetMinXPositionOfBendingTools().Value;
            double maxPos = this.mMovableToolAssembly.GetMaxXPositionOfBendingTools().Value;
            double movingXSize = maxPos - minPos;

            double toolAssemblyOffSet;

            switch (alignPosition)
            {
                case TeAlignmentPosition.START:
                    toolAssemblyOffSet = offset + minOffSet - minPos;
                    break;

                case TeAlignmentPosition.CENTER:
                    toolAssemblyOffSet = offset + minOffSet + (fixingXSize / 2) - minPos - (movingXSize / 2);
                    break;

                case TeAlignmentPosition.END:
                    toolAssemblyOffSet = offset + maxOffSet - movingXSize - minPos;
                    break;
                default:
                    // An unknown position yields an offset of 0.
                    toolAssemblyOffSet = 0.0;
                    break;
            }

            return toolAssemblyOffSet;
        }

        /// <summary>
        /// Applies the transformation on the tool assembly based on the calculated offset.
        /// </summary>
        /// <param name="offset">Offset calculated by Align Condition object.</param>
        private void ApplyToolAssemblyTransform(double offset)
        {
            double movingOffset = offset;

            if (this.mMovableToolAssembly.IsRotated)
            {
                // A rotated assembly is targeted by its offset plus its length. Example: offset
                // 105 and length 50 give 155.
                movingOffset = movingOffset + this.mMovableToolAssembly.GetAssemblyLength().Value;
            }

            // For aligning tool assemblies, the distance that the tool assembly have to be moved should be calculated from the absolute X position and not
            // from the local X position (relative to its parent's coordinate system). This is to ensure that the align operation is performed even when
            // the tool assemblies does not have the same absolute X positions.
            TcPosition fixedMovingPosition = new TcPosition(this.mMovableToolAssembly.GetAbsoluteTransform().GetElement(0, 3), 0, 0);
            TcPosition fixedAlignmentPosition = new TcPosition(movingOffset, 0, 0);
            // Signed distance from the current absolute X to the target X. Example: current 80,
            // target 105 gives +25.
            double distanceBetweenToolAssemblyPositions = new TcVector(fixedMovingPosition, fixedAlignmentPosition).Dot(TcVector.XVector);
            TcTransform signedMatrix = TcTransform.CreateTranslation(TcVector.XVector * distanceBetweenToolAssemblyPositions);
            // Kernel moves receive the relative distance and run before the assembly itself is
            // transformed.
            this.HandleMoveToolAssembly(signedMatrix.Translation.X);

            this.mMovableToolAssembly.ApplyTransform(signedMatrix);
        }

        /// <summary>
        /// Move the operations associated to the tool assembly.
        /// </summary>
        /// <param name="offSet">The offset difference.</param>
        private void HandleMoveToolAssembly(double offSet)
        {
            // Only moving a lower assembly shifts the part in the bend operations that use it.
            if (!this.mMovableToolAssembly.IsLowerToolAssembly)
            {
                return;
            }

            TcToolSetup toolSetup = this.mToolingPlan.GetToolSetUpForGivenToolAssembly(this.mMovableToolAssembly);

            if (toolSetup != null)
            {
                TcKernelInteractionHandler interactionHandler = new TcKernelInteractionHandler();
                IList<TcOperation> operationsForMove = toolSetup.GetBendOperationsForAssembly(this.mMovableToolAssembly);
                foreach (TcOperation operation in operationsForMove)
                {
                    this.TriggerKernelMove(interactionHandler, operation as TcBendOperation, offSet);
                }

                // One post-update pseudo task follows all kernel moves of this assembly.
                interactionHandler.CreatePsuedoTaskForInteractionPostUpdate(false);
            }
        }

        /// <summary>
        /// Triggers the kernel move.
        /// </summary>
        /// <param name="kernelHandler">Kernel handler object.</param>
        /// <param name="operation">The operation number.</param>
        /// <param name="offset">Offset difference.</param>
        private void TriggerKernelMove(TcKernelInteractionHandler kernelHandler, TcBendOperation operation, double offset)
        {
            if (operation == null)
            {
                // Operations that are not bend operations are skipped.
                return;
            }

            TcBendSequence bendSequence = this.mDataScope.GetPDMObject<TcBendSequence>();
            // If the operation is not in the sequence, IndexOf yields -1 and that value is passed
            // on.
            int bendOperationIndex = bendSequence.Operations.IndexOf(operation);
            kernelHandler.MovePart(offset, bendOperationIndex);
        }

        /// <summary>
        /// This method will create a change tool assembly task and update the tool assembly position.
        /// </summary>
        /// <param name="alignPosition">Position where the movable tool assembly shall align.</param>
        private void UpdateToolPositionPlan(TeAlignmentPosition alignPosition)
        {
            TiDataSession dataSession = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession;
            if (dataSession != null)
            {
                int currentViewIndex = dataSession.InteractionResourceManager.ViewNavigationManager.CurrentBendOperationIndex;
                // Collision checking is switched off before the current index is applied again.
                dataSession.InteractionResourceManager.ViewNavigationManager.IsRequiredToCheckCollision = false;
                dataSession.InteractionResourceManager.ViewNavigationManager.SetCurrentIndex(currentViewIndex, true);
            }

            double toolassemblyOffSet = this.CalculateOffsetForToolAssembly(alignPosition);

            TcToolSetup moveAssemblyToolSetup = this.mToolingPlan.GetToolSetUpForGivenToolAssembly(this.mMovableToolAssembly);
            TcMachineCell machineCell = this.mDataScope.GetPDMObject<TcMachineCell>();
            double defaultExtent = TcComponentRegistry.Instance.GetRegisteredComponent<TiApplicationSettingsManager>().GetValue<double>("Bend.ToolingPlan.DefaultExtent");

            // No other assemblies are passed in. The retainer length and the
            // "Bend.ToolingPlan.DefaultExtent" setting bound the check.
            TcToolSetupValidationAlgorithm.ValidateExtentsForMoveTool(
                moveAssemblyToolSetup, this.mMovableToolAssembly, toolassemblyOffSet, Enumerable.Empty<TcToolAssembly>(), machineCell.GetRetainerLength(), out double maxExtent, out bool isWorkingLengthExtent, out bool overlapExtentOccurred, defaultExtent);

            // Any non-zero extent beyond tolerance, or an overlap, stops the align with the same
            // message for upper and lower assemblies.
            if (TcAccuracy.CompareLengths(System.Math.Abs(maxExtent), 0) == 1 || overlapExtentOccurred == true)
            {
                TcMessageUtility.ReportStatus(DoNotMoveLowerPressBeamMessageId, TeMessageType.INFORMATION);
                return;
            }

            if (isWorkingLengthExtent == false)
            {
                // Leaving the working length stops the align. The message depends on whether the
                // moved assembly is lower or upper.
                TcMessageUtility.ReportStatus(this.mMovableToolAssembly.IsLowerToolAssembly == true ? DoNotMoveLowerBucklingMessageId : DoNotMovePressBeamWhileWorkingLengthMessageId, TeMessageType.INFORMATION);
                return;
            }

            if (this.mFixedToolAssembly != null)
            {
                // If exactly one of the two is a Z-bend assembly, the align stops without a
                // message. Both or neither proceed, and a null fixed assembly skips this check.
                if ((this.mFixedToolAssembly.IsZBendAssembly || this.mMovableToolAssembly.IsZBendAssembly) &&
                    (!(this.mFixedToolAssembly.IsZBendAssembly && this.mMovableToolAssembly.IsZBendAssembly)))
                {
                    return;
                }
            }

            // The assembly is moved first. The queued task receives the offset without the
            // rotated-length adjustment made in ApplyToolAssemblyTransform.
            this.ApplyToolAssemblyTransform(toolassemblyOffSet);
            TcTaskTypeIdentification changeToolAssemblyTaskType = new TcTaskTypeIdentification("ToolingPlan_SetPositionOfToolAssembly");
            TcToolAssemblyPositionParam taskParameter = new TcToolAssemblyPositionParam() { ToolAssembly = this.mMovableToolAssembly, Position = toolassemblyOffSet };
            this.mTaskFactory.CreateAndQueueTask(changeToolAssemblyTaskType, taskParameter);
        }

        #endregion PrivateMethods
    }
}

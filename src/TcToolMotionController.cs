namespace Valdano.DradaRio.BendMotionController
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using AppFW.BaseFramework.ApplicationSettings;
    using AppFW.BaseFramework.AppFWInterface;
    using AppFW.BaseFramework.Command;
    using AppFW.BaseFramework.UnitConversion;
    using AppFW.BaseFramework.ViewNavigation;
    using AppFW.MoveToolFramework;
    using AppFW.MVVM.ViewModel;
    using BendAlgorithms;
    using BendAlgorithms.Validators;
    using BendInfrastructure;
    using BendMotionController.MotionStateMachine;
    using BendProcessDataModel;
    using BendProcessDataModel.Extensions;
    using BendSimulation;
    using Common.Infrastructure.Logging;
    using CoreComponents.Interface.CustomObjects;
    using CoreComponents.Interface.DataScope;
    using CoreComponents.Interface.DesignHistory;
    using CoreComponents.Interface.TaskFramework;
    using MathLib.UnitsOfMeasurement;
    using MathLib.UnitsOfMeasurement.Facilities;
    using ProcessDataModel;
    using ReactorTaskData;
    using SpaceClaimInfra.GeometryFramework;
    using SystemFW;
    using SystemFW.Helper;
    using TaskFramework;
    using TrajectoryController;
    using ValdanoTechnologyInfra.ProcessDataModel;
    using ValdanoTechnologyInfra.ProcessDataModel.Extensions;

    /// <summary>
    /// Motion controller for tool motions.
    /// </summary>
    public sealed class TcToolMotionController : TcMotionControllerBase
    {
        /// <summary>
        /// The tooling plan.
        /// </summary>
        private readonly TcToolingPlan mToolingPlan;

        /// <summary>
        /// The configuration for the move tool visualization.
        /// </summary>
        /// <remarks>
        /// The custom object repository is not responsible for the lifetime of the custom objects!!!
        /// In this instance, the objects only live as long as the move controller is active.
        /// </remarks>
        private readonly TiCustomObjectRepository mCustomObjectRepository;

        /// <summary>
        /// The data scope.
        /// </summary>
        private readonly TiDataScope mDataScope;

        /// <summary>
        /// The view navigation manager
        /// </summary>
        private readonly TiViewNavigationManager mViewNavigationManager;

        /// <summary>
        /// The state of the move command.
        /// </summary>
        private readonly MoveState mMoveState;

        /// <summary>
        /// The part motion controller which is used to simulate the behavior of the part when the current tool assembly is moved.
        /// </summary>
        private TcPartMotionController mPartMotionController;

        /// <summary>
        /// The retainer length.
        /// </summary>
        private double mRetainerLength;

        /// <summary>
        /// The original tool assembly transform.
        /// </summary>
        private TcTransform mToolAsmOrig;

        /// <summary>
        /// The original offset.
        /// </summary>
        private double mOrgOffset;

        /// <summary>
        ///  The current tool assembly.
        /// </summary>
        private TcComponent mToolAsmComp;

        /// <summary>
        ///  The current tool assembly.
        /// </summary>
        private TcToolAssembly mToolAssembly;

        /// <summary>
        /// The tool setup.
        /// </summary>
        private TcToolSetup mToolSetup;

        /// <summary>
        /// The selected tool assemblies.
        /// </summary>
        private IEnumerable<TcToolAssembly> mSelectedToolAssemblies;

        /// <summary>
        /// The current offset.
        /// </summary>
        private double mCurrentOffset;

        /// <summary>
        /// The min distance between tool assemblies
        /// </summary>
        private double mMinDistanceBetweenToolAssemblies;

        /// <summary>
        /// The bend operation.
        /// </summary>
        private TcOperation mBendOperation;

        /// <summary>
        /// The task factory.
        /// </summary>
        private TiTaskFactory mTaskFactory;

        /// <summary>
        /// The bend sequence.
        /// </summary>
        private TcBendSequence mBendSequence;

        /// <summary>
        /// The part position plan.
        /// </summary>
        private TcPartPositionPlan mPartPositionPlan;

        /// <summary>
        /// The reference tool assembly.
        /// </summary>
        private TcToolAssembly mReferenceToolAssembly;

        /// <summary>
        /// The offset left due to other selected tool assemblies
        /// </summary>
        private double mOffsetLeftDueToOtherSelectedToolAssemblies;

        /// <summary>
        /// The offset right due to other selected tool assemblies
        /// </summary>
        private double mOffsetRightDueToOtherSelectedToolAssemblies;

        /// <summary>
        /// Initializes a new instance of the TcToolMotionController class.
        /// </summary>
        /// <param name="dataScope">The data scope.</param>
        /// <param name="viewNavigationManager">The view navigation manager</param> 
        /// <param name="taskFactory">The default task factory. Do not dispose!</param>
        /// <param name="customObjectRepository">The default custom object repository</param>
        public TcToolMotionController(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory, TiCustomObjectRepository customObjectRepository)
        {
            mViewNavigationManager = viewNavigationManager;
            mDataScope = dataScope;
            mTaskFactory = taskFactory;
            mPartMotionController = new TcPartMotionController(mDataScope, viewNavigationManager, mTaskFactory, customObjectRepository);
            // GetToolingPlan reads mDataScope, so this call must stay after mDataScope is
            // assigned.
            mToolingPlan = GetToolingPlan();
            mCustomObjectRepository = customObjectRepository;
            // The move starts in MoveNone; each NextState call advances it, and MoveAtStart,
            // MoveObject and MoveObjectAtEnd each require a particular state.
            mMoveState = new MoveState(new MoveNone());
        }

        /// <summary>
        /// Moves the object at the start of the movement.
        /// </summary>
        /// <param name="pdmObject">The PDM object to move.</param>
        public override void MoveObjectAtStart(TcPDMObject pdmObject)
        {
            // The minimum gap is read before the state check, so it is refreshed even when the
            // start is ignored.
            TiApplicationSettingsManager applicationSettings = TcComponentRegistry.Instance.GetRegisteredComponent<TiApplicationSettingsManager>();
            this.mMinDistanceBetweenToolAssemblies = applicationSettings.GetValue<double>("Bend.ToolingPlan.DefaultExtent");
            TcExceptionUtility.CheckObjectArgumentIsNotNull(pdmObject, "pdmObject");

            // A start that does not land in MoveAtStart leaves every field from the previous move
            // untouched.
            var moveState = this.mMoveState.NextState();
            if (!(moveState is MoveAtStart))
            {
                return;
            }

            mToolAssembly = pdmObject as TcToolAssembly;

            // Without a tool setup, mOrgOffset, mCurrentOffset and mToolAsmOrig are not reset
            // here.
            mToolSetup = mToolingPlan.GetToolSetUpForGivenToolAssembly(mToolAssembly);
            if (mToolSetup != null)
            {
                mOrgOffset = mToolSetup.GetAssemblyOffset(mToolAssembly).Value;
                mCurrentOffset = mOrgOffset;

                mToolAsmComp = mToolAssembly.GetComponentForElement();
                mToolAsmOrig = mToolAsmComp.GetPlacementMatrix();
            }

            TiDataSessionManager dataSessionManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>();
            // This replaces the factory given to the constructor; the end-of-move task is started
            // on the current session's factory.
            mTaskFactory = dataSessionManager.CurrentDataSession.TaskFactory;
            // ToList fixes the selection for the whole move, so later Count and OrderBy calls see
            // the same assemblies.
            mSelectedToolAssemblies = dataSessionManager.CurrentDataSession.InteractionResourceManager.GetSelectedObjects().OfType<TcToolAssembly>().ToList();

            // Order matters: the offsets below need the gap, the selection and mToolSetup, and
            // InitializePartPositionData needs the bend operation set by InitializeBendOperation.
            GetRetainerProperties();

            GetOffsetsDueToSelectedToolAssemblies();

            InitializeBendOperation();

            InitializePartPositionData();

            TcPart part = mDataScope.GetPDMObject<TcPart>();

            // Starts the part controller as well, so the part can follow when this assembly is the
            // reference assembly.
            mPartMotionController.MoveObjectAtStart(part);
        }

        /// <summary>
        /// Moves the object with the specified transformation.
        /// </summary>
        /// <param name="pdmObject">The PDM object to move.</param>
        /// <param name="transform">The transformation to apply.</param>
        /// <param name="isFinalTransformation">if set to <c>true</c> the transform occurs at the end of the move command.</param>
        public override void MoveObject(TcPDMObject pdmObject, TcTransform transform, bool isFinalTransformation)
        {
            mToolAssembly = pdmObject as TcToolAssembly;
            // The null check comes first, so a non-tool object does not advance the move state.
            if (mToolAssembly == null || !(mMoveState.NextState() is MoveIsRunning))
            {
                TcMessageUtility.LogMessageInEnglish(23313024, TeLoggingLevel.Trace);
                return;
            }

            TcBox boundingBox = mToolAssembly.GetAssemblyBoundedBox();
            // Only Z is taken from the box (its midpoint); X and Y stay 0. For Z from 0.1 to 0.3
            // the scale is centred at Z 0.2.
            TcPosition center = new TcPosition(0, 0, (boundingBox.GetMaxCorner().Z + boundingBox.GetMinCorner().Z) / 2);

            TiCustomObject customObject = mCustomObjectRepository.Resolve(pdmObject);
            mToolAsmComp = mToolAssembly.GetComponentForElement();
            this.mToolAsmOrig = mToolAsmComp.GetPlacementMatrix();

            // The limits are those of the offset, the assembly's left end. With a 4.0 retainer,
            // 0.1 overhang on both sides and a 0.5 assembly, the offset may range from -0.1 to
            // 3.6.
            var leftBoundary = -GetMaxOverhang(true);
            var rightBoundary = mRetainerLength + GetMaxOverhang(false) - mToolAssembly.GetAssemblyLength().Value;

            // The space reserved for other selected assemblies on the same holder narrows the
            // range from both sides.
            leftBoundary += mOffsetLeftDueToOtherSelectedToolAssemblies;
            rightBoundary -= mOffsetRightDueToOtherSelectedToolAssemblies;

            TcVector translationVector = transform.GetTransformComponentData().TranslationVector;

            double absoluteOffset;

            double relativeOffset = translationVector.GetX();
            // The translation is taken as the total drag since the start, so the offset is always
            // measured from mOrgOffset.
            mCurrentOffset = mOrgOffset;
            double tentativeOffset = this.mCurrentOffset + relativeOffset;

            // A value equal to a limit within tolerance is clamped as well. Clamped steps do not
            // update colour or scale, so the last preview stays.
            if (TcAccuracy.CompareLengths(tentativeOffset, leftBoundary) <= 0)
            {
                // This is a magnitude along the drag direction. From offset 1.0 and a drag of -1.5
                // toward a limit of -0.1 it gives (-0.1 - 1.0) * -1 = 1.1, applied along -X.
                absoluteOffset = (leftBoundary - this.mCurrentOffset) * Math.Sign(relativeOffset);
                this.mCurrentOffset = leftBoundary;
            }
            else if (TcAccuracy.CompareLengths(tentativeOffset, rightBoundary) >= 0)
            {
                absoluteOffset = (rightBoundary - this.mCurrentOffset) * Math.Sign(relativeOffset);
                this.mCurrentOffset = rightBoundary;
            }
            else
            {
                // The offset is rounded to 4 instead of 3 decimal places if the shift key is pressed.
                int accuracyToRound = IsKeyPressed(TeKey.Shift) ? 4 : 3;
                // With lengths in metres, 1.23456 becomes 1.235 (a millimetre) or 1.2346 with
                // Shift.
                double newOffset = Math.Round(tentativeOffset, accuracyToRound);
                // The direction comes from the translation's unit vector, so only the magnitude is
                // kept.
                absoluteOffset = Math.Abs(newOffset - this.mCurrentOffset);
                this.mCurrentOffset = newOffset;

                // The preview runs only while dragging. The final step and moves without a custom
                // object or tool setup leave colour and scale unchanged.
                if (!(customObject is null) && !(this.mToolSetup is null) && !isFinalTransformation)
                {
                    // Preview: red on overlap, orange on a left extent, gray otherwise.
                    TcToolSetupValidationAlgorithm.ValidateExtentsForMoveTool(this.mToolSetup, this.mToolAssembly, newOffset, this.mSelectedToolAssemblies, mRetainerLength, out var leftExtent, out _, out var overlapExtentOccurred, this.mMinDistanceBetweenToolAssemblies);
                    if (overlapExtentOccurred)
                    {
                        this.mToolAsmComp.SetColor(Color.Red);
                    }
                    else
                    {
                        // Shift suppresses the orange warning, just as it suppresses the minimum
                        // distance warning at the end of the move.
                        bool showLeftExtentWarning = TcAccuracy.CompareLengths(Math.Abs(leftExtent), 0) > 0;
                        // The scale is set only when there is no overlap; on overlap, the previous
                        // graphic stays.
                        customObject.Graphic = ShowScale(center, mRetainerLength, 0.005);
                        this.mToolAsmComp.SetColor(showLeftExtentWarning && !IsKeyPressed(TeKey.Shift) ? Color.DarkOrange : Color.DarkGray);
                    }
                }
            }

            var appliedTransform = TcTransform.CreateTranslation(translationVector.GetUnitVector() * absoluteOffset);
            this.mToolAssembly.ApplyTransform(appliedTransform);

            // The part follows only the reference assembly of the current operation's part
            // position, with the same transform.
            if (mReferenceToolAssembly != null && mToolAssembly.Equals(mReferenceToolAssembly))
            {
                TcPart part = mDataScope.GetPDMObject<TcPart>();
                mPartMotionController.MoveObject(part, appliedTransform, isFinalTransformation);
            }

            this.Render();
        }

        /// <summary>
        /// Moves the object at the end of the movement.
        /// </summary>
        public override void MoveObjectAtEnd()
        {
            // The state is only read here, not advanced as in MoveObject.
            if (mToolAssembly == null || !(this.mMoveState.StateBase is MoveIsRunning))
            {
                return;
            }

            // The move is ended before validation, so it ends even when the position is rejected.
            this.mMoveState.SetToMoveAtEnd();

            double finalOffset;
            bool eventIsOk = true;

            // Validate tool assembly positions in move tool mode.
            if (mToolingPlan != null)
            {
                double length = mToolAssembly.GetAssemblyLength().Value;
                // Overhang is allowed here, matching the limits used while dragging.
                bool assemblyIsInRetainerExtents = mToolAssembly.IsInRetainerExtents(this.mCurrentOffset, length, this.mRetainerLength, true);

                TcToolAssemblyPositionValidator.ValidateToolAssemblyPosition(
                    mToolAssembly, this.mCurrentOffset, mToolAssembly.GetAssemblyLength().Value,
                    this.mSelectedToolAssemblies,
                    this.mToolSetup.ToolAssemblyPositions,
                    this.mMinDistanceBetweenToolAssemblies,
                    out bool collisionExists, out bool minDistanceViolationExists);

                // Leaving the retainer rejects the move without a status message.
                if (!assemblyIsInRetainerExtents)
                {
                    eventIsOk = false;
                }

                // A collision is reported alone; the minimum distance is checked only when there
                // is none.
                if (collisionExists)
                {
                    TcMessageUtility.ReportStatus(23313031, TeMessageType.Warning);
                    eventIsOk = false;
                }
                // Shift key pressed: Do not give warning about minimum distance violation.
                else if (!IsKeyPressed(TeKey.Shift) && minDistanceViolationExists)
                {
                    // The gap is stored in metres and shown in the user's unit.
                    Measurement<Length> gap = LengthFacilities.m(this.mMinDistanceBetweenToolAssemblies);
                    TcMessageUtility.ReportStatus(23313051, TeMessageType.Warning, gap.ToUserUnitString());
                    eventIsOk = false;
                }
            }

            // On rejection, finalOffset equals mOrgOffset. The stored position is then written
            // back unchanged, and the kernel move below gets 0; an accepted move from 1.0 to 1.25
            // gets 0.25.
            if (!eventIsOk)
            {
                mToolAsmComp.SetPlacement(mToolAsmOrig);
                // The data model transform is taken from the restored component, so the model and
                // the view agree.
                mToolAssembly.SetTransform(mToolAsmComp.GetPlacementMatrix());
                finalOffset = this.mOrgOffset;
            }
            else
            {
                finalOffset = this.mCurrentOffset;
            }

            // The part controller is finished in both outcomes. The part's shift for the offset is
            // passed separately by TriggerKernelMove.
            if (mReferenceToolAssembly != null && mToolAssembly.Equals(mReferenceToolAssembly))
            {
                TcPart part = mDataScope.GetPDMObject<TcPart>();
                mPartMotionController.MoveObject(part, TcTransform.Identity, true);
            }

            TcTaskTypeIdentification taskType = new TcTaskTypeIdentification("ToolingPlan_SetPositionOfToolAssembly");

            TcToolAssemblyPositionParam param = new TcToolAssemblyPositionParam { ToolAssembly = mToolAssembly, Position = finalOffset };
            TiTask task = mTaskFactory.CreateAndStartTask(taskType, param);
            // MoveCmd is re-run only after the position task completes.
            TcComponentRegistry.Instance.GetRegisteredComponent<TiTaskBulletin>().RegisterCallbackOnCompletion(task.TaskStatusToken, ActivateMoveTool);

            TiCustomObject customObject = mCustomObjectRepository.Resolve(mToolAssembly);

            if (customObject != null)
            {
                customObject.Graphic = null;
            }

            // Trigger the kernel part of the move.
            TriggerKernelMove(finalOffset - mOrgOffset);
        }

        /// <summary>
        /// Sets all object which were moved to their origin position.
        /// </summary>
        protected override void OperationCanceled()
        {
            // Nothing is undone unless a move has set the assembly and its component. No task is
            // started, so the stored offset is unchanged.
            if (mToolAssembly != null && mToolAsmComp != null)
            {
                // This undoes the red, orange or gray preview colour.
                mToolAsmComp.SetColor(TcToolLoader.ToolColor);
                mToolAsmComp.SetPlacement(mToolAsmOrig);
                mToolAssembly.SetTransform(mToolAsmComp.GetPlacementMatrix());

                TiCustomObject customObject = mCustomObjectRepository.Resolve(mToolAssembly);

                if (customObject != null)
                {
                    customObject.Graphic = null;
                }

                if (mReferenceToolAssembly != null && mToolAssembly.Equals(mReferenceToolAssembly))
                {
                    TcPart part = mDataScope.GetPDMObject<TcPart>();
                    mPartMotionController.MoveObject(part, TcTransform.Identity, true);
                }
            }
        }

        /// <summary>
        /// Clean-up resources.
        /// </summary>
        /// <param name="disposing">Cleans-up managed resources if true.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the part controller built in the constructor is disposed; the factory and
            // repository are supplied from outside. Nulling it makes a second Dispose harmless.
            if (mPartMotionController != null)
            {
                mPartMotionController.Dispose();
                mPartMotionController = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Activates the 'MoveTool' command.
        /// </summary>
        private static void ActivateMoveTool()
        {
            TiCommand moveCmd = TcComponentRegistry.Instance.GetRegisteredComponent<TiCommandManager>().GetCommandByName("MoveCmd");

            // A missing or unchecked command is left alone.
            if (moveCmd != null && moveCmd.Checked)
            {
                moveCmd.Execute();
            }
        }

        /// <summary>
        /// Initializes the bend operation.
        /// </summary>
        private void InitializeBendOperation()
        {
            mBendSequence = mDataScope.GetPDMObject<TcBendSequence>();

            // Without a bend sequence, mBendOperation keeps its previous value.
            if (mBendSequence != null)
            {
                mBendOperation = mBendSequence[mViewNavigationManager.CurrentBendOperationIndex];
            }
        }

        /// <summary>
        /// Triggers the kernel move of the part for the operations which use the current tool assembly.
        /// </summary>
        /// <param name="offset">The offset.</param>
        private void TriggerKernelMove(double offset)
        {
            List<TcOperation> operations = mPartPositionPlan.GetOperations(mToolAssembly).ToList();

            // Operations for which this assembly is not the reference get no kernel call; with
            // none, MovePart is not called.
            if (operations.Any())
            {
                // IndexOf gives -1 for an operation not in the sequence. The query runs lazily
                // inside MovePart.
                IEnumerable<int> operationIndices = operations.Select(p => mBendSequence.Operations.IndexOf(p));

                var interactionHandler = new TcKernelInteractionHandler();
                interactionHandler.MovePart(offset, operationIndices);
            }
        }

        /// <summary>
        /// Initializes the data for the part position plan.
        /// </summary>
        private void InitializePartPositionData()
        {
            mPartPositionPlan = mDataScope.GetPDMObject<TcPartPositionPlan>();

            // Without a plan or an operation, mReferenceToolAssembly is not set, so the part does
            // not follow.
            if (mPartPositionPlan == null || mBendOperation == null)
            {
                return;
            }

            var currentOperationPosition = mPartPositionPlan.GetPartPosition(mBendOperation as TcBendOperation) as TcPartPosition;

            if (currentOperationPosition != null)
            {
                mReferenceToolAssembly = currentOperationPosition.ReferenceToolAssembly;
            }
        }

        /// <summary>
        /// Gets the tooling plan from the data scope.
        /// </summary>
        /// <returns>The requested object or null if not found.</returns>
        private TcToolingPlan GetToolingPlan()
        {
            return mDataScope.GetPDMObject<TcToolingPlan>();
        }

        /// <summary>
        /// Gets the retainer properties.
        /// </summary>
        private void GetRetainerProperties()
        {
            // First throws when the cell has no bend machine or the machine has no retainer; only
            // the first of each is used.
            TcRetainer retainer = mDataScope.GetPDMObject<TcMachineCell>().GetMachines<TcBendMachine>().First().GetChildren<TcRetainer>().First();
            this.mRetainerLength = retainer.Length;
        }

        /// <summary>
        /// Gets the offsets due to selected tool assemblies.
        /// </summary>
        private void GetOffsetsDueToSelectedToolAssemblies()
        {
            double offsetLeftDueToOtherSelectedToolAssemblies = 0;
            double offsetRightDueToOtherSelectedToolAssemblies = 0;

            // A single selected assembly, or no tool setup, reserves nothing.
            if (mSelectedToolAssemblies.Count() > 1 && mToolSetup != null)
            {
                double currentAssemblyOffset = mToolSetup.GetAssemblyOffset(mToolAssembly).Value;
                // Only assemblies on the same holder (lower or upper) restrict this one.
                IEnumerable<TcToolAssembly> assembliesOnTheSameToolHolder = mSelectedToolAssemblies.Where(p => p != this.mToolAssembly && p.IsLowerToolAssembly == this.mToolAssembly.IsLowerToolAssembly);

                foreach (TcToolAssembly asm in assembliesOnTheSameToolHolder)
                {
                    double otherAssemblyOffset = mToolSetup.GetAssemblyOffset(asm).Value;
                    // Each one reserves its own length plus the minimum gap. Two to the left of
                    // 0.2 and 0.3 with a 0.01 gap reserve 0.52.
                    double offsetToOtherAssembly = asm.GetAssemblyLength().Value + this.mMinDistanceBetweenToolAssemblies;

                    // An assembly at the same offset counts as being on the right.
                    if (otherAssemblyOffset < currentAssemblyOffset)
                    {
                        offsetLeftDueToOtherSelectedToolAssemblies += offsetToOtherAssembly;
                    }
                    else
                    {
                        offsetRightDueToOtherSelectedToolAssemblies += offsetToOtherAssembly;
                    }
                }
            }

            mOffsetLeftDueToOtherSelectedToolAssemblies = offsetLeftDueToOtherSelectedToolAssemblies;
            mOffsetRightDueToOtherSelectedToolAssemblies = offsetRightDueToOtherSelectedToolAssemblies;
        }

        /// <summary>
        /// Gets the maximum overhang on the left or right side, not considering binder orientation.
        /// </summary>
        /// <param name="left">Pass true to get the maximum overhang to the left (minimum offset), false to get it to the right (maximum offset).</param>
        /// <returns>The maximum overhang on the left or right side.</returns>
        private double GetMaxOverhang(bool left)
        {
            // The overhang comes from the leftmost or rightmost selected assembly, not necessarily
            // this one. First and Last throw on an empty selection, and every selected assembly
            // needs an offset in mToolSetup.
            var sortedAssemblies = this.mSelectedToolAssemblies.OrderBy(p => this.mToolSetup.GetAssemblyOffset(p).Value);
            TcToolAssembly relevantAssembly = left ? sortedAssemblies.First() : sortedAssemblies.Last();
            return relevantAssembly.GetMaxOverhang(left);
        }
    }
}

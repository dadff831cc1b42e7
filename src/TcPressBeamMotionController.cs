namespace Valdano.DradaRio.BendMotionController
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Valdano.MathLib;
    using Valdano.DradaRio.AppFW.BaseFramework;
    using Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings;
    using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
    using Valdano.DradaRio.AppFW.MoveToolFramework;
    using Valdano.DradaRio.AppFW.MVVM.ViewModel;
    using Valdano.DradaRio.BendAlgorithms;
    using Valdano.DradaRio.BendInfrastructure;
    using Valdano.DradaRio.BendProcessDataModel;
    using Valdano.DradaRio.BendProcessDataModel.Extensions;
    using Valdano.DradaRio.BendProcessDataModel.Interfaces;
    using Valdano.DradaRio.BendSimulation;
    using Valdano.DradaRio.CoreComponents.Interface;
    using Valdano.DradaRio.CoreComponents.Interface.DataScope;
    using Valdano.DradaRio.ProcessDataModel;
    using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
    using Valdano.DradaRio.SystemFW;
    using Valdano.DradaRio.SystemFW.Helper;
    using Valdano.DradaRio.TaskFramework;
    using Valdano.DradaRio.ValdanoTechInfraInterface;
    using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
    using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;
    using Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework;
    using Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework.Framework;

    using TeAlignmentPosition = SpaceClaimInfra.SpaceClaimInfraInterface.TeAlignmentPosition;

    /// <summary>
    /// Class responsible for moving the press beam in simulation view.
    /// </summary>
    public sealed class TcPressBeamMotionController : TcMotionControllerBase
    {
        #region Fields

        /// <summary>
        /// Reference to data scope.
        /// </summary>
        private TiDataScope mDataScope;

        /// <summary>
        /// View navigation manager.
        /// </summary>
        private TiViewNavigationManager mViewNavigationManager;

        /// <summary>
        /// The tool setup assigned for the operation.
        /// </summary>
        private TcToolSetup mToolSetUp;

        /// <summary>
        /// The tooling plan.
        /// </summary>
        private TcToolingPlan mToolingPlan;

        /// <summary>
        /// The bend sequence.
        /// </summary>
        private TcBendSequence mBendSequence;

        /// <summary>
        /// The current bend operation.
        /// </summary>
        private TcOperation mBendOperation;

        /// <summary>
        /// The Press Beam.
        /// </summary>
        private TcComponent mMovingPressBeam;

        /// <summary>
        /// The simulation view model.
        /// </summary>
        private TcSimulationViewModel mSimulationViewModel;

        /// <summary>
        /// Get the last tansformation done on press beam.
        /// </summary>
        private TcTransform mLastTransform;

        /// <summary>
        /// Last render time value.
        /// </summary>
        private double mLastRenderTime;

        /// <summary>
        /// Value of Ctrl key.
        /// </summary>
        private const int VK_CONTROL = 0x11;

        /// <summary>
        /// Lock object that allows only one move at a time.
        /// </summary>
        private object mObjLock;

        /// <summary>
        /// Value indicating whether the simulation has reached its destination.
        /// </summary>
        private bool mIsReachDestination;

        /// <summary>
        /// State of the simulation at the start of the move.
        /// </summary>
        private TcSimulationManagerState mState;

        /// <summary>
        /// Upper tool assemblies together with their placement at the start of the move.
        /// </summary>
        private readonly IList<TcToolAssemblyTransformPair> mUpperToolAssemblies = new List<TcToolAssemblyTransformPair>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TcPressBeamMotionController" /> class.
        /// </summary>
        /// <param name="dataScope">The data scope.</param>
        /// <param name="viewNavigationManager">Reference to view navigation manager.</param>
        public TcPressBeamMotionController(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager)
        {
            // These may be replaced in Initialize from the current data session's interaction
            // resource manager.
            this.mDataScope = dataScope;
            this.mViewNavigationManager = viewNavigationManager;
            this.IsCoupledMotion = false;
            this.mIsReachDestination = false;
        }

        #endregion Constructors

        #region InterfaceImplementationProperties

        /// <summary>
        /// Gets a value indicating whether the movement of Low Beam is coupled or not.
        /// </summary>
        public bool IsCoupledMotion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to stop forward motion of press beam, if we reach/exceed bend angle of opened solid.
        /// </summary>
        public bool IsMoveLimitExceeds { get; set; }

        #endregion InterfaceImplementationProperties

        #region InterfaceImplementationMethods

        /// <summary>
        /// Method called at the start of move object operation.
        /// </summary>
        /// <param name="movableObject">Object that will be moved using the complemetary transformations.</param>
        public override void MoveObjectAtStart(TcPDMObject movableObject)
        {
            // Initialize captures the start state (operation, tool setup, upper tool placements,
            // simulation state) that MoveObjectAtEnd restores.
            this.Initialize();
            // MoveObject locks on this object, so MoveObjectAtStart must run before the first
            // MoveObject. Monitor.TryEnter throws on a null lock object.
            this.mObjLock = new object();
        }

        /// <summary>
        /// Method called at the end of move object operation.
        /// </summary>
        public override void MoveObjectAtEnd()
        {
            // The storyboard is rebuilt here only to test whether it has frames. The same test in
            // MoveObject decides which path moved the beam.
            var storyBoard = this.mDataScope.GetPDMObject<TcBendSimulationStoryBoardMetaData>().GetStoryBoard(this.mDataScope);
            bool isSimulationPossible = false;
            if (this.mSimulationViewModel != null && this.mSimulationViewModel.SimulationStoryBoardFactory?.CreateSimulationStoryBoard(TeSimulationContext.TSC_INSPECTION, storyBoard)?.FrameCount > 0)
            {
                isSimulationPossible = true;
            }

            // This condition is used in case of Move to bound only.
            // There will be no move to bound during vIEW change, if the sequence is empty.
            // In this case Simulation storyboard will not be available.
            if ((this.mSimulationViewModel == null || isSimulationPossible == false) && this.mMovingPressBeam != null)
            {
                // Undoes the direct placement path of MoveObject. The beam goes back to a zero
                // translation and each upper tool assembly to the placement captured at move
                // start.
                this.mMovingPressBeam.SetPlacement(TcTransform.CreateTranslation(TcVector.ZeroVector));
                foreach (TcToolAssemblyTransformPair pair in this.mUpperToolAssemblies)
                {
                    pair.UpperToolAssembly.GetComponentForElement().SetPlacement(pair.UpperToolAssemblyPlacementMatrix);
                }
            }
            else if (this.mSimulationViewModel != null)
            {
                // Simulation path: jump back to the current operation's frame and restore the
                // state captured in Initialize.
                this.mViewNavigationManager.IsRequiredToCheckCollision = false;
                this.mSimulationViewModel.SetFrameForOperation(this.mViewNavigationManager.CurrentBendOperationIndex);
                this.mSimulationViewModel.SetState(this.mState);
            }

            // Runs on both paths. It assumes a current data session with an interaction resource
            // manager.
            TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession.InteractionResourceManager.SelectionManager.ClearSelection();
            // With no last transform, the next move measures its first change from the zero vector
            // and is not skipped by the equality check.
            this.mLastTransform = null;
        }
        #endregion

        #region NonInterfaceMethods

        /// <summary>
        /// Called whenever the operation to move tool assembly is canceled.
        /// </summary>
        protected override void OperationCanceled()
        {
            // A cancel restores the same start state as a normal end of move.
            this.MoveObjectAtEnd();
        }

        #endregion NonInterfaceMethods

        #region PrivateMethods

        /// <summary>
        /// Initialize the variables.
        /// </summary>
        private void Initialize()
        {
            // Reset at every move start, before any early return.
            this.IsMoveLimitExceeds = false;
            TiInteractionResourceManager resourceManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession.InteractionResourceManager;
            if (resourceManager == null)
            {
                // Without a resource manager, every other field keeps its value from the
                // constructor or the previous move.
                return;
            }

            this.mViewNavigationManager = resourceManager.ViewNavigationManager;
            this.mDataScope = resourceManager.DataScope;
            this.mIsReachDestination = false;

            // Must run before InitializeToolAssemblyData, which looks up the tool setup from
            // mBendOperation.
            this.InitializeBendOperation();
            this.InitializeToolAssemblyData();

            TcBendDataSession bendDataSession = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession as TcBendDataSession;
            if (bendDataSession != null && bendDataSession.ViewModelRepository != null)
            {
                this.mSimulationViewModel = bendDataSession.ViewModelRepository.GetViewModel<TcSimulationViewModel>();

                // This condition is used for Board inspection workflow - when move to bound is opened in Architecture view standalone - without board inspection subWorkflow.
                // As SimulationViewModel will be null, SequenceSimulationStoryBoardFactory initialization is done here, which is required for creating pressbeam SimulationStoryBoard below.
                if (this.mSimulationViewModel.SimulationStoryBoardFactory == null)
                {
                    // If the info provider fails to initialize, no factory is set. The storyboard
                    // below is then null and Initialize returns.
                    TcSimulationInfoProvider infoProvider = new TcSimulationInfoProvider();
                    bool result = infoProvider.Initialize(this.mDataScope);
                    if (result)
                    {
                        this.mSimulationViewModel.SetSequenceSimulationStoryBoardFactory(new TcSimulationStoryBoardFactory(infoProvider));
                    }
                }

                // Once the View opens, based on prerequisits for simulation check whether SimulationViewModel is valid or not.
                // If not valid, it wont be created.
                var storyBoard = this.mDataScope.GetPDMObject<TcBendSimulationStoryBoardMetaData>().GetStoryBoard(this.mDataScope);
                TiSimulationStoryBoard simulationStoryBoard = this.mSimulationViewModel.SimulationStoryBoardFactory?.CreateSimulationStoryBoard(TeSimulationContext.TSC_INSPECTION, storyBoard);
                if (simulationStoryBoard == null || simulationStoryBoard.FrameCount <= 0)
                {
                    // Returning here leaves mState and the press beam storyboard unset. MoveObject
                    // and MoveObjectAtEnd then take the direct placement path.
                    return;
                }

                // Captured before the press beam storyboard is prepared so MoveObjectAtEnd can
                // restore it.
                this.mState = this.mSimulationViewModel.State;

                // Create simulation storyboard for PressBeam
                this.mSimulationViewModel.SetPressBeamSimulationStoryBoard();

                // SimulationViewModel will be null in case of move to bound during View changing if sequence is empty.
                int operationIndex = this.mViewNavigationManager.CurrentBendOperationIndex;
                this.mSimulationViewModel.PrepareForPressBeamExecuting();
                // Collision checking stays off while the beam is stepped through frames.
                this.mViewNavigationManager.IsRequiredToCheckCollision = false;

                // Create simulationStoryBoard and set Frame only in ViewStructureViewModel.
                // As per current behaviour standalone move to bound shoudln't create simulationStoryBoard and avoided it in ToolAssemblysimulationViewmodel.
                this.mSimulationViewModel.SetFrameForOperation(operationIndex, false);
            }
        }

        /// <summary>
        /// Initializes the bend operation.
        /// </summary>
        private void InitializeBendOperation()
        {
            this.mBendSequence = this.mDataScope.GetPDMObject<TcBendSequence>();
            if (this.mBendSequence != null)
            {
                this.mBendOperation = this.mBendSequence[this.mViewNavigationManager.CurrentBendOperationIndex];
            }
        }

        /// <summary>
        /// Initializes the tool assembly data.
        /// </summary>
        private void InitializeToolAssemblyData()
        {
            this.mToolingPlan = this.mDataScope.GetPDMObject<TcToolingPlan>();
            if (this.mToolingPlan != null)
            {
                // Uses the tool setup of the current bend operation, falling back to the active
                // one. If the result is not a TcToolSetup, it becomes null and no assemblies are
                // collected.
                this.mToolSetUp = (this.mToolingPlan.GetToolSetUpForGivenBendOperation(this.mBendOperation as TcBendOperation) ?? this.mToolingPlan.ActiveToolSetup) as TcToolSetup;
                this.CollectToolAssemblies();
            }
        }

        /// <summary>
        /// Collects the upper tool assemblies of the tool setup together with their current placement.
        /// </summary>
        private void CollectToolAssemblies()
        {
            // Cleared so assemblies from a previous move are not restored again at the end of this
            // one.
            this.mUpperToolAssemblies.Clear();
            if (this.mToolSetUp != null)
            {
                foreach (TiToolAssembly toolAssembly in this.mToolSetUp.ToolAssemblies)
                {
                    // Every entry must be a TcToolAssembly, otherwise the cast throws.
                    TcToolAssembly assembly = (TcToolAssembly)toolAssembly;
                    // Only upper assemblies follow the press beam.
                    if (!assembly.IsLowerToolAssembly)
                    {
                        this.mUpperToolAssemblies.Add(new TcToolAssemblyTransformPair(assembly));
                    }
                }
            }
        }

        /// <summary>
        /// Moves the object.
        /// </summary>
        /// <param name="movableObject">Object that will be moved using the complemetary transformations.</param>
        /// <param name="transformForPressBeam">Transform applied on move of main object.</param>
        /// <param name="isFinalTransformation"> check for final transformation.</param>
        public override void MoveObject(TcPDMObject movableObject, TcTransform transformForPressBeam, bool isFinalTransformation)
        {
            // A transform equal to the last one is ignored. mLastTransform is only set on the
            // simulation path, so the direct path never skips.
            if (this.mLastTransform == transformForPressBeam)
            {
                return;
            }

            // The first call after a move start measures the change from the zero vector.
            TcVector lastTranslation = (this.mLastTransform == null) ? TcVector.ZeroVector : this.mLastTransform.GetTransformComponentData().TranslationVector;
            // The high bit of GetKeyState is set while the key is down. With Ctrl held the step is
            // 10, otherwise 20.
            double directionParam = ((TcUnsafeNativeMethods.GetKeyState(VK_CONTROL) & 0x8000) != 0) ? 10 : 20;
            TcVector translation = transformForPressBeam.GetTransformComponentData().TranslationVector;
            // Only the Z part of the translation change decides the stepping direction. Zero
            // counts as non-positive.
            double change = translation.Subtract(lastTranslation).GetZ();

            // Once the destination is reached, a negative change does not step further. The actors
            // are repositioned at the current operation's BEND frame and mLastTransform is left
            // unchanged.
            if (this.mIsReachDestination && change < 0)
            {
                int newFrame = this.mSimulationViewModel.SimulationManager.Director.GetIndex(this.mViewNavigationManager.CurrentBendOperationIndex, TeProcessStep.BEND);
                TsSimulationTimeInput postFrame = new TsSimulationTimeInput(newFrame, false, 10000, false, TeSimulationContext.TSC_SIMULATION, false);
                this.mSimulationViewModel.SimulationManager.Director.PostionActors(postFrame);
                return;
            }

            var storyBoard = this.mDataScope.GetPDMObject<TcBendSimulationStoryBoardMetaData>().GetStoryBoard(this.mDataScope);
            bool isSimulationExist = false;
            if (this.mSimulationViewModel != null && this.mSimulationViewModel.SimulationStoryBoardFactory?.CreateSimulationStoryBoard(TeSimulationContext.TSC_INSPECTION, storyBoard)?.FrameCount > 0)
            {
                isSimulationExist = true;
            }

            if (this.mSimulationViewModel == null || !isSimulationExist)
            {
                // The direct path moves nothing unless the moved object is a TcPressBeam.
                TcPressBeam pressBeam = movableObject as TcPressBeam;
                if (pressBeam == null)
                {
                    return;
                }

                this.mMovingPressBeam = pressBeam.GetComponentForElement();

                // Only the translation of the incoming transform is used. It is set as the beam's
                // absolute placement, not added to the previous one.
                TcTransform pressBeamTransform = TcTransform.CreateTranslation(translation);
                this.mMovingPressBeam.SetPlacement(pressBeamTransform);

                foreach (TcToolAssemblyTransformPair pair in this.mUpperToolAssemblies)
                {
                    // Built from the placement captured at move start, not the current one, so
                    // repeated calls do not accumulate.
                    TcTransform newTransForm = pair.UpperToolAssemblyPlacementMatrix * pressBeamTransform;
                    pair.UpperToolAssembly.GetComponentForElement().SetPlacement(newTransForm);
                }
            }
            else
            {
                // - We are using the step ahead/step back functionality of framing director to execute simulation of move to bound.
                // - The simulation is executed in steps of 10 while the CTRL key is pressed and of 20 otherwise.
                // - A positive change sets a negative render time, any other change a positive one.
                // - The render time is only set again when its sign or its step differs from mLastRenderTime.

                // mObjLock makes sure that only one move is executed at a time, as holding the mouse down invokes the Move method continuously.
                bool lockTaken = false;
                try
                {
                    // TryEnter without a timeout returns at once. A call that arrives while
                    // another holds the lock is dropped, including the update of mLastTransform.
                    Monitor.TryEnter(this.mObjLock, ref lockTaken);
                    {
                        if (lockTaken)
                        {
                            if (change > 0)
                            {
                                // The render time is sent only when its sign or step changes.
                                // Example: Ctrl held and change > 0 gives -10; a later call with
                                // -10 already stored skips SetRenderTime. mLastRenderTime is not
                                // reset between moves.
                                if (!(this.mLastRenderTime < 0) || (Math.Abs(this.mLastRenderTime) != directionParam))
                                {
                                    this.mSimulationViewModel.SetRenderTime(-directionParam);
                                    this.mLastRenderTime = -directionParam;
                                }

                                // A true result blocks further negative changes at the check
                                // above.
                                this.mIsReachDestination = this.mSimulationViewModel.PerformFrameExecution();
                            }
                            else
                            {
                                // A zero or negative change takes this branch with a positive
                                // render time.
                                if (!(this.mLastRenderTime > 0) || (Math.Abs(this.mLastRenderTime) != directionParam))
                                {
                                    this.mSimulationViewModel.SetRenderTime(directionParam);
                                    this.mLastRenderTime = directionParam;
                                }

                                this.mIsReachDestination = this.mSimulationViewModel.PerformFrameExecution();
                            }

                            // Updated only when the lock was taken.
                            this.mLastTransform = transformForPressBeam;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.mObjLock);
                    }
                }
            }
        }

        #endregion PrivateMethods

        #region TcToolAssemblyTransformPair

        /// <summary>
        /// Pair of an upper tool assembly and its placement at the start of the move.
        /// </summary>
        internal class TcToolAssemblyTransformPair
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TcToolAssemblyTransformPair" /> class.
            /// </summary>
            /// <param name="upperToolAssembly">The upper tool assembly.</param>
            public TcToolAssemblyTransformPair(TcToolAssembly upperToolAssembly)
            {
                this.UpperToolAssembly = upperToolAssembly;
                // The placement is captured when the pair is created, which happens when
                // CollectToolAssemblies runs at move start.
                this.UpperToolAssemblyPlacementMatrix = upperToolAssembly.GetComponentForElement().GetPlacementMatrix();
            }

            /// <summary>
            /// Gets or sets the upper tool assembly.
            /// </summary>
            public TcToolAssembly UpperToolAssembly { get; set; }

            /// <summary>
            /// Gets or sets the lower tool assembly.
            /// </summary>
            public TcToolAssembly LowerToolAssembly { get; set; }

            /// <summary>
            /// Gets or sets the placement of the upper tool assembly.
            /// </summary>
            public TcTransform UpperToolAssemblyPlacementMatrix { get; set; }
        }

        #endregion

        #region TcUnsafeNativeMethods

        /// <summary>
        /// Unsafe methods for MouseControlManager.
        /// </summary>
        internal static class TcUnsafeNativeMethods
        {
            /// <summary>
            /// Gets the Key state.
            /// </summary>
            /// <param name="nVirtKey">Virtual key for which state needs to be determined.</param>
            /// <returns>Returns state of the key.</returns>
            [DllImport("user32.dll")]
            public static extern short GetKeyState(int nVirtKey);
        }
        #endregion
    }
}

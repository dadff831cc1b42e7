/*
 * Drives the interactive drag of a back gauge finger in three calls that MoveState keeps in order:
 * MoveObjectAtStart, then MoveObject on each drag update, then MoveObjectAtEnd (or
 * OperationCanceled). The start call captures the finger, its starting placement, the current bend
 * operation, the part thickness and the snap distance, and builds a snap controller on the
 * document's solution. Each update clamps the requested translation to the finger's movement
 * bounds and neighbour limits, moves the drive units when the target is reachable, and previews a
 * snapped placement taken from CalculateTCP. The end call applies the stored snap offset and
 * queues a "Backgauge_MoveBackgauge" task carrying the resulting strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.MathLib.Utility;
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.BaseFramework.AppFWInterface;
using Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings;
using Valdano.DradaRio.AppFW.BaseFramework.Command;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.DocumentManagement;
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.AppFW.MoveToolFramework;
using Valdano.DradaRio.AppFW.MoveToolFramework.Confinements;
using Valdano.DradaRio.AppFW.ViewManagement.Modification;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendInfrastructure.Executors;
using Valdano.DradaRio.BendInfrastructureInterface;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.BendProcessDataModel.Extensions;
using Valdano.DradaRio.BendProcessDataModel.Interfaces;
using Valdano.DradaRio.BendSimulation;
using Valdano.DradaRio.BendTechnologyLib;
using Valdano.DradaRio.CoreComponents.Interface;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.Geometry;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.CoreComponents.ObjectFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.SpaceClaimInfra.CustomObjects;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework.Extensions;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.SystemFW.Units;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechInfraInterface;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;
using Math = System.Math;

namespace Valdano.DradaRio.BendMotionController
{
  /// <summary>
  /// Keeps per-drag state in fields, so one instance handles one drag at a time; the fields set at
  /// start are read by MoveObject and MoveObjectAtEnd.
  /// </summary>
  public sealed class TcBackGaugeMotionController : TcMotionControllerBase
  {
    /// <summary>
    /// Gates the public move callbacks: each one asks the state machine to advance and returns
    /// early if it lands in an unexpected state, so out-of-order calls do nothing.
    /// </summary>
    private readonly MotionStateMachine.MoveState mMoveState;
    private readonly TiCustomObjectRepository mCustomObjectRepository;
    private readonly TiDataScope mDataScope;
    private readonly TiTaskFactory mTaskFactory;
    private readonly TiViewNavigationManager mViewNavigationManager;
    /// <summary>
    /// First body of the finger's component, rendered with the snap translation to show the snapped
    /// preview.
    /// </summary>
    private TcBody mBackgaugeFingerBody;
    private TcOperation mBendOperation;
    /// <summary>
    /// Placement at drag start, compared with the end placement in UpdateBackGaugeFinger to detect
    /// movement along Y.
    /// </summary>
    private TcTransform mPreviousFingerPosition;
    private TcBackGaugeFinger mBackGaugeFinger;
    /// <summary>
    /// Snap threshold read from settings and divided by the meter-to-millimetre factor; a candidate
    /// snap is kept only while 0.8 times its offset length stays within this value.
    /// </summary>
    private double mSnappingDistance;
    private double mPartThickness;
    /// <summary>
    /// Offset from the finger origin to the last accepted snap position, zero when no snap applies;
    /// MoveObjectAtEnd applies it to the drive units.
    /// </summary>
    private TcVector mKernelTcpVect = TcVector.ZeroVector;
    /// <summary>
    /// Normalized strategy name of the last accepted snap, or "Unknown"; it is passed on with the
    /// queued move task.
    /// </summary>
    private string mKernelStrategy;

    private TcDocument mDocument;
    private bool mShiftPressed;
    /// <summary>
    /// Once set for an FmrOu system, reachability is checked with the two-axis mountability test as
    /// well.
    /// </summary>
    private bool mZMovementForTwoAxisAllowed;
    private bool mManualPositioning;
    /// <summary>
    /// Contact-stop flag of the last accepted snap, cleared when a snap is rejected by the
    /// tolerance test, and forwarded in the task parameters.
    /// </summary>
    private bool mIsContactStop;
    /// <summary>
    /// Both selection flags are computed at drag start; if either is true, MoveObject does not move
    /// the drive units.
    /// </summary>
    private bool mIsPartSelected;
    private bool mAreOtherFingersSelected;

    /// <summary>
    /// When true, MoveObjectAtEnd skips the snap application and the task, and instead runs a
    /// "MoveBGFinger" command and refreshes the custom object.
    /// </summary>
    public bool IsCoupledMotion { get; set; }
    /// <summary>
    /// Forces manual positioning as though the left Control key were held.
    /// </summary>
    public bool IgnoreCtrlKeyPressed { get; set; }

    /// <summary>
    /// Starts in the MoveNone state, so only MoveObjectAtStart can advance it.
    /// </summary>
    public TcBackGaugeMotionController(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory, TiCustomObjectRepository customObjectRepository)
    {
      mCustomObjectRepository = customObjectRepository;
      mDataScope = dataScope;
      mViewNavigationManager = viewNavigationManager;
      mTaskFactory = taskFactory;
      IsCoupledMotion = false;
      mIsContactStop = false;
      mShiftPressed = false;
      mMoveState = new MotionStateMachine.MoveState(new MotionStateMachine.MoveNone());
      mKernelStrategy = "Unknown";
      IgnoreCtrlKeyPressed = false;
    }

    /// <summary>
    /// Ignores objects that are not back gauge fingers. Initialize must run before
    /// CreateSnapController, because it sets mBendOperation, mPartThickness and mSnappingDistance,
    /// which GetReferencePos and the snap controller read.
    /// </summary>
    public override void MoveObjectAtStart(TcPDMObject movableObject)
    {
      mBackGaugeFinger = movableObject as TcBackGaugeFinger;
      if (mBackGaugeFinger == null || !(mMoveState.NextState() is MotionStateMachine.MoveAtStart)) return;

      // For a Dvr system's right finger the shift flag is forced on, which changes how
      // TransformDriveUnits moves the finger and lets UpdateBackGaugeFinger report coupled motion.
      if (TeBackGaugeSystemType.Dvr == mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType &&
          mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Right)
        mShiftPressed = true;

      mBackGaugeFinger.IsMoveX2MotionUnitOnly = false;

      // Stored before any drive-unit movement so the end-of-drag diff covers the whole drag.
      mPreviousFingerPosition = mBackGaugeFinger.GetAggregatePlacement();

      Initialize();
      GetBackgaugeFingerBody();
      CreateSnapController();

      var dataSessionManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>();
      // When no session manager is registered, the two selection flags keep their values from the
      // previous drag.
      if (dataSessionManager == null) return;

      var interactionResourceManager = dataSessionManager.CurrentDataSession.InteractionResourceManager;
      var selectedPart = interactionResourceManager.GetSelectedObjects().OfType<TcPart>().FirstOrDefault();
      mIsPartSelected = selectedPart != null;

      // A count above one means at least two fingers are selected at drag start.
      mAreOtherFingersSelected = interactionResourceManager.GetSelectedObjects().OfType<TcBackGaugeFinger>().Count() > 1;
    }

    /// <summary>
    /// Leaves mBackgaugeFingerBody null when the component yields no bodies.
    /// </summary>
    private void GetBackgaugeFingerBody()
    {
      var component = mBackGaugeFinger.GetComponentForElement();
      IDictionary<TcBody, TcTransform> bodyPlacements = new Dictionary<TcBody, TcTransform>();
      component.ExtractBodiesFromComponent(bodyPlacements);
      mBackgaugeFingerBody = bodyPlacements.Keys.FirstOrDefault();
    }

    private void CreateSnapController()
    {
      var dataSessionManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>();
      if (dataSessionManager == null || dataSessionManager.CurrentDataSession == null) return;
      var dataScope = dataSessionManager.CurrentDataSession.DataScope;
      var flipped = false;
      var orientationPlan = dataScope.GetPDMObject<TcPartOrientationPlan>();
      // The flipped flag comes from the orientation entry for the current bend: IsFlipped for
      // joggle bends, IsOriented for all others; it stays false when there is no orientation plan.
      if (orientationPlan != null)
        flipped = mBendOperation is TcJoggleBendOperation
          ? orientationPlan.BendOperationPartOrientationMap[mBendOperation].IsFlipped
          : orientationPlan.BendOperationPartOrientationMap[mBendOperation].IsOriented;

      var referencePos = GetReferencePos();

      // The dragged finger fills its own side; the other finger of the system fills the opposite
      // side, or the origin point if there is none.
      var otherBackGaugeFinger = mBackGaugeFinger.GetOtherFingerInBackgaugeSystem();
      var otherFingerPosition = otherBackGaugeFinger != null
        ? otherBackGaugeFinger.CurrentFingerOrigin
        : TcPosition.Origin;
      var leftBackGaugeFingerPos = mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Left
        ? mBackGaugeFinger.CurrentFingerOrigin
        : otherFingerPosition;
      var rightBackGaugeFingerPos = mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Right
        ? mBackGaugeFinger.CurrentFingerOrigin
        : otherFingerPosition;

      var document = TcComponentRegistry.Instance.GetRegisteredComponent<TiDocumentManager>().GetDocument(dataScope.RootPartUri);
      mDocument = document as TcDocument;
      // The snap controller is created only when the root part's document is a TcDocument;
      // MoveObject and MoveObjectAtEnd call the same solution later.
      if (mDocument != null)
      {
        var toolMeshes = GetToolMeshes(mBendOperation as TcBendOperation);
        mDocument.GetSolution().CreateSnapController(mViewNavigationManager.CurrentBendOperationIndex, flipped,
          referencePos, leftBackGaugeFingerPos, rightBackGaugeFingerPos, toolMeshes);
      }
    }

    /// <summary>
    /// Runs on every drag update: it clamps the target, moves the drive units if allowed, then
    /// either clears the preview or shows a snapped one.
    /// </summary>
    public override void MoveObject(TcPDMObject movableObject,
      TcTransform transformForBackgaugeFinger, bool isFinalTransformation)
    {
      if (!(mMoveState.NextState() is MotionStateMachine.MoveIsRunning)) return;

      var movementBounds = mBackGaugeFinger.GetMovementBounds(false);
      // Only the first bounding box of the movement bounds is used below.
      if (movementBounds == null) return;

      // Re-evaluated on every update, so pressing or releasing Control during the drag switches
      // between snapping and free positioning.
      mManualPositioning = IgnoreCtrlKeyPressed || IsKeyPressed(TeKey.LeftControl);

      if (TeBackGaugeSystemType.Dvr == mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType &&
          mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Right)
      {
        mShiftPressed = true;
        mBackGaugeFinger.IsMoveX2MotionUnitOnly = mShiftPressed;
      }
      else if (TeBackGaugeSystemType.FmrOu == mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType)
      {
        mZMovementForTwoAxisAllowed = true;
      }

      // The translation is relative to the current finger origin, so the requested target is
      // currentFingerPosition plus movementVector.
      var movementVector = transformForBackgaugeFinger.GetTransformComponentData().TranslationVector;
      var currentFingerPosition = mBackGaugeFinger.CurrentFingerOrigin;
      TcPosition hitPoint = TcPosition.Origin;
      var backgaugeFingerZDirLimitsTuple = GetZDirectionLimitsForBackgaugeFinger(mBackGaugeFinger, movementBounds[0]);
      var rayObjectIntersection = TeRayObjectIntersection.Passing;
      var hitpointX = currentFingerPosition.X + movementVector.X;
      var hitpointY = currentFingerPosition.Y + movementVector.Y;
      var hitpointZ = currentFingerPosition.Z + movementVector.Z;
      // X is limited by neighbouring fingers rather than by the box; for example, current X 100
      // with movement X 50 gives target 150, and with limits (0, 120) hitpointX becomes 120, so
      // the corrected X movement is 20.
      if ((currentFingerPosition + movementVector).X < backgaugeFingerZDirLimitsTuple.Item1 ||
          (currentFingerPosition + movementVector).X > backgaugeFingerZDirLimitsTuple.Item2)
      {
        rayObjectIntersection = TeRayObjectIntersection.Contact;

        //intersection Point
        hitpointX = (currentFingerPosition + movementVector).X < backgaugeFingerZDirLimitsTuple.Item1
          ? backgaugeFingerZDirLimitsTuple.Item1
          : backgaugeFingerZDirLimitsTuple.Item2;
      }

      // Y and Z are clamped to the first bounding box in the same way; components that are not
      // clamped keep current plus movement, so their movement is unchanged.
      if ((currentFingerPosition + movementVector).Y < movementBounds[0].GetMinCorner().Y ||
          (currentFingerPosition + movementVector).Y > movementBounds[0].GetMaxCorner().Y)
      {
        rayObjectIntersection = TeRayObjectIntersection.Contact;

        //intersection Point
        hitpointY = (currentFingerPosition + movementVector).Y < movementBounds[0].GetMinCorner().Y
          ? movementBounds[0].GetMinCorner().Y
          : movementBounds[0].GetMaxCorner().Y;
      }

      if ((currentFingerPosition + movementVector).Z < movementBounds[0].GetMinCorner().Z ||
          (currentFingerPosition + movementVector).Z > movementBounds[0].GetMaxCorner().Z)
      {
        rayObjectIntersection = TeRayObjectIntersection.Contact;

        //intersection Point
        hitpointZ = (currentFingerPosition + movementVector).Z < movementBounds[0].GetMinCorner().Z
          ? movementBounds[0].GetMinCorner().Z
          : movementBounds[0].GetMaxCorner().Z;
      }

      var x2MotionUnitBoundingBox = mBackGaugeFinger.GetX2MotionUnitBoundingBox();
      TeRayObjectIntersection x2MotionUnitIntersection = TeRayObjectIntersection.Passing;
      // The X2 motion-unit box is tested only in X2-only mode: a ray is cast from the target back
      // along the reversed movement to find where it enters the box.
      if (mBackGaugeFinger.IsMoveX2MotionUnitOnly && !x2MotionUnitBoundingBox.IsEmpty())
        x2MotionUnitIntersection = x2MotionUnitBoundingBox.TryGetRayHit(currentFingerPosition + movementVector,
          -1.0 * movementVector, out hitPoint);

      if (rayObjectIntersection == TeRayObjectIntersection.Contact ||
          x2MotionUnitIntersection == TeRayObjectIntersection.Contact)
      {
        // The axis clamps take precedence: the box hit point is used only when no axis clamp
        // applied.
        movementVector = (rayObjectIntersection == TeRayObjectIntersection.Contact
                           ? new TcPosition(hitpointX, hitpointY, hitpointZ)
                           : hitPoint) - currentFingerPosition;
      }

      var currentFingerOrigin = mBackGaugeFinger.CurrentFingerOrigin;
      var handoverTcp =
        new TcVector(currentFingerOrigin.Vector) + movementVector;

      // Because && binds tighter than ||, this is true for FmrOu, for FmrRu, for any left-mounted
      // finger, and for a Dvr right finger while the shift flag is off.
      var isXMovementUnlocked = mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType ==
                                  TeBackGaugeSystemType.FmrOu ||
                                  mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType == TeBackGaugeSystemType.FmrRu ||
                                  mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType == TeBackGaugeSystemType.Dvr &&
                                  !mShiftPressed &&
                                  mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Right ||
                                  mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Left;

      bool isFingerReachablePosition;
      // In two-axis mode the target X must be mountable, and reachability is always checked with X
      // movement unlocked.
      if (mZMovementForTwoAxisAllowed)
      {
        isFingerReachablePosition =
          mDocument.GetSolution().Is2AxisFingerMountableAtPosition(handoverTcp.X, mBackGaugeFinger.MountingPosition) &&
          mDocument.GetSolution().IsTcpReachable(
            new TcVector(handoverTcp.X, handoverTcp.Y, handoverTcp.Z), mBackGaugeFinger.MountingPosition, true);
      }
      else
      {
        isFingerReachablePosition = mDocument.GetSolution()
          .IsTcpReachable(handoverTcp, mBackGaugeFinger.MountingPosition,
            isXMovementUnlocked);
      }

      // If the target is not reachable or other objects are selected, the finger stays where it
      // is, but the snap preview below is still updated from the current origin.
      if (isFingerReachablePosition && !mIsPartSelected && !mAreOtherFingersSelected)
      {
        TcBackgaugeMovementHelper.TransformDriveUnits(mBackGaugeFinger, movementVector, mShiftPressed);
      }

      //no snapping while manual positioning
      if (mManualPositioning)
      {
        TcBackgaugeMovementHelper.RenderCustomObject(null, mCustomObjectRepository, mBackGaugeFinger);
        mKernelTcpVect = TcVector.ZeroVector;
        mKernelStrategy = "Unknown";
        return;
      }

      // The origin is read again because TransformDriveUnits may have moved the finger above.
      currentFingerOrigin = mBackGaugeFinger.CurrentFingerOrigin;
      var tcpResult = mDocument.GetSolution().CalculateTCP(mBackGaugeFinger.MountingPosition, currentFingerOrigin,
        isXMovementUnlocked);
      // CalculateTCP returns results for both sides; the one matching the finger's mounting side
      // is used.
      var closestTcpPos = mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Left
        ? tcpResult.LeftTCP
        : tcpResult.RightTCP;
      var closestVect = closestTcpPos - currentFingerOrigin;

      if (TeBackGaugeSystemType.Dvr == mBackGaugeFinger.BackGaugeSystem.BackGaugeSystemType)
      {
        // Rejects the snap when the snapped Y lies farther from the first finger's Y than
        // MaxPositionAlongX2; for example, first finger Y 0.10, snapped Y 0.35 and maximum 0.2
        // give 0.25, which is over the limit, so the preview is cleared.
        if (mManualPositioning || mBackGaugeFinger.MountingPosition == TeBackGaugeMountingPosition.Right)
        {
          var firstFinger = mBackGaugeFinger.BackGaugeSystem.BackGaugeFingers.First();
          var xPositionOfFmrFinger = firstFinger.CurrentFingerOrigin.Y;
          var maxAllowedRange = mBackGaugeFinger.BackGaugeSystem.MaxPositionAlongX2;
          var maxMovement = Math.Abs(closestTcpPos.Y - xPositionOfFmrFinger);
          if (maxMovement > maxAllowedRange)
          {
            TcBackgaugeMovementHelper.RenderCustomObject(null, mCustomObjectRepository, mBackGaugeFinger);
            mKernelTcpVect = TcVector.ZeroVector;
            mKernelStrategy = "Unknown";
            return;
          }
        }
      }

      // For example, with a snap distance of 0.01, an offset length of 0.012 gives 0.0096 and
      // snaps, while 0.013 gives 0.0104 and is rejected.
      var tolerance = closestVect.Length() * 0.8;
      // The "unknown" test is a case-sensitive substring check on the raw strategy text.
      if (!tcpResult.IsValid || tolerance > mSnappingDistance || tcpResult.Strategy.Contains("unknown"))
      {
        TcBackgaugeMovementHelper.RenderCustomObject(null, mCustomObjectRepository, mBackGaugeFinger);
        mKernelTcpVect = TcVector.ZeroVector;
        mKernelStrategy = "Unknown";
        mIsContactStop = false;

        return;
      }

      // The snap is accepted: the offset and the strategy are kept for MoveObjectAtEnd, and the
      // finger body is drawn translated by the offset.
      mIsContactStop = tcpResult.IsContactStop;
      var closestTransform = TcTransform.CreateTranslation(closestVect);
      mKernelTcpVect = closestVect;
      GetKernelStrategy(tcpResult);

      //Render the Backgauge finger after snapping
      TcBackgaugeMovementHelper.RenderCustomObject((TiGraphic)mBackgaugeFingerBody.GetTransformedRenderingExt(closestTransform), mCustomObjectRepository,
        mBackGaugeFinger);
    }

    /// <summary>
    /// Maps the kernel strategy text case-insensitively to its normalized name; for example,
    /// "CONTACT_STOP" becomes "ContactStop", and any unmatched text becomes "Unknown".
    /// </summary>
    private void GetKernelStrategy(TcTCPResult tcpResult)
    {
      switch (tcpResult.Strategy.ToLower())
      {
        case "stop1":
          mKernelStrategy = "Stop1";
          break;
        case "stop2":
          mKernelStrategy = "Stop2";
          break;
        case "stop3":
          mKernelStrategy = "Stop3";
          break;
        case "clamp1":
          mKernelStrategy = "Clamp1";
          break;
        case "clamp2":
          mKernelStrategy = "Clamp2";
          break;
        case "contact_stop":
          mKernelStrategy = "ContactStop";
          break;
        default:
          mKernelStrategy = "Unknown";
          break;
      }
    }

    /// <summary>
    /// Acts only after at least one running update. The state is set to MoveAtEnd first, so a
    /// repeated call returns immediately.
    /// </summary>
    public override void MoveObjectAtEnd()
    {
      if (!(mMoveState.StateBase is MotionStateMachine.MoveIsRunning)) return;

      mMoveState.SetToMoveAtEnd();

      if (!IsCoupledMotion)
      {
        // The solution is reset, then the stored snap offset (zero if none was accepted) is
        // applied, and the resulting origin is sent with the strategy.
        mDocument.GetSolution().Reset();
        TcBackgaugeMovementHelper.TransformDriveUnits(mBackGaugeFinger, mKernelTcpVect, mShiftPressed);

        var updatedFingerPositionAfterTransform = mBackGaugeFinger.CurrentFingerOrigin;
        UpdateBackGaugeFinger(new TcBackgaugeStrategy(mKernelStrategy, updatedFingerPositionAfterTransform),
          mBackGaugeFinger.GetAggregatePlacement());
      }
      else
      {
        var commandManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiCommandManager>();
        // The command action is empty; the command only gives the coupled move a named task before
        // the custom object is refreshed.
        commandManager.ExecuteTask("MoveBGFinger", () => { });

        TcBackgaugeMovementHelper.UpdateCustomObject(mCustomObjectRepository, mBackGaugeFinger);
      }
    }

    /// <summary>
    /// Ends the move without applying the snap or queueing a task.
    /// </summary>
    protected override void OperationCanceled()
    {
      mMoveState.SetToMoveAtEnd();
    }

    /// <summary>
    /// Returns colliders for the lower tool assemblies of the given bend's tool setup, or an empty
    /// sequence as soon as any required plan, setup, metadata or storyboard is missing.
    /// </summary>
    private IEnumerable<object> GetToolMeshes(TiBendOperation forOperation)
    {
      if (forOperation == null) return Enumerable.Empty<object>();

      var toolingPlan = mDataScope.GetPDMObject<TcToolingPlan>();
      if (toolingPlan == null) return Enumerable.Empty<object>();

      var toolSetup = toolingPlan.GetToolSetUpForGivenBendOperation(forOperation);
      if (toolSetup == null) return Enumerable.Empty<object>();

      var toolAssemblies =
        toolSetup.ToolAssemblies.Select(asm => asm as TcToolAssembly).Where(asm => asm.IsLowerToolAssembly);

      var bendSimulationMetaData = mDataScope.GetPDMObject<TcBendSimulationStoryBoardMetaData>();
      if (bendSimulationMetaData == null) return Enumerable.Empty<object>();

      var storyBoard = bendSimulationMetaData.GetStoryBoard(mDataScope);
      if (storyBoard == null) return Enumerable.Empty<object>();

      return storyBoard.GetToolAssemblyColliders(toolAssemblies);
    }

    /// <summary>
    /// Builds the move parameters from the strategy and the drag-start placement, then queues the
    /// move task.
    /// </summary>
    private void UpdateBackGaugeFinger(
      TcBackgaugeStrategy bkgStrategy, TcTransform currentPosition)
    {
      // Relative transform between the end placement and the start placement; only its Y
      // projection is used, so movement along other axes does not count as coupled.
      var transform = currentPosition.Inverse * mPreviousFingerPosition;
      var diff = transform.GetTransformComponentData().TranslationVector.YProjection;
      // Coupled motion is reported only with the shift flag on and a non-zero Y change.
      var isCoupledMotion = mShiftPressed && diff.Length() > 0;
      var operationIndex = mViewNavigationManager.CurrentBendOperationIndex;
      var param = new TcMoveBackgaugeFingerParam
      {
        BackGaugeFinger = mBackGaugeFinger,
        BendIndex = operationIndex,
        ClosestStrategy = bkgStrategy,
        IsCoupledMotion = isCoupledMotion,
        IsManualPositioining = mManualPositioning,
        IsContactStop = mIsContactStop
      };
      mTaskFactory.CreateAndQueueTask(
        new TcTaskTypeIdentification("Backgauge_MoveBackgauge"), param, true);
    }

    /// <summary>
    /// Returns null unless the part position plan, tooling plan and bend sequence all exist.
    /// </summary>
    private TcPosition GetReferencePos()
    {
      TcPosition referencePos = null;
      var partPos = mDataScope.GetPDMObject<TcPartPositionPlan>();
      var toolingPlan = mDataScope.GetPDMObject<TcToolingPlan>();
      var bendSequence = mDataScope.GetPDMObject<TcBendSequence>();

      if (partPos != null && toolingPlan != null && bendSequence != null)
      {
        referencePos =
          TcPartPositionDatumCalculator.GetPartPosition(mBendOperation, partPos, toolingPlan);
        // Falls back to the machine-cell datum, using the part's material thickness, when the
        // plan-based datum gives no position.
        if (referencePos == null)
        {
          var machineCell = mDataScope.GetPDMObject<TcMachineCell>();
          var tcPart = mDataScope.GetPDMObject<TcPart>();
          referencePos = TcPartPositionDatumCalculator.GetPartPositionForCell(mBendOperation, machineCell,
            tcPart.MaterialThickness);
        }

        var radiusVal = ((TcBendOperation)mBendOperation).ReferenceFeature.GetBendInnerRadius().Value;
        var preBendDistance = TcBackgaugeStrategyHelper.GetImmersionDepthIfPreBending(bendSequence,
          (TcBendOperation)mBendOperation, toolingPlan, mPartThickness, radiusVal);
        // Lowers the reference along Z by the pre-bend immersion depth; for example, a depth of
        // 0.002 moves it from Z 0.05 to Z 0.048.
        referencePos -= TcVector.ZVector * preBendDistance;
      }

      return referencePos;
    }

    /// <summary>
    /// Without a bend sequence or a part, mBendOperation or mPartThickness keeps its value from an
    /// earlier drag.
    /// </summary>
    private void Initialize()
    {
      var bendSequence = mDataScope.GetPDMObject<TcBendSequence>();
      if (bendSequence != null)
        mBendOperation = bendSequence[mViewNavigationManager.CurrentBendOperationIndex];

      var part = mDataScope.GetPDMObject<TcPart>();
      if (part != null)
        mPartThickness = part.MaterialThickness;

      var applicationSettingsManager =
        TcComponentRegistry.Instance.GetRegisteredComponent<TiApplicationSettingsManager>();
      mSnappingDistance = applicationSettingsManager.GetValue<double>("Snap Distance");
      mSnappingDistance /= SpaceClaimInfra.GeometryFramework.TcAccuracy.MeterToMMconversionFactor;
    }

    /// <summary>
    /// Returns the minimum and maximum X for the finger. Neighbours are found by comparing
    /// MountingPosition values, and selected fingers are not treated as constraints; when nothing
    /// is selected, every finger of the system counts as selected, so only box edges and spacing
    /// apply.
    /// </summary>
    private Tuple<double, double> GetZDirectionLimitsForBackgaugeFinger(TcBackGaugeFinger backGaugeFinger, TcBox box)
    {
      var dataSessionManager = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>();
      var selectedBackgaugeFingers = dataSessionManager.CurrentDataSession.InteractionResourceManager.GetSelectedObjects()
        .OfType<TcBackGaugeFinger>().ToList();
      if (!selectedBackgaugeFingers.Any())
        selectedBackgaugeFingers = backGaugeFinger.BackGaugeSystem.BackGaugeFingers.ToList();
      List<TcBackGaugeFinger> rightFingers = backGaugeFinger
        .BackGaugeSystem
        .BackGaugeFingers
        .Where(t => t.MountingPosition > backGaugeFinger.MountingPosition).ToList();
      List<TcBackGaugeFinger> leftFingers = backGaugeFinger
        .BackGaugeSystem
        .BackGaugeFingers
        .Where(t => t.MountingPosition < backGaugeFinger.MountingPosition).ToList();
      // Constraint fingers are the neighbours on each side that are not selected; only the first
      // of each list is used.
      var leftConstraintFingers = leftFingers.Where(t => !selectedBackgaugeFingers.Contains(t)).ToList();
      var rightConstraintFingers = rightFingers.Where(t => !selectedBackgaugeFingers.Contains(t)).ToList();
      double minX;
      // With no left neighbour the box minimum applies. Otherwise the spacing is AggregateLength
      // for FmrOu and DistanceBetweenFingers for other systems; for example, a left constraint at
      // X 0.5 with spacing 0.1 gives minX 0.6.
      if (!leftFingers.Any())
        minX = box.GetMinCorner().X;
      else
      {
        if (leftConstraintFingers.Any())
        {
          if (backGaugeFinger.BackGaugeSystem.BackGaugeSystemType ==
              TeBackGaugeSystemType.FmrOu)
            minX = leftConstraintFingers.First().CurrentFingerOrigin.X +
                   backGaugeFinger.AggregateLength.Value;
          else
            minX = leftConstraintFingers.First().CurrentFingerOrigin.X +
                   backGaugeFinger.BackGaugeSystem.DistanceBetweenFingers;
        }

        else
        {
          if (backGaugeFinger.BackGaugeSystem
                .BackGaugeSystemType == TeBackGaugeSystemType.FmrOu)
            minX = box.GetMinCorner().X + backGaugeFinger.AggregateLength.Value;
          else
            minX = box.GetMinCorner().X + backGaugeFinger.BackGaugeSystem.DistanceBetweenFingers;
        }
      }

      double maxX;
      // With no right neighbour, only Standard systems subtract AggregateLength from the box
      // maximum; all other types use the box maximum directly.
      if (!rightFingers.Any())
      {
        if (backGaugeFinger.BackGaugeSystem
              .BackGaugeSystemType == TeBackGaugeSystemType.FmrOu)
          maxX = box.GetMaxCorner().X;
        else if (backGaugeFinger.BackGaugeSystem
                   .BackGaugeSystemType == TeBackGaugeSystemType.Standard)
          maxX = box.GetMaxCorner().X - backGaugeFinger.AggregateLength.Value;
        else
          maxX = box.GetMaxCorner().X;
      }
      else
      {
        if (rightConstraintFingers.Any())
        {
          if (backGaugeFinger.BackGaugeSystem
                .BackGaugeSystemType == TeBackGaugeSystemType.FmrOu)
            maxX = rightConstraintFingers.First().CurrentFingerOrigin.X - backGaugeFinger.AggregateLength.Value;
          else
            maxX = rightConstraintFingers.First().CurrentFingerOrigin.X -
                   backGaugeFinger.BackGaugeSystem.DistanceBetweenFingers;
        }
        else
        {
          // When every right neighbour is selected, FmrOu reserves twice AggregateLength from the
          // box maximum, while other systems reserve one DistanceBetweenFingers.
          if (backGaugeFinger.BackGaugeSystem
                .BackGaugeSystemType == TeBackGaugeSystemType.FmrOu)
            maxX = box.GetMaxCorner().X - (2.0 * backGaugeFinger.AggregateLength.Value);
          else
            maxX = box.GetMaxCorner().X - backGaugeFinger.BackGaugeSystem.DistanceBetweenFingers;
        }
      }

      return new Tuple<double, double>(minX, maxX);
    }
  }
}

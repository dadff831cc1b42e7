// Stand-in for the host program (DradaRio's bending kernel, bending algorithms, back gauge solver,
// document and task parameters): plain computations on the data model, and a kernel that keeps
// and prints the offsets it is asked to move by.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendInfrastructureInterface;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.CoreComponents.Interface;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework.Extensions;
using Valdano.DradaRio.ValdanoTechInfraInterface;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;

namespace Valdano.DradaRio.BendInfrastructure
{
    /// <summary>Keeps, per bend operation, the part's and the back gauge's offset in the kernel.</summary>
    public class TcKernelInteractionHandler
    {
        public static IDictionary<int, double> PartOffsets { get; } = new Dictionary<int, double>();
        public static IDictionary<int, double> TransientPartOffsets { get; } = new Dictionary<int, double>();
        public static IDictionary<int, double> BackGaugeOffsets { get; } = new Dictionary<int, double>();

        public static void Reset()
        {
            PartOffsets.Clear();
            TransientPartOffsets.Clear();
            BackGaugeOffsets.Clear();
        }

        /// <summary>Moves the part of the operation by the offset and ends its transient move.</summary>
        public void MovePart(double offset, int operationIndex)
        {
            PartOffsets[operationIndex] = Get(PartOffsets, operationIndex) + offset;
            TransientPartOffsets[operationIndex] = 0;
            Console.WriteLine(FormattableString.Invariant($"kernel: part of operation {operationIndex} moved by {offset:0.####} (now {PartOffsets[operationIndex]:0.####})"));
        }

        public void MovePart(double offset, IEnumerable<int> operationIndices)
        {
            foreach (int index in operationIndices) MovePart(offset, index);
        }

        public void MovePartTransient(double offset, int operationIndex)
        {
            TransientPartOffsets[operationIndex] = Get(TransientPartOffsets, operationIndex) + offset;
            Console.WriteLine(FormattableString.Invariant($"kernel: part of operation {operationIndex} moved transiently by {offset:0.####} (now {TransientPartOffsets[operationIndex]:0.####})"));
        }

        public void MoveBG(double offset, int operationIndex)
        {
            BackGaugeOffsets[operationIndex] = Get(BackGaugeOffsets, operationIndex) + offset;
            Console.WriteLine(FormattableString.Invariant($"kernel: back gauge of operation {operationIndex} moved by {offset:0.####}"));
        }

        public void CreatePsuedoTaskForInteractionPostUpdate(bool isUndoable) => Console.WriteLine("kernel: post-update task created");

        private static double Get(IDictionary<int, double> offsets, int index) => offsets.TryGetValue(index, out double value) ? value : 0;
    }

    public static class TcToolLoader
    {
        /// <summary>The colour tools are shown in.</summary>
        public static Color ToolColor => Color.SteelBlue;
    }

    /// <summary>The back gauge solver's answer for a finger.</summary>
    public class TcTCPResult
    {
        public bool IsValid { get; set; }
        public string Strategy { get; set; }
        public TcPosition LeftTCP { get; set; }
        public TcPosition RightTCP { get; set; }
        public bool IsContactStop { get; set; }
    }
}

namespace Valdano.DradaRio.BendInfrastructure.Executors
{
    public static class TcBackgaugeMovementHelper
    {
        public static void TransformDriveUnits(TcBackGaugeFinger finger, TcVector movement, bool x2MotionUnitOnly) => finger.ApplyTransform(TcTransform.CreateTranslation(movement));

        public static void RenderCustomObject(TiGraphic graphic, TiCustomObjectRepository repository, TcBackGaugeFinger finger) => repository.Resolve(finger).Graphic = graphic;

        public static void UpdateCustomObject(TiCustomObjectRepository repository, TcBackGaugeFinger finger) =>
            repository.Resolve(finger).Graphic = finger.GetComponentForElement().Bodies.FirstOrDefault()?.GetTransformedRenderingExt(finger.GetAggregatePlacement());
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.GeometryFramework.Extensions
{
    /// <summary>The bending kernel's back gauge solver of a document.</summary>
    public class TcBendSolution
    {
        private readonly TiDataScope mDataScope;
        private TcPosition mReference;

        public TcBendSolution(TiDataScope dataScope) { mDataScope = dataScope; }

        public bool HasSnapController { get; private set; }

        public void CreateSnapController(int operationIndex, bool flipped, TcPosition reference, TcPosition leftFinger, TcPosition rightFinger, IEnumerable<object> toolMeshes)
        {
            mReference = reference;
            HasSnapController = true;
        }

        /// <summary>The stop on the part edge at the finger's x.</summary>
        public TcTCPResult CalculateTCP(TeBackGaugeMountingPosition side, TcPosition fingerOrigin, bool isXMovementUnlocked)
        {
            if (!HasSnapController || mReference == null) return new TcTCPResult { IsValid = false, Strategy = "unknown" };
            var stop = new TcPosition(fingerOrigin.X, mReference.Y, mReference.Z);
            return new TcTCPResult { IsValid = true, Strategy = "stop1", LeftTCP = side == TeBackGaugeMountingPosition.Left ? stop : null, RightTCP = side == TeBackGaugeMountingPosition.Right ? stop : null };
        }

        public bool IsTcpReachable(TcVector tcp, TeBackGaugeMountingPosition side, bool isXMovementUnlocked)
        {
            TcBox bounds = GetBounds(side);
            return bounds != null && Inside(tcp.X, bounds.GetMinCorner().X, bounds.GetMaxCorner().X) && Inside(tcp.Y, bounds.GetMinCorner().Y, bounds.GetMaxCorner().Y) && Inside(tcp.Z, bounds.GetMinCorner().Z, bounds.GetMaxCorner().Z);
        }

        public bool Is2AxisFingerMountableAtPosition(double x, TeBackGaugeMountingPosition side)
        {
            TcBox bounds = GetBounds(side);
            return bounds != null && Inside(x, bounds.GetMinCorner().X, bounds.GetMaxCorner().X);
        }

        public void Reset() => HasSnapController = false;

        private static bool Inside(double value, double min, double max) => TcAccuracy.CompareLengths(value, min) >= 0 && TcAccuracy.CompareLengths(value, max) <= 0;

        private TcBox GetBounds(TeBackGaugeMountingPosition side) =>
            mDataScope.GetPDMObject<TcBackGaugeSystem>()?.BackGaugeFingers.FirstOrDefault(f => f.MountingPosition == side)?.GetMovementBounds(false)?[0];
    }
}

namespace Valdano.DradaRio.AppFW.DocumentManagement
{
    public interface TiDocumentManager
    {
        object GetDocument(Uri uri);
    }

    public class TcDocument
    {
        private readonly TcBendSolution mSolution;

        public TcDocument(TiDataScope dataScope) { mSolution = new TcBendSolution(dataScope); }

        public TcBendSolution GetSolution() => mSolution;
    }
}

namespace Valdano.DradaRio.SystemFW.Units
{
    using Valdano.DradaRio.AppFW.DocumentManagement;

    public class TcDocumentManager : TiDocumentManager
    {
        public IDictionary<Uri, TcDocument> Documents { get; } = new Dictionary<Uri, TcDocument>();
        public object GetDocument(Uri uri) => Documents.TryGetValue(uri, out TcDocument document) ? document : null;
    }
}

namespace Valdano.DradaRio.BendAlgorithms
{
    public class TcToolSetupValidationAlgorithm
    {
        public TcToolSetupValidationAlgorithm(TcBendSequence bendSequence, TcToolingPlan toolingPlan) { }

        public bool IsValidForBendOperation(TcOperation operation, TcToolSetup toolSetup) => toolSetup != null && operation != null && toolSetup.OperationAssemblies.ContainsKey(operation);

        /// <summary>Checks the assembly at the offset against the retainer and the other assemblies of its holder.</summary>
        public static void ValidateExtentsForMoveTool(TcToolSetup toolSetup, TcToolAssembly assembly, double offset, IEnumerable<TcToolAssembly> selectedAssemblies, double retainerLength,
            out double extent, out bool isWorkingLengthExtent, out bool overlapExtentOccurred, double minDistance)
        {
            double length = assembly.GetAssemblyLength().Value;
            extent = Math.Max(0, -offset);
            isWorkingLengthExtent = TcAccuracy.CompareLengths(offset + length, retainerLength) <= 0;
            overlapExtentOccurred = GapsToOthers(assembly, offset, length, selectedAssemblies, toolSetup.ToolAssemblyPositions).Any(gap => TcAccuracy.CompareLengths(gap, minDistance) < 0);
        }

        /// <summary>The gaps between the assembly at the offset and the other unselected assemblies of its holder; negative where they intersect.</summary>
        internal static IEnumerable<double> GapsToOthers(TcToolAssembly assembly, double offset, double length, IEnumerable<TcToolAssembly> selectedAssemblies, IDictionary<TcToolAssembly, double> positions) =>
            positions.Where(p => p.Key != assembly && p.Key.IsLowerToolAssembly == assembly.IsLowerToolAssembly && !selectedAssemblies.Contains(p.Key))
                .Select(p => Math.Max(p.Value - (offset + length), offset - (p.Value + p.Key.GetAssemblyLength().Value)));
    }

    public static class TcToolAssemblyValidator
    {
        /// <summary>True when the assembly's bending tools are at least as long as the operation's bend line.</summary>
        public static bool ValidateSelectedAssemblyForBendOperation(TcToolAssembly assembly, TcOperation operation) =>
            !(operation is TcBendOperation bend) || TcAccuracy.CompareLengths(assembly.GetTools().Sum(t => t.Length), bend.BendLineLength.Value) >= 0;
    }
}

namespace Valdano.DradaRio.BendAlgorithms.Validators
{
    public static class TcToolAssemblyPositionValidator
    {
        public static void ValidateToolAssemblyPosition(TcToolAssembly assembly, double offset, double length, IEnumerable<TcToolAssembly> selectedAssemblies, IDictionary<TcToolAssembly, double> positions,
            double minDistance, out bool collisionExists, out bool minDistanceViolationExists)
        {
            List<double> gaps = TcToolSetupValidationAlgorithm.GapsToOthers(assembly, offset, length, selectedAssemblies, positions).ToList();
            collisionExists = gaps.Any(gap => TcAccuracy.CompareLengths(gap, 0) < 0);
            minDistanceViolationExists = gaps.Any(gap => TcAccuracy.CompareLengths(gap, minDistance) < 0);
        }
    }
}

namespace Valdano.DradaRio.BendTechnologyLib
{
    public static class TcPartPositionDatumCalculator
    {
        /// <summary>The part's datum for the operation from the part position plan, or null.</summary>
        public static TcPosition GetPartPosition(TcOperation operation, TcPartPositionPlan partPositionPlan, TcToolingPlan toolingPlan) =>
            partPositionPlan.GetPartPosition(operation as TiBendOperation)?.DatumPosition;

        /// <summary>The part's datum from the cell: on the retainer's start, the material thickness up.</summary>
        public static TcPosition GetPartPositionForCell(TcOperation operation, TcMachineCell machineCell, double materialThickness) =>
            TcPosition.Origin + machineCell.GetRetainer().GetAbsoluteTransform().Translation + TcVector.ZVector * materialThickness;
    }

    public static class TcBackgaugeStrategyHelper
    {
        /// <summary>The immersion depth when an earlier operation pre-bent the same bend line, else 0.</summary>
        public static double GetImmersionDepthIfPreBending(TcBendSequence sequence, TcBendOperation operation, TcToolingPlan toolingPlan, double thickness, double innerRadius)
        {
            bool preBent = sequence.Operations.TakeWhile(o => o != operation).OfType<TcBendOperation>()
                .Any(o => (o.StartPoint - operation.StartPoint).Length() < TcAccuracy.LengthTolerance && (o.EndPoint - operation.EndPoint).Length() < TcAccuracy.LengthTolerance);
            return preBent ? thickness + innerRadius : 0;
        }
    }
}

namespace Valdano.DradaRio.ReactorTaskData
{
    public class TcMoveToolAssemblyParam
    {
        public TcMoveToolAssemblyParam(TcOperation operation, TcToolAssembly toolAssembly, double offset, TeMovableObjectType movableObjectType, TePartAlignment partAlignment)
        {
            Operation = operation;
            ToolAssembly = toolAssembly;
            Offset = offset;
            MovableObjectType = movableObjectType;
            PartAlignment = partAlignment;
        }

        public TcOperation Operation { get; }
        public TcToolAssembly ToolAssembly { get; }
        public double Offset { get; }
        public TeMovableObjectType MovableObjectType { get; }
        public TePartAlignment PartAlignment { get; }
        public override string ToString() => $"(operation {Operation}, assembly {ToolAssembly?.ToString() ?? "none"}, offset {Offset}, {MovableObjectType}, {PartAlignment})";
    }

    public class TcToolAssemblyPositionParam
    {
        public TcToolAssembly ToolAssembly { get; set; }
        public double Position { get; set; }
        public override string ToString() => FormattableString.Invariant($"({ToolAssembly}, position {Position:0.####})");
    }

    public class TcBendTaskParam
    {
        public int BendIndex { get; set; }
        public IList<int> BendIndicies { get; } = new List<int>();
        public override string ToString() => $"(bend index {BendIndex}, bend indices [{string.Join(", ", BendIndicies)}])";
    }

    public class TcBackgaugeStrategy
    {
        public TcBackgaugeStrategy(string name, TcPosition position)
        {
            Name = name;
            Position = position;
        }

        public string Name { get; }
        public TcPosition Position { get; }
        public override string ToString() => $"{Name} at {Position}";
    }

    public class TcMoveBackgaugeFingerParam
    {
        public TcBackGaugeFinger BackGaugeFinger { get; set; }
        public int BendIndex { get; set; }
        public TcBackgaugeStrategy ClosestStrategy { get; set; }
        public bool IsCoupledMotion { get; set; }
        public bool IsManualPositioining { get; set; }
        public bool IsContactStop { get; set; }
        public override string ToString() => $"({BackGaugeFinger}, bend index {BendIndex}, strategy {ClosestStrategy}, coupled {IsCoupledMotion}, manual {IsManualPositioining}, contact stop {IsContactStop})";
    }
}

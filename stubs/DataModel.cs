// Stand-in for the host program (DradaRio's process data model and bending data model): plain
// objects that hold the data the host's part gives them and answer from it.
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.MathLib.UnitsOfMeasurement;
using Valdano.MathLib.UnitsOfMeasurement.Facilities;

namespace Valdano.DradaRio.ProcessDataModel
{
    /// <summary>An object of the process data model: a tree node with a transform and a scene component.</summary>
    public class TcPDMObject
    {
        private readonly List<TcPDMObject> mChildren = new List<TcPDMObject>();
        private readonly TcComponent mComponent = new TcComponent();
        private TcTransform mTransform = new TcTransform();

        public string Name { get; set; }
        public TcPDMObject Parent { get; private set; }
        public IEnumerable<TcPDMObject> Children => mChildren;

        public T AddChild<T>(T child) where T : TcPDMObject
        {
            child.Parent = this;
            mChildren.Add(child);
            return child;
        }

        public IEnumerable<T> GetChildren<T>() => mChildren.OfType<T>();
        public TcComponent GetComponentForElement() => mComponent;
        public void ApplyTransform(TcTransform transform) => SetTransform(transform * mTransform);
        public TcTransform GetAbsoluteTransform() => mTransform;

        public void SetTransform(TcTransform transform)
        {
            mTransform = transform;
            mComponent.SetPlacement(transform);
        }

        public override string ToString() => Name ?? GetType().Name;
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel
{
    /// <summary>An operation of a sequence.</summary>
    public class TcOperation : TcPDMObject
    {
    }
}

namespace Valdano.DradaRio.BendProcessDataModel.Interfaces
{
    /// <summary>A tool assembly.</summary>
    public interface TiToolAssembly
    {
    }
}

namespace Valdano.DradaRio.BendProcessDataModel
{
    using Valdano.DradaRio.BendProcessDataModel.Interfaces;
    using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
    using Valdano.DradaRio.ValdanoTechInfraInterface;

    /// <summary>A bend operation.</summary>
    public interface TiBendOperation
    {
    }

    /// <summary>The bend feature an operation bends.</summary>
    public class TcBendFeature
    {
        public double InnerRadius { get; set; }
        public Measurement<Length> GetBendInnerRadius() => LengthFacilities.m(InnerRadius);
    }

    public class TcBendOperation : TcOperation, TiBendOperation
    {
        public Measurement<Length> BendLineLength { get; set; }
        public Measurement<Length> AssemblyTolerance { get; set; }
        public TcPosition StartPoint { get; set; } = TcPosition.Origin;
        public TcPosition EndPoint { get; set; } = TcPosition.Origin;
        public TeBendingType BendingType { get; set; }
        public TcBendFeature ReferenceFeature { get; set; } = new TcBendFeature();
    }

    public class TcJoggleBendOperation : TcBendOperation
    {
        public TcPosition DownwardStartPoint { get; set; } = TcPosition.Origin;
        public TcPosition DownwardEndPoint { get; set; } = TcPosition.Origin;
    }

    public class TcDoublewallBendOperation : TcBendOperation
    {
    }

    /// <summary>A folding operation.</summary>
    public class TcFormOperation : TcOperation
    {
    }

    public class TcPart : TcPDMObject
    {
        public double MaterialThickness { get; set; }
    }

    public class TcPartialBendState : TcPDMObject
    {
    }

    public class TcBendSequence : TcPDMObject
    {
        public IList<TcOperation> Operations { get; } = new List<TcOperation>();
        public TcOperation this[int index] => GetOperation(index);
        public TcOperation GetOperation(int index) => index >= 0 && index < Operations.Count ? Operations[index] : null;
    }

    public class TcBendToolProperty
    {
        public string Description { get; set; }
    }

    /// <summary>A tool of an assembly, at a local x and with a length.</summary>
    public class TcBendTool : TcPDMObject
    {
        public TcBendToolProperty BendToolProperty { get; set; } = new TcBendToolProperty();
        public double X { get; set; }
        public double Length { get; set; }
    }

    public class TcToolAssembly : TcPDMObject, TiToolAssembly
    {
        public bool IsLowerToolAssembly { get; set; }
        public bool IsRotated { get; set; }
        public bool IsZBendAssembly { get; set; }

        /// <summary>How far the assembly may stand over each end of the retainer.</summary>
        public double Overhang { get; set; }

        public IEnumerable<TcBendTool> GetTools() => GetChildren<TcBendTool>();
        public Measurement<Length> GetMinXPositionOfBendingTools() => LengthFacilities.m(GetTools().Min(t => t.X));
        public Measurement<Length> GetMaxXPositionOfBendingTools() => LengthFacilities.m(GetTools().Max(t => t.X + t.Length));
        public Measurement<Length> GetAssemblyLength() => LengthFacilities.m(GetMaxXPositionOfBendingTools().Value - GetMinXPositionOfBendingTools().Value);
        public double GetMaxOverhang(bool left) => Overhang;
        public TcBox GetAssemblyBoundedBox() => GetComponentForElement().GetBoundingBox(GetAbsoluteTransform());

        public bool IsInRetainerExtents(double offset, double length, double retainerLength, bool allowOverhang)
        {
            double overhang = allowOverhang ? Overhang : 0;
            return TcAccuracy.CompareLengths(offset, -overhang) >= 0 && TcAccuracy.CompareLengths(offset + length, retainerLength + overhang) <= 0;
        }
    }

    /// <summary>A tool setup: where its assemblies stand and which operation each serves.</summary>
    public class TcToolSetup : TcPDMObject
    {
        public IDictionary<TcToolAssembly, double> ToolAssemblyPositions { get; } = new Dictionary<TcToolAssembly, double>();
        public IDictionary<TcOperation, TcToolAssembly> OperationAssemblies { get; } = new Dictionary<TcOperation, TcToolAssembly>();
        public IList<TcToolAssembly> ToolAssemblies => ToolAssemblyPositions.Keys.ToList();
        public Measurement<Length> GetAssemblyOffset(TcToolAssembly assembly) => LengthFacilities.m(ToolAssemblyPositions[assembly]);
        public IList<TcOperation> GetBendOperationsForAssembly(TcToolAssembly assembly) => OperationAssemblies.Where(p => p.Value == assembly).Select(p => p.Key).ToList();

        /// <summary>Puts the assembly into the setup at the offset.</summary>
        public void AddToolAssembly(TcToolAssembly assembly, double offset)
        {
            AddChild(assembly);
            ToolAssemblyPositions[assembly] = offset;
            assembly.SetTransform(TcTransform.CreateTranslation(TcVector.XVector * offset));
        }
    }

    public class TcToolingPlan : TcPDMObject
    {
        public IList<TcToolSetup> ToolSetups => GetChildren<TcToolSetup>().ToList();
        public TcToolSetup ActiveToolSetup => ToolSetups.FirstOrDefault();
        public TcToolSetup GetToolSetUpForGivenBendOperation(TiBendOperation operation) => ToolSetups.FirstOrDefault(s => operation is TcOperation o && s.OperationAssemblies.ContainsKey(o));
        public TcToolSetup GetToolSetUpForGivenToolAssembly(TcToolAssembly assembly) => ToolSetups.FirstOrDefault(s => assembly != null && s.ToolAssemblyPositions.ContainsKey(assembly));
        public bool IsToolAssemblyAssignedForFoldingOperation(TcToolAssembly assembly) => ToolSetups.Any(s => s.OperationAssemblies.Any(p => p.Key is TcFormOperation && p.Value == assembly));
    }

    public class TcMachineCell : TcPDMObject
    {
        public IEnumerable<T> GetMachines<T>() => GetChildren<T>();
        public TcRetainer GetRetainer() => GetMachines<TcBendMachine>().First().GetChildren<TcRetainer>().First();
        public double GetRetainerLength() => GetRetainer().Length;
    }

    public class TcBendMachine : TcPDMObject
    {
    }

    public class TcRetainer : TcPDMObject
    {
        public double Length { get; set; }
    }

    public class TcBackGaugeSystem : TcPDMObject
    {
        public TeBackGaugeSystemType BackGaugeSystemType { get; set; }
        public IEnumerable<TcBackGaugeFinger> BackGaugeFingers => GetChildren<TcBackGaugeFinger>();
        public double DistanceBetweenFingers { get; set; }
        public double MaxPositionAlongX2 { get; set; }
    }

    /// <summary>A back gauge finger; its origin is its transform's translation.</summary>
    public class TcBackGaugeFinger : TcPDMObject
    {
        public TeBackGaugeMountingPosition MountingPosition { get; set; }
        public TcBackGaugeSystem BackGaugeSystem => Parent as TcBackGaugeSystem;
        public TcPosition CurrentFingerOrigin => TcPosition.Origin + GetAbsoluteTransform().Translation;
        public Measurement<Length> AggregateLength { get; set; }
        public bool IsMoveX2MotionUnitOnly { get; set; }
        public TcBox MovementBounds { get; set; }
        public TcBox X2MotionUnitBox { get; set; } = new TcBox();
        public TcTransform GetAggregatePlacement() => GetAbsoluteTransform();
        public TcBox[] GetMovementBounds(bool forX2Only) => MovementBounds == null ? null : new[] { MovementBounds };
        public TcBox GetX2MotionUnitBoundingBox() => X2MotionUnitBox;
        public TcBackGaugeFinger GetOtherFingerInBackgaugeSystem() => BackGaugeSystem?.BackGaugeFingers.FirstOrDefault(f => f != this);
    }

    public class TcJoint
    {
        public TcVector Axis { get; set; } = TcVector.ZVector;
        public TcVector GetJointAxis() => Axis;
    }

    public class TcBendTable : TcPDMObject
    {
        public TcJoint Joint { get; } = new TcJoint();
    }

    public class TcPressBeam : TcPDMObject
    {
    }

    public class TcMotionPlan : TcPDMObject
    {
    }

    /// <summary>Where the part stands for an operation: its reference assembly and its datum.</summary>
    public class TcPartPosition
    {
        public TcToolAssembly ReferenceToolAssembly { get; set; }
        public TcPosition DatumPosition { get; set; }
    }

    public class TcPartPositionPlan : TcPDMObject
    {
        public IDictionary<TcOperation, TcPartPosition> PartPositions { get; } = new Dictionary<TcOperation, TcPartPosition>();
        public TcPartPosition GetPartPosition(TiBendOperation operation) => operation is TcOperation o && PartPositions.TryGetValue(o, out var position) ? position : null;
        public IEnumerable<TcOperation> GetOperations(TcToolAssembly assembly) => PartPositions.Where(p => p.Value.ReferenceToolAssembly == assembly).Select(p => p.Key);
    }

    public class TcPartOrientation
    {
        public bool IsFlipped { get; set; }
        public bool IsOriented { get; set; }
    }

    public class TcPartOrientationPlan : TcPDMObject
    {
        public IDictionary<TcOperation, TcPartOrientation> BendOperationPartOrientationMap { get; } = new Dictionary<TcOperation, TcPartOrientation>();
    }
}

namespace Valdano.DradaRio.BendProcessDataModel.Extensions
{
    public static class TcBendSequenceExtensions
    {
        public static int GetOperationIndex(this TcBendSequence sequence, TcOperation operation) => sequence.Operations.IndexOf(operation);
    }
}

namespace Valdano.DradaRio.ValdanoTechInfraInterface
{
    public enum TeBackGaugeSystemType
    {
        Standard,
        Dvr,
        FmrOu,
        FmrRu,
        RECTO,
        FRONT_GAUGE
    }

    public enum TeBackGaugeMountingPosition
    {
        Left,
        Right
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface
{
    public enum TeAlignmentPosition
    {
        START,
        CENTER,
        END,
        Top,
        Middle,
        Bottom
    }

    public enum TeBendingType
    {
        AirBend,
        Form
    }
}

namespace Valdano.DradaRio.BendInfrastructureInterface
{
    public enum TeMovableObjectType
    {
        Part,
        ToolAssembly
    }

    public enum TePartAlignment
    {
        ToolAssemblyRefPointAlignment,
        Top,
        Center,
        Bottom
    }
}

namespace Valdano.MathLib.UnitsOfMeasurement
{
    /// <summary>The length dimension.</summary>
    public sealed class Length
    {
    }

    /// <summary>A value in the SI unit of its dimension.</summary>
    public struct Measurement<T>
    {
        public Measurement(double value) { Value = value; }
        public double Value { get; }
    }
}

namespace Valdano.MathLib.UnitsOfMeasurement.Facilities
{
    public static class LengthFacilities
    {
        public static Measurement<Length> m(double metres) => new Measurement<Length>(metres);
    }
}

// Stand-in for the host program (DradaRio's SpaceClaim-based geometry framework): plain vector,
// transform and box arithmetic, and the components that carry placement, colour and bodies.
using System;
using System.Collections.Generic;
using System.Drawing;
using Valdano.DradaRio.CoreComponents.Interface;
using Valdano.DradaRio.CoreComponents.Interface.Geometry;

namespace Valdano.DradaRio.SpaceClaimInfra.GeometryFramework
{
    /// <summary>A vector in metres.</summary>
    public class TcVector
    {
        public TcVector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public TcVector(TcVector other) : this(other.X, other.Y, other.Z) { }
        public TcVector(TcPosition from, TcPosition to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }
        public static TcVector XVector => new TcVector(1, 0, 0);
        public static TcVector ZVector => new TcVector(0, 0, 1);
        public static TcVector ZeroVector => new TcVector(0, 0, 0);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public TcVector YProjection => new TcVector(0, Y, 0);
        public double GetX() => X;
        public double GetZ() => Z;
        public double Dot(TcVector other) => X * other.X + Y * other.Y + Z * other.Z;
        public double Length() => Math.Sqrt(Dot(this));
        public TcVector Normalize() => Length() == 0 ? ZeroVector : this * (1 / Length());
        public TcVector GetUnitVector() => Normalize();
        public TcVector Subtract(TcVector other) => this + -1.0 * other;
        public static TcVector operator +(TcVector a, TcVector b) => new TcVector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static TcVector operator *(TcVector v, double d) => new TcVector(v.X * d, v.Y * d, v.Z * d);
        public static TcVector operator *(double d, TcVector v) => v * d;
        public override string ToString() => FormattableString.Invariant($"({X:0.####}, {Y:0.####}, {Z:0.####})");
    }

    /// <summary>A position in metres.</summary>
    public class TcPosition
    {
        public TcPosition(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static TcPosition Origin => new TcPosition(0, 0, 0);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public TcVector Vector => new TcVector(X, Y, Z);
        public static TcPosition operator +(TcPosition p, TcVector v) => new TcPosition(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static TcPosition operator -(TcPosition p, TcVector v) => p + -1.0 * v;
        public static TcVector operator -(TcPosition a, TcPosition b) => new TcVector(b, a);
        public override string ToString() => Vector.ToString();
    }

    /// <summary>The parts of a transform.</summary>
    public class TcTransformComponentData
    {
        public TcVector TranslationVector { get; set; }
    }

    /// <summary>An affine transform as a 4x4 matrix acting on column vectors.</summary>
    public class TcTransform
    {
        private readonly double[,] mMatrix = new double[4, 4];

        public TcTransform()
        {
            for (int i = 0; i < 4; i++) mMatrix[i, i] = 1;
        }

        public static TcTransform Identity => new TcTransform();
        public TcVector Translation => new TcVector(mMatrix[0, 3], mMatrix[1, 3], mMatrix[2, 3]);

        public TcTransform Inverse
        {
            get
            {
                // Inverse of the 3x3 part by cofactors, then the translation.
                double[,] m = mMatrix;
                double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
                var inverse = new TcTransform();
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int r1 = (c + 1) % 3, r2 = (c + 2) % 3, c1 = (r + 1) % 3, c2 = (r + 2) % 3;
                        inverse.mMatrix[r, c] = (m[r1, c1] * m[r2, c2] - m[r1, c2] * m[r2, c1]) / det;
                    }
                }
                for (int r = 0; r < 3; r++)
                {
                    inverse.mMatrix[r, 3] = -(inverse.mMatrix[r, 0] * m[0, 3] + inverse.mMatrix[r, 1] * m[1, 3] + inverse.mMatrix[r, 2] * m[2, 3]);
                }
                return inverse;
            }
        }

        public static TcTransform CreateTranslation(TcVector v)
        {
            var t = new TcTransform();
            t.mMatrix[0, 3] = v.X;
            t.mMatrix[1, 3] = v.Y;
            t.mMatrix[2, 3] = v.Z;
            return t;
        }

        public static TcTransform operator *(TcTransform a, TcTransform b)
        {
            var product = new TcTransform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a.mMatrix[r, k] * b.mMatrix[k, c];
                    product.mMatrix[r, c] = sum;
                }
            }
            return product;
        }

        public double GetElement(int row, int column) => mMatrix[row, column];
        public TcTransformComponentData GetTransformComponentData() => new TcTransformComponentData { TranslationVector = Translation };

        /// <summary>Applies the transform to a position.</summary>
        public TcPosition Apply(TcPosition p) => new TcPosition(
            mMatrix[0, 0] * p.X + mMatrix[0, 1] * p.Y + mMatrix[0, 2] * p.Z + mMatrix[0, 3],
            mMatrix[1, 0] * p.X + mMatrix[1, 1] * p.Y + mMatrix[1, 2] * p.Z + mMatrix[1, 3],
            mMatrix[2, 0] * p.X + mMatrix[2, 1] * p.Y + mMatrix[2, 2] * p.Z + mMatrix[2, 3]);

        public override string ToString() => "translation " + Translation;
    }

    /// <summary>Whether a ray hits a box.</summary>
    public enum TeRayObjectIntersection
    {
        Passing,
        Contact
    }

    /// <summary>An axis-aligned box.</summary>
    public class TcBox
    {
        private readonly TcPosition mMin;
        private readonly TcPosition mMax;

        public TcBox() { }

        public TcBox(TcPosition min, TcPosition max)
        {
            mMin = min;
            mMax = max;
        }

        public TcPosition GetMinCorner() => mMin;
        public TcPosition GetMaxCorner() => mMax;
        public bool IsEmpty() => mMin == null;

        /// <summary>Returns the box with one corner moved by the vector.</summary>
        public TcBox Extend(bool atMaxCorner, TcVector by)
        {
            if (IsEmpty()) return this;
            return atMaxCorner ? new TcBox(mMin, mMax + by) : new TcBox(mMin + by, mMax);
        }

        /// <summary>Gives the first point where the ray from origin along direction meets the box.</summary>
        public TeRayObjectIntersection TryGetRayHit(TcPosition origin, TcVector direction, out TcPosition hitPoint)
        {
            hitPoint = null;
            if (IsEmpty()) return TeRayObjectIntersection.Passing;
            double[] o = { origin.X, origin.Y, origin.Z }, d = { direction.X, direction.Y, direction.Z };
            double[] lo = { mMin.X, mMin.Y, mMin.Z }, hi = { mMax.X, mMax.Y, mMax.Z };
            double tNear = 0, tFar = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return TeRayObjectIntersection.Passing;
                    continue;
                }
                double t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tNear = Math.Max(tNear, Math.Min(t1, t2));
                tFar = Math.Min(tFar, Math.Max(t1, t2));
            }
            if (tNear > tFar) return TeRayObjectIntersection.Passing;
            hitPoint = origin + direction * tNear;
            return TeRayObjectIntersection.Contact;
        }

        /// <summary>Returns the box around the transformed corners.</summary>
        public TcBox Transform(TcTransform t)
        {
            if (IsEmpty()) return this;
            TcPosition a = t.Apply(mMin), b = t.Apply(mMax);
            return new TcBox(new TcPosition(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)),
                new TcPosition(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)));
        }

        public override string ToString() => IsEmpty() ? "empty box" : $"box {mMin} .. {mMax}";
    }

    /// <summary>Length comparison within the modelling tolerance.</summary>
    public static class TcAccuracy
    {
        public const double MeterToMMconversionFactor = 1000;
        public const double LengthTolerance = 1e-8;

        public static int CompareLengths(double a, double b) => Math.Abs(a - b) <= LengthTolerance ? 0 : (a < b ? -1 : 1);
    }

    /// <summary>A body of a component.</summary>
    public class TcBody
    {
        public TcBody(string name) { Name = name; }
        public string Name { get; }
        public TiGraphic GetTransformedRenderingExt(TcTransform transform) => new TcGraphic($"{Name} at {transform}");
    }

    /// <summary>The scene component of a data model object.</summary>
    public class TcComponent
    {
        private TcTransform mPlacement = new TcTransform();

        public Color Color { get; private set; }
        public TcBox LocalBox { get; set; } = new TcBox();
        public IList<TcBody> Bodies { get; } = new List<TcBody>();
        public TcTransform GetPlacementMatrix() => mPlacement;
        public void SetPlacement(TcTransform placement) => mPlacement = placement;
        public void SetColor(Color color) => Color = color;
        public TcBox GetBoundingBox(TcTransform transform) => LocalBox.Transform(transform);

        public void ExtractBodiesFromComponent(IDictionary<TcBody, TcTransform> bodyPlacements)
        {
            foreach (TcBody body in Bodies) bodyPlacements[body] = mPlacement;
        }
    }
}

// Stand-in for RhinoCommon's value types of Rhino.Geometry (points, vectors, planes, boxes,
// transforms, intervals, lines, rectangles) and Rhino.RhinoMath, computed for real.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
        public double DistanceToSquared(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return dx * dx + dy * dy + dz * dz;
        }
        public void Transform(Transform xform) => this = xform.Apply(this);
        public bool EpsilonEquals(Point3d other, double epsilon) =>
            Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator +(Point3d point, Point3d point2) => new Point3d(point.X + point2.X, point.Y + point2.Y, point.Z + point2.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        public static Vector3d operator -(Point3d point1, Point3d point2) => new Vector3d(point1.X - point2.X, point1.Y - point2.Y, point1.Z - point2.Z);
        public static Point3d operator /(Point3d point, double t) => new Point3d(point.X / t, point.Y / t, point.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"{X},{Y},{Z}";
        internal static Point3d Lerp(Point3d a, Point3d b, double t) => a + (b - a) * t;
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool Unitize()
        {
            double l = Length;
            if (!IsValid || !(l > 0.0) || double.IsInfinity(l))
            {
                return false;
            }
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public bool Reverse()
        {
            X = -X; Y = -Y; Z = -Z;
            return true;
        }
        // 1: parallel, -1: antiparallel, 0: neither (or a zero vector).
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double ll = Length * other.Length;
            if (!(ll > 0.0))
            {
                return 0;
            }
            double cos = this * other / ll, cosTol = Math.Cos(angleTolerance);
            return cos >= cosTol ? 1 : cos <= -cosTol ? -1 : 0;
        }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double Multiply(Vector3d vector1, Vector3d vector2) => vector1 * vector2;
        // Angle in [0, pi]; RhinoMath.UnsetValue when a vector is zero.
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize())
            {
                return RhinoMath.UnsetValue;
            }
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));
        }
        // Angle from a to b measured counter-clockwise in the plane, in [0, 2pi).
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis, bx = b * plane.XAxis, by = b * plane.YAxis;
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0))
            {
                return RhinoMath.UnsetValue;
            }
            double angle = Math.Atan2(ax * by - ay * bx, ax * bx + ay * by);
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }
            return angle >= 2 * Math.PI ? 0.0 : angle;
        }
        public static Vector3d operator *(Vector3d vector, double t) => new Vector3d(vector.X * t, vector.Y * t, vector.Z * t);
        public static double operator *(Vector3d vector1, Vector3d vector2) => vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        public static Vector3d operator /(Vector3d vector, double t) => new Vector3d(vector.X / t, vector.Y / t, vector.Z / t);
        public static Vector3d operator -(Vector3d vector) => new Vector3d(-vector.X, -vector.Y, -vector.Z);
        internal static Vector3d Add(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public override string ToString() => $"{X},{Y},{Z}";

        // A unit vector perpendicular to v, chosen as openNURBS does (for v = Z it is the world X axis).
        internal static Vector3d Perpendicular(Vector3d v)
        {
            double[] c = { v.X, v.Y, v.Z }, r = new double[3];
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            (int i, int j) = ay > ax ? (az > ay ? (2, 1) : az >= ax ? (1, 2) : (1, 0)) : az > ax ? (2, 0) : az > ay ? (0, 2) : (0, 1);
            r[i] = -c[j];
            r[j] = c[i];
            var p = new Vector3d(r[0], r[1], r[2]);
            p.Unitize();
            return p;
        }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            Origin = origin;
            Normal = normal;
            XAxis = Vector3d.Perpendicular(normal);
            YAxis = Vector3d.CrossProduct(normal, XAxis);
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            yDirection = Vector3d.Add(yDirection, xDirection * -(yDirection * xDirection));
            yDirection.Unitize();
            Origin = origin;
            XAxis = xDirection;
            YAxis = yDirection;
            Normal = Vector3d.CrossProduct(xDirection, yDirection);
        }
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; private set; }
        public Vector3d YAxis { get; private set; }
        public Vector3d Normal { get; private set; }
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, Normal = Vector3d.Unset };
        public bool Transform(Transform xform)
        {
            Point3d o = xform.Apply(Origin);
            this = new Plane(o, xform.Apply(Origin + XAxis) - o, xform.Apply(Origin + YAxis) - o);
            return Normal.Length > 0.5;
        }
        // Plane coordinates of a point (x, y along the axes, z along the normal).
        internal Vector3d Local(Point3d p)
        {
            Vector3d v = p - Origin;
            return new Vector3d(v * XAxis, v * YAxis, v * Normal);
        }
        internal Point3d At(double x, double y) => Origin + XAxis * x + YAxis * y;
    }

    public struct BoundingBox
    {
        internal BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        internal BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (Point3d p in points)
            {
                Union(new BoundingBox(p, p));
            }
        }
        public Point3d Min { get; private set; }
        public Point3d Max { get; private set; }
        public Point3d Center => Point3d.Lerp(Min, Max, 0.5);
        public Vector3d Diagonal => Max - Min;
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public double Volume => Diagonal.X * Diagonal.Y * Diagonal.Z;
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid)
            {
                return b;
            }
            if (!b.IsValid)
            {
                return a;
            }
            return new BoundingBox(new Point3d(Math.Min(a.Min.X, b.Min.X), Math.Min(a.Min.Y, b.Min.Y), Math.Min(a.Min.Z, b.Min.Z)),
                new Point3d(Math.Max(a.Max.X, b.Max.X), Math.Max(a.Max.Y, b.Max.Y), Math.Max(a.Max.Z, b.Max.Z)));
        }
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid)
            {
                return Empty;
            }
            var box = new BoundingBox(new Point3d(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z)),
                new Point3d(Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z)));
            return box.IsValid ? box : Empty;
        }
        public void Union(BoundingBox other) => this = Union(this, other);
        public bool Contains(Point3d point) =>
            IsValid && point.X >= Min.X && point.Y >= Min.Y && point.Z >= Min.Z && point.X <= Max.X && point.Y <= Max.Y && point.Z <= Max.Z;
        public void Inflate(double amount)
        {
            if (IsValid)
            {
                var d = new Vector3d(amount, amount, amount);
                Min -= d;
                Max += d;
            }
        }
        public bool Transform(Transform xform)
        {
            if (!IsValid)
            {
                return false;
            }
            var corners = new List<Point3d>();
            for (int i = 0; i < 8; i++)
            {
                corners.Add(xform.Apply(new Point3d((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z)));
            }
            this = new BoundingBox(corners);
            return IsValid;
        }
    }

    // A 4x4 matrix acting on column vectors (row-major storage); default(Transform) acts as identity.
    public struct Transform
    {
        private double[] m;

        private Transform(double[] values) { m = values; }
        /// <summary>
        /// Here an unset matrix acts as identity, including the default returned by failed
        /// rotations; in RhinoCommon, default(Transform) is the all-zero matrix, not the identity,
        /// so its points all map to the origin.
        /// </summary>
        private double[] M => m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Transform Translation(Vector3d motion) =>
            new Transform(new double[] { 1, 0, 0, motion.X, 0, 1, 0, motion.Y, 0, 0, 1, motion.Z, 0, 0, 0, 1 });
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            if (!rotationAxis.Unitize())
            {
                return default;
            }
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            double x = rotationAxis.X, y = rotationAxis.Y, z = rotationAxis.Z;
            var r = new Transform(new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            });
            var o = new Vector3d(rotationCenter.X, rotationCenter.Y, rotationCenter.Z);
            return Translation(o) * r * Translation(-o);
        }
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            if (!startDirection.Unitize() || !endDirection.Unitize())
            {
                return default;
            }
            Vector3d axis = Vector3d.CrossProduct(startDirection, endDirection);
            double angle = Vector3d.VectorAngle(startDirection, endDirection);
            if (axis.Length < 1e-12)
            {
                if (startDirection * endDirection > 0)
                {
                    return default;
                }
                axis = Vector3d.Perpendicular(startDirection);
            }
            return Rotation(angle, axis, rotationCenter);
        }
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            double k = 1 - scaleFactor;
            return new Transform(new double[] { scaleFactor, 0, 0, anchor.X * k, 0, scaleFactor, 0, anchor.Y * k, 0, 0, scaleFactor, anchor.Z * k, 0, 0, 0, 1 });
        }
        public static Transform operator *(Transform a, Transform b)
        {
            double[] x = a.M, y = b.M, r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
                    }
                }
            }
            return new Transform(r);
        }
        internal Point3d Apply(Point3d p)
        {
            double[] a = M;
            double w = a[12] * p.X + a[13] * p.Y + a[14] * p.Z + a[15];
            w = w != 0 ? 1.0 / w : 1.0;
            return new Point3d((a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3]) * w,
                (a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7]) * w,
                (a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11]) * w);
        }
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public double ParameterAt(double normalizedParameter) => (1 - normalizedParameter) * T0 + normalizedParameter * T1;
        public override string ToString() => $"{T0},{T1}";
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Point3d PointAt(double t) => Point3d.Lerp(From, To, t);
        // Parameter of the closest point on the infinite line (0 for a zero-length line).
        public double ClosestParameter(Point3d testPoint)
        {
            Vector3d d = Direction;
            double dd = d * d;
            return dd > 0 ? (testPoint - From) * d / dd : 0.0;
        }
        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            return PointAt(limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t);
        }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
        public bool Equals(Line other) => From == other.From && To == other.To;
    }

    public struct Rectangle3d
    {
        private readonly Plane plane;
        private readonly double width, height;

        public Rectangle3d(Plane plane, double width, double height) { this.plane = plane; this.width = width; this.height = height; }
        // Closed degree-1 curve through the corners, starting at the plane origin.
        public NurbsCurve ToNurbsCurve() =>
            new NurbsCurve(new[] { plane.At(0, 0), plane.At(width, 0), plane.At(width, height), plane.At(0, height), plane.At(0, 0) });
    }

    /// <summary>
    /// Empty here, while RhinoCommon's ComponentIndex carries a ComponentIndexType and an Index
    /// identifying a sub-part of a geometry object.
    /// </summary>
    public struct ComponentIndex
    {
    }
}

namespace Rhino
{
    public static class RhinoMath
    {
        public const int UnsetIntIndex = -2147483647;
        public const double HalfPI = 1.5707963267948966;
        public const double PI = 3.141592653589793;
        internal const double UnsetValue = -1.23432101234321E+308;
        internal const double ZeroTolerance = 2.3283064365386963E-10;
        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double ToRadians(double degrees) => degrees * (Math.PI / 180.0);
        public static double ToDegrees(double radians) => radians * (180.0 / Math.PI);
        // Ratio of the unit lengths: a length in "from" units times this is the length in "to" units.
        public static double UnitScale(UnitSystem from, UnitSystem to) => Meters(from) / Meters(to);
        private static double Meters(UnitSystem u)
        {
            switch (u)
            {
                case UnitSystem.Millimeters: return 0.001;
                case UnitSystem.Microinches: return 2.54e-8;
                case UnitSystem.Mils: return 2.54e-5;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                case UnitSystem.Miles: return 1609.344;
                case UnitSystem.Yards: return 0.9144;
                // Any unit not listed above counts as one meter in this stub, so a UnitScale
                // involving it is off by that unit's true size; RhinoCommon gives units such as
                // centimeters or kilometers their own scale.
                default: return 1.0;
            }
        }
    }
}

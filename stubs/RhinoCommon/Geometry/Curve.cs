using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Eto.Forms;
using Color = System.Drawing.Color;

namespace Rhino.Geometry
{
    public enum PointContainment { Inside, Coincident }
    public enum CurveEnd { Start, End, Both }
    public enum CurveOrientation { Clockwise }
    public enum CurveOffsetCornerStyle { None, Sharp }
    public enum CurveExtensionStyle { Line }
    public enum Continuity { G2_continuous }
    public class CommonObject
    {
        public virtual bool IsValid => true;
    }
    public abstract class GeometryBase : CommonObject
    {
        public virtual bool Transform(Transform xform) => throw null;
        public virtual BoundingBox GetBoundingBox(bool accurate) => throw null;
        public virtual GeometryBase Duplicate() => throw null;
    }
    public abstract class Curve : GeometryBase
    {
        // The polyline behind every stand-in curve: vertices (a closed curve repeats its first
        // point at the end) and the increasing curve parameter at each vertex.
        internal List<Point3d> Points = new List<Point3d>();
        internal List<double> Ts = new List<double>();

        protected internal Curve() { }
        protected internal Curve(IEnumerable<Point3d> points, bool byLength) => SetPoints(points, byLength);

        // Replaces the vertices; byLength: domain [0, length], else [0, n] with one unit per segment.
        internal void SetPoints(IEnumerable<Point3d> points, bool byLength)
        {
            Points = new List<Point3d>(points);
            Ts = new List<double>();
            double t = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                t += i == 0 ? 0 : byLength ? Points[i].DistanceTo(Points[i - 1]) : 1;
                Ts.Add(t);
            }
        }

        public Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;
        public Point3d PointAtEnd => Points.Count > 0 ? Points[Points.Count - 1] : Point3d.Unset;
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Interval Domain => Ts.Count > 0 ? new Interval(Ts[0], Ts[Ts.Count - 1]) : new Interval(0, 0);
        public bool IsClosed => Points.Count >= 4 && PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance;

        // Index i of the segment [Ts[i], Ts[i+1]] that holds t (end segments for t outside the domain).
        internal int SegmentIndex(double t)
        {
            int n = Points.Count - 1, i = 0;
            while (i < n - 1 && Ts[i + 1] <= t)
            {
                i++;
            }
            return i;
        }

        public Point3d PointAt(double t)
        {
            if (Points.Count < 2)
            {
                return PointAtStart;
            }
            int i = SegmentIndex(t);
            double dt = Ts[i + 1] - Ts[i];
            return dt > 0 ? Point3d.Lerp(Points[i], Points[i + 1], (t - Ts[i]) / dt) : Points[i];
        }
        public Vector3d TangentAt(double t) => throw null;
        public Point3d PointAtNormalizedLength(double length) => throw null;
        public bool IsLinear() => throw null;
        public bool IsLinear(double tolerance) => throw null;
        public bool TryGetPolyline(out Polyline polyline) => throw null;
        public bool TryGetPlane(out Plane plane) => throw null;
        public bool ClosestPoint(Point3d testPoint, out double t) => throw null;
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance) => throw null;
        public double GetLength() => throw null;
        public double GetLength(Interval subdomain) => throw null;
        public bool LengthParameter(double segmentLength, out double t) => throw null;
        public double[] DivideByCount(int segmentCount, bool includeEnds) => throw null;
        public Curve DuplicateCurve() => throw null;
        public Curve[] DuplicateSegments() => throw null;
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => throw null;
        public Curve Extend(CurveEnd side, CurveExtensionStyle style, IEnumerable<GeometryBase> geometry) => throw null;
        public CurveOrientation ClosedCurveOrientation(Plane plane) => throw null;
        public bool Reverse() => throw null;
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => throw null;
        public Curve[] Split(IEnumerable<double> t) => throw null;
        public Curve Trim(Interval domain) => throw null;
        public NurbsCurve ToNurbsCurve() => throw null;
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance) => throw null;
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t) => throw null;
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => throw null;
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection) => throw null;
        public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance) => throw null;
        public static Curve ProjectToPlane(Curve curve, Plane plane) => throw null;
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => throw null;
        public static bool DoDirectionsMatch(Curve curveA, Curve curveB) => throw null;
    }
    // A line: domain [0, length].
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }, true) { }
        public LineCurve(Line line) : this(line.From, line.To) { }
    }
    // A polyline: domain [0, n], one unit per segment.
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points, false) { }
    }
    // Stand-in NURBS curves are of degree 1 through their points: domain [0, length].
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points, true) { }
    }
    public class CurveProxy : Curve
    {
        protected internal CurveProxy() { }
        protected internal CurveProxy(IEnumerable<Point3d> points, bool byLength) : base(points, byLength) { }
    }
    public class Polyline : Point3dList
    {
        public Polyline(IEnumerable<Point3d> collection) { }
        public bool IsClosed { get; set; }
        public int SegmentCount { get; set; }
        public Line SegmentAt(int index) => throw null;
        public Line[] GetSegments() => throw null;
        public NurbsCurve ToNurbsCurve() => throw null;
        public PolylineCurve ToPolylineCurve() => throw null;
        public int MergeColinearSegments(double angleTolerance, bool includeSeam) => throw null;
    }
}

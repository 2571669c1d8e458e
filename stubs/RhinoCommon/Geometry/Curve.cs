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
        public Point3d PointAtStart { get; set; }
        public Point3d PointAtEnd { get; set; }
        public Vector3d TangentAtStart { get; set; }
        public Interval Domain { get; set; }
        public bool IsClosed { get; set; }
        public Point3d PointAt(double t) => throw null;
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
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) { }
        public LineCurve(Line line) { }
    }
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) { }
    }
    public class NurbsCurve : Curve
    {
    }
    public class CurveProxy : Curve
    {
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

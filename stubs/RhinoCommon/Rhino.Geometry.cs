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
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin { get; set; }
        public static Point3d Unset { get; set; }
        public bool IsValid { get; set; }
        public double DistanceTo(Point3d other) => throw null;
        public double DistanceToSquared(Point3d other) => throw null;
        public void Transform(Transform xform) => throw null;
        public bool EpsilonEquals(Point3d other, double epsilon) => throw null;
        public static Point3d operator +(Point3d point, Vector3d vector) => throw null;
        public static Point3d operator +(Point3d point, Point3d point2) => throw null;
        public static Point3d operator -(Point3d point, Vector3d vector) => throw null;
        public static Vector3d operator -(Point3d point1, Point3d point2) => throw null;
        public static Point3d operator /(Point3d point, double t) => throw null;
        public static bool operator ==(Point3d a, Point3d b) => throw null;
        public static bool operator !=(Point3d a, Point3d b) => throw null;
    }
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length { get; set; }
        public bool IsValid { get; set; }
        public bool Unitize() => throw null;
        public bool Reverse() => throw null;
        public int IsParallelTo(Vector3d other, double angleTolerance) => throw null;
        public static Vector3d XAxis { get; set; }
        public static Vector3d YAxis { get; set; }
        public static Vector3d ZAxis { get; set; }
        public static Vector3d Zero { get; set; }
        public static Vector3d Unset { get; set; }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => throw null;
        public static double Multiply(Vector3d vector1, Vector3d vector2) => throw null;
        public static double VectorAngle(Vector3d a, Vector3d b) => throw null;
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane) => throw null;
        public static Vector3d operator *(Vector3d vector, double t) => throw null;
        public static double operator *(Vector3d vector1, Vector3d vector2) => throw null;
        public static Vector3d operator /(Vector3d vector, double t) => throw null;
        public static Vector3d operator -(Vector3d vector) => throw null;
    }
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal) { }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) { }
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d Normal { get; set; }
        public static Plane WorldXY { get; set; }
        public static Plane Unset { get; set; }
        public bool Transform(Transform xform) => throw null;
    }
    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public Point3d Center { get; set; }
        public Vector3d Diagonal { get; set; }
        public bool IsValid { get; set; }
        public double Volume { get; set; }
        public static BoundingBox Empty { get; set; }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) => throw null;
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b) => throw null;
        public void Union(BoundingBox other) => throw null;
        public bool Contains(Point3d point) => throw null;
        public void Inflate(double amount) => throw null;
        public bool Transform(Transform xform) => throw null;
    }
    public struct Transform
    {
        public static Transform Translation(Vector3d motion) => throw null;
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => throw null;
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter) => throw null;
        public static Transform Scale(Point3d anchor, double scaleFactor) => throw null;
        public static Transform operator *(Transform a, Transform b) => throw null;
    }
    public struct Interval
    {
        public Interval(double t0, double t1) { }
        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Mid { get; set; }
        public double Length { get; set; }
        public double ParameterAt(double normalizedParameter) => throw null;
    }
    public struct Line
    {
        public Line(Point3d from, Point3d to) { }
        public Line(Point3d start, Vector3d span) { }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length { get; set; }
        public Vector3d Direction { get; set; }
        public Point3d PointAt(double t) => throw null;
        public double ClosestParameter(Point3d testPoint) => throw null;
        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment) => throw null;
        public NurbsCurve ToNurbsCurve() => throw null;
        public bool Equals(Line other) => throw null;
    }
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height) { }
        public NurbsCurve ToNurbsCurve() => throw null;
    }
    public struct ComponentIndex
    {
    }
    public struct MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
    }
    public enum PointContainment { Inside, Coincident }
    public enum EdgeAdjacency { Naked }
    public enum BrepLoopType { Outer, Inner }
    public enum CurveEnd { Start, End, Both }
    public enum PointFaceRelation { Interior }
    public enum LoftType { Normal }
    public enum CurveOrientation { Clockwise }
    public enum CurveOffsetCornerStyle { None, Sharp }
    public enum CurveExtensionStyle { Line }
    public enum Continuity { G2_continuous }
    public enum BrepSolidOrientation { Inward }
    public class CommonObject
    {
        public bool IsValid { get; set; }
    }
    public abstract class GeometryBase : CommonObject
    {
        public bool Transform(Transform xform) => throw null;
        public BoundingBox GetBoundingBox(bool accurate) => throw null;
        public GeometryBase Duplicate() => throw null;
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
    public class Surface : GeometryBase
    {
        public static Surface CreateExtrusion(Curve profile, Vector3d direction) => throw null;
        public Brep ToBrep() => throw null;
        public Vector3d NormalAt(double u, double v) => throw null;
        public Point3d PointAt(double u, double v) => throw null;
        public Interval Domain(int direction) => throw null;
        public bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw null;
        public bool FrameAt(double u, double v, out Plane frame) => throw null;
        public Curve IsoCurve(int direction, double constantParameter) => throw null;
    }
    public class SurfaceProxy : Surface
    {
    }
    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { }
    }
    public class Extrusion : Surface
    {
    }
    public class Brep : GeometryBase
    {
        public BrepFaceList Faces { get; set; }
        public BrepEdgeList Edges { get; set; }
        public BrepVertexList Vertices { get; set; }
        public bool IsSolid { get; set; }
        public BrepSolidOrientation SolidOrientation { get; set; }
        public Brep DuplicateBrep() => throw null;
        public Curve[] DuplicateEdgeCurves() => throw null;
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) => throw null;
        public Curve[] DuplicateNakedEdgeCurves(bool outer, bool inner) => throw null;
        public void Flip() => throw null;
        public Brep CapPlanarHoles(double tolerance) => throw null;
        public bool MergeCoplanarFaces(double tolerance) => throw null;
        public Point3d ClosestPoint(Point3d testPoint) => throw null;
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => throw null;
        public Brep[] Split(IEnumerable<GeometryBase> cutters, Vector3d normal, bool planView, double intersectionTolerance) => throw null;
        public void Append(Brep other) => throw null;
        public bool Repair(double tolerance) => throw null;
        public void Standardize() => throw null;
        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) => throw null;
        public Brep[] Split(IEnumerable<Curve> cutters, double intersectionTolerance) => throw null;
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => throw null;
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance) => throw null;
        public static Curve[] CreateContourCurves(Brep brepToContour, Plane sectionPlane) => throw null;
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) => throw null;
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) => throw null;
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles) => throw null;
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid) => throw null;
        public static Brep[] CreateOffsetBrep(Brep brep, double distance, bool solid, bool extend, double tolerance, out Brep[] outBlends, out Brep[] outWalls) => throw null;
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) => throw null;
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) => throw null;
    }
    public class BrepFace : SurfaceProxy
    {
        public Brep CreateExtrusion(Curve pathCurve, bool cap) => throw null;
        public PointFaceRelation IsPointOnFace(double u, double v) => throw null;
        public Brep DuplicateFace(bool duplicateMeshes) => throw null;
        public BrepLoop OuterLoop { get; set; }
        public BrepLoopList Loops { get; set; }
        public Surface UnderlyingSurface() => throw null;
    }
    public class BrepEdge : CurveProxy
    {
        public EdgeAdjacency Valence { get; set; }
        public Curve EdgeCurve { get; set; }
    }
    public class Point : GeometryBase
    {
        public Point3d Location { get; set; }
    }
    public class BrepVertex : Point
    {
    }
    public class BrepLoop : GeometryBase
    {
        public BrepLoopType LoopType { get; set; }
        public Curve To3dCurve() => throw null;
    }
    public class Mesh : GeometryBase
    {
        public Mesh() { }
        public MeshVertexList Vertices { get; set; }
        public MeshFaceList Faces { get; set; }
        public bool IsClosed { get; set; }
        public bool Compact() => throw null;
        public Polyline[] GetNakedEdges() => throw null;
    }
    public abstract class AnnotationBase : GeometryBase
    {
        public Plane Plane { get; set; }
        public string PlainText { get; set; }
        public double TextHeight { get; set; }
    }
    public class TextEntity : AnnotationBase
    {
        public TextEntity() { }
    }
    public class TextDot : GeometryBase
    {
    }
    public class Unroller
    {
        public Unroller(Brep brep) { }
        public bool ExplodeOutput { get; set; }
        public void AddFollowingGeometry(Curve curve) => throw null;
        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots) => throw null;
    }
    public class AreaMassProperties
    {
        public static AreaMassProperties Compute(Brep brep) => throw null;
        public double Area { get; set; }
        public Point3d Centroid { get; set; }
    }
    public class VolumeMassProperties
    {
        public static VolumeMassProperties Compute(Brep brep) => throw null;
        public double Volume { get; set; }
    }
}

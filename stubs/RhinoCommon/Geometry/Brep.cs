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
    public struct MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
    }
    public enum EdgeAdjacency { Naked }
    public enum BrepLoopType { Outer, Inner }
    public enum PointFaceRelation { Interior }
    public enum LoftType { Normal }
    public enum BrepSolidOrientation { Inward }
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

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints) => throw null;
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints) => throw null;
    }
}

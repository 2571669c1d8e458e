// Stand-in for RhinoCommon's surfaces and boundary representations, kept to planar polygons. A
// Brep face is an outer loop and holes of 3D points in one plane (the outer loop runs
// counter-clockwise about the face normal); edges and vertices are rebuilt from the loops, faces
// sharing an edge where their loops have the same segment within the brep's tolerance. A surface
// is a plane over (u, v) extents (PlaneSurface, a face's plane over the face's extents) or a
// polyline profile swept along a vector (Extrusion).
// Plain stand-ins for the CAD kernel's own work return what RhinoCommon returns on failure:
// CreateBooleanUnion, CreateBooleanDifference, CreateFromOffsetFace and CreateFromMesh give null;
// CreateFromLoft, CreateContourCurves, CreateOffsetBrep, Split by breps and
// Unroller.PerformUnroll give empty arrays; Repair and Intersection.BrepBrep give false.
// CreateFromCornerPoints makes planar faces only (null for four corners off one plane), and
// Intersection.CurveBrep reports no overlap curves.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum EdgeAdjacency { Naked, Interior, NonManifold }
    public enum BrepLoopType { Outer, Inner }
    public enum PointFaceRelation { Exterior, Interior, Boundary }
    public enum LoftType { Normal }
    public enum BrepSolidOrientation { None, Outward, Inward }

    public class Surface : GeometryBase
    {
        internal Plane Frame;
        internal Interval U, V;

        // Point, parameter directions, (u, v) of the closest point and the brep of the surface:
        // a plane here, overridden by Extrusion.
        internal virtual Point3d At(double u, double v) => Frame.At(u, v);
        internal virtual void Axes(double u, out Vector3d x, out Vector3d y)
        {
            x = Frame.XAxis;
            y = Frame.YAxis;
        }
        internal virtual void Uv(Point3d p, out double u, out double v)
        {
            Vector3d q = Frame.Local(p);
            u = Clamp(q.X, U);
            v = Clamp(q.Y, V);
        }
        internal virtual Curve Iso(double v) => new LineCurve(At(U.T0, v), At(U.T1, v));
        internal virtual Brep Make() => new Brep(Brep.Tiny, new[] { Brep.Loop(At(U.T0, V.T0), At(U.T1, V.T0), At(U.T1, V.T1), At(U.T0, V.T1)) });
        internal static double Clamp(double t, Interval i) => Math.Max(i.Min, Math.Min(i.Max, t));

        public static Surface CreateExtrusion(Curve profile, Vector3d direction) =>
            profile == null || profile.Points.Count < 2 || !(direction.Length > 0) ? null : new Extrusion(profile, direction);
        public Brep ToBrep() => Make();
        public Vector3d NormalAt(double u, double v)
        {
            Axes(u, out Vector3d x, out Vector3d y);
            Vector3d n = Vector3d.CrossProduct(x, y);
            n.Unitize();
            return n;
        }
        public Point3d PointAt(double u, double v) => At(u, v);
        public Interval Domain(int direction) => direction == 0 ? U : V;
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Uv(testPoint, out u, out v);
            return true;
        }
        public bool FrameAt(double u, double v, out Plane frame)
        {
            Axes(u, out Vector3d x, out Vector3d y);
            frame = new Plane(At(u, v), x, y);
            return true;
        }
        public Curve IsoCurve(int direction, double constantParameter) =>
            direction == 0 ? Iso(constantParameter) : new LineCurve(At(constantParameter, V.T0), At(constantParameter, V.T1));
        public override BoundingBox GetBoundingBox(bool accurate) => ToBrep().GetBoundingBox(accurate);
        public override bool Transform(Transform xform)
        {
            double s = Planar.Scale(xform, Frame);
            U = new Interval(U.T0 * s, U.T1 * s);
            V = new Interval(V.T0 * s, V.T1 * s);
            return Frame.Transform(xform);
        }
        public override GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }

    public class SurfaceProxy : Surface
    {
    }

    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            Frame = plane;
            U = xExtents;
            V = yExtents;
        }
    }

    // The profile polyline swept along D: u runs along the profile, v from 0 to |D|.
    public class Extrusion : Surface
    {
        Curve C;
        Vector3d D;

        internal Extrusion(Curve profile, Vector3d d)
        {
            C = new PolylineCurve(profile.Points);
            D = d;
            U = C.Domain;
            V = new Interval(0, d.Length);
        }
        Vector3d Dir => D / D.Length;
        internal override Point3d At(double u, double v) => C.PointAt(u) + Dir * v;
        internal override void Axes(double u, out Vector3d x, out Vector3d y)
        {
            x = C.TangentAt(u);
            y = Dir;
        }
        // The closest profile point seen along D gives u; v is the height along D above it.
        internal override void Uv(Point3d p, out double u, out double v)
        {
            Point3d o = C.PointAtStart;
            new PolylineCurve(C.Points.Select(q => q - Dir * ((q - o) * Dir))).ClosestPoint(p - Dir * ((p - o) * Dir), out u);
            v = Clamp((p - C.PointAt(u)) * Dir, V);
        }
        internal override Curve Iso(double v) => new PolylineCurve(C.Points.Select(q => q + Dir * v));
        // One planar face per profile segment.
        internal override Brep Make()
        {
            var faces = new List<List<List<Point3d>>>();
            for (int i = 0; i + 1 < C.Points.Count; i++)
            {
                Point3d a = C.Points[i], b = C.Points[i + 1];
                if (a.DistanceTo(b) > Brep.Tiny)
                {
                    faces.Add(Brep.Loop(a, b, b + D, a + D));
                }
            }
            return new Brep(Brep.Tiny, faces);
        }
        public override bool Transform(Transform xform)
        {
            D = xform.Apply(C.PointAtStart + D) - xform.Apply(C.PointAtStart);
            V = new Interval(0, D.Length);
            return C.Transform(xform);
        }
        public override GeometryBase Duplicate() => new Extrusion(C, D);
    }

    public class Brep : GeometryBase
    {
        internal const double Tiny = 1e-6;
        internal List<BrepFace> F = new List<BrepFace>();
        internal List<BrepEdge> E = new List<BrepEdge>();
        internal List<BrepVertex> Vx = new List<BrepVertex>();
        // Distance within which loop points are one vertex.
        internal double Tol = Tiny;

        public Brep()
        {
            Faces = new BrepFaceList(this);
            Edges = new BrepEdgeList(this);
            Vertices = new BrepVertexList(this);
        }

        internal Brep(double tol, IEnumerable<List<List<Point3d>>> faces) : this()
        {
            Tol = tol;
            F.AddRange(faces.Select(l => new BrepFace(l)));
            Build();
        }

        internal static List<List<Point3d>> Loop(params Point3d[] p) => new List<List<Point3d>> { p.ToList() };
        static List<List<Point3d>> Copy(List<List<Point3d>> l) => l.Select(r => new List<Point3d>(r)).ToList();

        // Rebuilds the faces' planes and loops, the vertices and the edges from the face loops.
        internal Brep Build()
        {
            E.Clear();
            Vx.Clear();
            var nodes = new Nodes(Tol);
            var map = new Dictionary<(int, int), BrepEdge>();
            for (int f = 0; f < F.Count; f++)
            {
                F[f].Set(this, f);
                foreach (BrepLoop loop in F[f].Lp)
                {
                    var r = loop.R;
                    for (int i = 0; i < r.Count; i++)
                    {
                        int a = nodes[r[i]], b = nodes[r[(i + 1) % r.Count]];
                        while (Vx.Count < nodes.P.Count)
                        {
                            Vx.Add(new BrepVertex(nodes.P[Vx.Count]));
                        }
                        if (a == b)
                        {
                            continue;
                        }
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        if (!map.TryGetValue(key, out BrepEdge e))
                        {
                            map[key] = e = new BrepEdge(nodes.P[a], nodes.P[b], a, b);
                            E.Add(e);
                        }
                        e.Uses.Add((loop, a == e.A));
                    }
                }
            }
            return this;
        }

        // Signed volume by the divergence theorem (positive for outward faces of a closed brep).
        internal double Signed() => F.Sum(f => Planar.Moment(f.L, f.Frame, out _) * ((f.Frame.Origin - Point3d.Origin) * f.Frame.Normal)) / 3;

        // Faces turned to agree with their neighbours across shared edges; a solid then outward.
        internal void Orient()
        {
            var adj = F.Select(_ => new List<(int g, bool same)>()).ToArray();
            foreach (var e in E.Where(e => e.Uses.Count == 2))
            {
                int a = e.Uses[0].loop.Face.I, b = e.Uses[1].loop.Face.I;
                bool same = e.Uses[0].fwd == e.Uses[1].fwd;
                adj[a].Add((b, same));
                adj[b].Add((a, same));
            }
            var flip = new bool?[F.Count];
            for (int s = 0; s < F.Count; s++)
            {
                if (flip[s] != null)
                {
                    continue;
                }
                flip[s] = false;
                var q = new Queue<int>(new[] { s });
                while (q.Count > 0)
                {
                    int f = q.Dequeue();
                    foreach (var (g, same) in adj[f].Where(x => flip[x.g] == null))
                    {
                        flip[g] = flip[f] ^ same;
                        q.Enqueue(g);
                    }
                }
            }
            for (int f = 0; f < F.Count; f++)
            {
                if (flip[f] == true)
                {
                    F[f].L.ForEach(r => r.Reverse());
                }
            }
            Build();
            if (IsSolid && Signed() < 0)
            {
                Flip();
            }
        }

        public BrepFaceList Faces { get; }
        public BrepEdgeList Edges { get; }
        public BrepVertexList Vertices { get; }
        public override bool IsValid => F.Count > 0;
        public bool IsSolid => E.Count > 0 && E.All(e => e.Uses.Count == 2);
        public BrepSolidOrientation SolidOrientation =>
            !IsSolid ? BrepSolidOrientation.None : Signed() < 0 ? BrepSolidOrientation.Inward : BrepSolidOrientation.Outward;
        public Brep DuplicateBrep() => new Brep(Tol, F.Select(f => Copy(f.L)));
        public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) =>
            E.Where(e => !nakedOnly || e.Uses.Count == 1).Select(e => e.EdgeCurve).ToArray();
        public Curve[] DuplicateNakedEdgeCurves(bool outer, bool inner) =>
            E.Where(e => e.Uses.Count == 1 && (e.Uses[0].loop.LoopType == BrepLoopType.Outer ? outer : inner)).Select(e => e.EdgeCurve).ToArray();
        public void Flip()
        {
            F.ForEach(f => f.L.ForEach(r => r.Reverse()));
            Build();
        }

        // Naked edges chained into closed loops; each planar loop (not lying in a face beside it)
        // gets a cap face, coplanar loops nested into caps with holes.
        public Brep CapPlanarHoles(double tolerance)
        {
            var open = E.Where(e => e.Uses.Count == 1).ToList();
            // A cap runs along an edge against its face: from To(e) to From(e).
            int From(BrepEdge e) => e.Uses[0].fwd ? e.B : e.A;
            int To(BrepEdge e) => e.Uses[0].fwd ? e.A : e.B;
            var starts = open.ToLookup(From);
            var used = new HashSet<BrepEdge>();
            var groups = new List<List<List<Point3d>>>();
            foreach (BrepEdge e0 in open)
            {
                var r = new List<Point3d>();
                var es = new List<BrepEdge>();
                for (BrepEdge e = e0; e != null && used.Add(e); e = starts[To(e)].FirstOrDefault(x => !used.Contains(x)))
                {
                    r.Add(Vx[From(e)].Location);
                    es.Add(e);
                }
                if (es.Count < 3 || To(es[es.Count - 1]) != From(e0) || !Planar.PlaneOf(r, tolerance, out Plane pl)
                    || es.Any(e => Planar.OnPlane(e.Uses[0].loop.Face.Frame, pl.Normal, r, tolerance)))
                {
                    continue;
                }
                var g = groups.FirstOrDefault(x => Planar.PlaneOf(x[0], double.MaxValue, out Plane gp) && Planar.OnPlane(gp, pl.Normal, r, tolerance));
                if (g == null)
                {
                    groups.Add(g = new List<List<Point3d>>());
                }
                g.Add(r);
            }
            var caps = new List<List<List<Point3d>>>();
            foreach (var g in groups)
            {
                Planar.PlaneOf(g.OrderByDescending(r => Planar.Normal(r).Length).First(), double.MaxValue, out Plane pl);
                caps.AddRange(Planar.Nest(g, pl, tolerance));
            }
            return caps.Count == 0 ? null : new Brep(Tol, F.Select(f => Copy(f.L)).Concat(caps));
        }

        // Coplanar faces joined by edges become one face: their loop segments, split where a
        // vertex of another lies on them, cancel where two faces meet; the rest chain into loops.
        public bool MergeCoplanarFaces(double tolerance)
        {
            var g = Enumerable.Range(0, F.Count).ToArray();
            int Root(int i) => g[i] == i ? i : g[i] = Root(g[i]);
            foreach (var e in E.Where(e => e.Uses.Count == 2))
            {
                BrepFace a = e.Uses[0].loop.Face, b = e.Uses[1].loop.Face;
                if (a != b && Planar.OnPlane(a.Frame, b.Frame.Normal, b.L[0], tolerance))
                {
                    g[Root(a.I)] = Root(b.I);
                }
            }
            var groups = Enumerable.Range(0, F.Count).GroupBy(Root).Select(x => x.Select(i => F[i]).ToList()).ToList();
            if (groups.All(x => x.Count == 1))
            {
                return false;
            }
            var faces = new List<List<List<Point3d>>>();
            foreach (var fs in groups)
            {
                if (fs.Count == 1)
                {
                    faces.Add(fs[0].L);
                    continue;
                }
                Plane pl = fs[0].Frame;
                var nodes = new Nodes(Tol);
                var others = new HashSet<int>(F.Except(fs).SelectMany(f => f.L.SelectMany(r => r)).Select(x => nodes[x]));
                var pts = fs.SelectMany(f => f.L.SelectMany(r => r)).ToList();
                var segs = new HashSet<(int, int)>();
                foreach (BrepFace f in fs)
                {
                    foreach (var r0 in f.L)
                    {
                        var r = Planar.Insert(f.Frame.Normal * pl.Normal > 0 ? r0 : Enumerable.Reverse(r0).ToList(), pts, Tol);
                        for (int i = 0; i < r.Count; i++)
                        {
                            int a = nodes[r[i]], b = nodes[r[(i + 1) % r.Count]];
                            if (a != b && !segs.Remove((b, a)))
                            {
                                segs.Add((a, b));
                            }
                        }
                    }
                }
                var left = segs.ToList();
                var rings = new List<List<Point3d>>();
                while (left.Count > 0)
                {
                    var ring = new List<Point3d>();
                    for (var s = left[0]; ; s = left.First(x => x.Item1 == s.Item2))
                    {
                        left.Remove(s);
                        ring.Add(nodes.P[s.Item1]);
                        if (!left.Any(x => x.Item1 == s.Item2))
                        {
                            break;
                        }
                    }
                    rings.Add(Planar.Straighten(ring, x => others.Contains(nodes[x]), tolerance));
                }
                faces.AddRange(Planar.Nest(rings, pl, tolerance));
            }
            F = faces.Select(l => new BrepFace(l)).ToList();
            Build();
            return true;
        }

        public Point3d ClosestPoint(Point3d testPoint) =>
            F.Count == 0 ? Point3d.Unset : F.Select(f => f.Closest(testPoint)).OrderBy(x => x.DistanceTo(testPoint)).First();

        // Ray parity for solids, over a few skew directions until one misses every edge.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid)
            {
                return false;
            }
            if (ClosestPoint(point).DistanceTo(point) <= tolerance)
            {
                return !strictlyIn;
            }
            int hits = 0;
            foreach (var dir in new[] { new Vector3d(0.5377, 0.6263, 0.5645), new Vector3d(-0.7071, 0.3873, 0.5916), new Vector3d(0.2236, -0.8367, 0.5) })
            {
                hits = 0;
                bool clean = true;
                foreach (BrepFace f in F)
                {
                    double dn = dir * f.Frame.Normal, t = (f.Frame.Origin - point) * f.Frame.Normal / dn;
                    int s = Math.Abs(dn) < 1e-12 || t <= 0 ? -1 : Planar.InRegion(f.L, point + dir * t, f.Frame, Tol * 1e-3);
                    clean &= s != 0;
                    hits += s > 0 ? 1 : 0;
                }
                if (clean)
                {
                    break;
                }
            }
            return hits % 2 == 1;
        }

        // Each face is cut by the lines that cuts gives for it; the sub-faces make pieces joined
        // across the edges they share with sub-faces of other faces.
        Brep[] SplitBy(Func<BrepFace, List<Line>> cuts, double tol)
        {
            var parts = new List<(int face, List<List<Point3d>> loops)>();
            bool cut = false;
            foreach (BrepFace f in F)
            {
                var c = cuts(f);
                var rs = c.Count == 0 ? new List<List<List<Point3d>>>() : Planar.Cut(f.L, c, f.Frame, tol);
                cut |= rs.Count > 1;
                parts.AddRange((rs.Count == 0 ? new List<List<List<Point3d>>> { f.L } : rs).Select(r => (f.I, r)));
            }
            if (!cut)
            {
                return new Brep[0];
            }
            var pts = parts.SelectMany(p => p.loops.SelectMany(r => r)).ToList();
            var all = new Brep(Tol, parts.Select(p => p.loops.Select(r => Planar.Insert(r, pts, Tol)).ToList()));
            var g = Enumerable.Range(0, parts.Count).ToArray();
            int Root(int i) => g[i] == i ? i : g[i] = Root(g[i]);
            foreach (var e in all.E)
            {
                foreach (var (a, b) in e.Uses.SelectMany(x => e.Uses.Select(y => (x.loop.Face.I, y.loop.Face.I))))
                {
                    if (parts[a].face != parts[b].face)
                    {
                        g[Root(a)] = Root(b);
                    }
                }
            }
            var pieces = all.F.GroupBy(f => Root(f.I)).Select(x => new Brep(Tol, x.Select(f => f.L))).ToArray();
            return pieces.Length > 1 ? pieces : new Brep[0];
        }

        static IEnumerable<Line> Segments(Curve c) => c.Points.Zip(c.Points.Skip(1), (a, b) => new Line(a, b));

        public Brep[] Split(IEnumerable<GeometryBase> cutters, Vector3d normal, bool planView, double intersectionTolerance)
        {
            if (cutters == null || !normal.Unitize())
            {
                return new Brep[0];
            }
            var segs = cutters.OfType<Curve>().SelectMany(Segments).ToList();
            return SplitBy(f => segs.Select(s => Swept(f, s, normal)).Where(l => l != null).Select(l => l.Value).ToList(), intersectionTolerance);
        }

        // Where segment s swept along n meets face f's plane: s seen along n on the plane, or,
        // for a plane parallel to n, the line along n through the point where s crosses it.
        static Line? Swept(BrepFace f, Line s, Vector3d n)
        {
            Plane p = f.Frame;
            double dn = n * p.Normal, ds = s.Direction * p.Normal;
            if (Math.Abs(dn) > 1e-9)
            {
                return new Line(s.From + n * ((p.Origin - s.From) * p.Normal / dn), s.To + n * ((p.Origin - s.To) * p.Normal / dn));
            }
            BoundingBox box = f.GetBoundingBox(false);
            double t = Math.Abs(ds) < 1e-12 ? -1 : (p.Origin - s.From) * p.Normal / ds, big = box.Diagonal.Length + 1;
            Point3d x = s.PointAt(t) + n * ((box.Center - s.PointAt(t)) * n);
            return t < -1e-9 || t > 1 + 1e-9 ? (Line?)null : new Line(x - n * big, x + n * big);
        }

        public void Append(Brep other)
        {
            F.AddRange(other.F.Select(f => new BrepFace(Copy(f.L))));
            Build();
        }

        public bool Repair(double tolerance) => false;

        // Planar faces are already in standard form.
        public void Standardize()
        {
        }

        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) => new Brep[0];

        // Cuts by the curve segments lying in each face's plane (within the tolerance).
        public Brep[] Split(IEnumerable<Curve> cutters, double intersectionTolerance)
        {
            if (cutters == null)
            {
                return new Brep[0];
            }
            var segs = cutters.Where(c => c != null).SelectMany(Segments).ToList();
            return SplitBy(f => segs.Where(s => Math.Abs(f.Frame.Local(s.From).Z) <= intersectionTolerance && Math.Abs(f.Frame.Local(s.To).Z) <= intersectionTolerance).ToList(), intersectionTolerance);
        }

        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => null;
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance) => null;
        public static Curve[] CreateContourCurves(Brep brepToContour, Plane sectionPlane) => new Curve[0];

        // A planar face through the corners (a triangle when two coincide).
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var r = Planar.Clean(new[] { corner1, corner2, corner3, corner4 }, tolerance);
            return r.Count >= 3 && Planar.PlaneOf(r, tolerance, out _) ? new Brep(tolerance, new[] { new List<List<Point3d>> { r } }) : null;
        }

        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) => new Brep[0];
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles) => null;
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid) => null;
        public static Brep[] CreateOffsetBrep(Brep brep, double distance, bool solid, bool extend, double tolerance, out Brep[] outBlends, out Brep[] outWalls)
        {
            outBlends = new Brep[0];
            outWalls = new Brep[0];
            return new Brep[0];
        }

        // Closed planar curves grouped by plane; in each plane the loops nest into faces with
        // holes, one brep per outer loop, all faces of a plane turned like its largest loop.
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var groups = new List<(Plane pl, List<List<Point3d>> rings)>();
            foreach (Curve c in inputLoops ?? new Curve[0])
            {
                var r = c == null || c.Points.Count < 4 || c.PointAtStart.DistanceTo(c.PointAtEnd) > tolerance ? null : Planar.Clean(c.Points, tolerance);
                if (r == null || r.Count < 3 || !Planar.PlaneOf(r, tolerance, out Plane pl))
                {
                    continue;
                }
                int k = groups.FindIndex(x => Planar.OnPlane(x.pl, pl.Normal, r, tolerance));
                if (k < 0)
                {
                    groups.Add((pl, new List<List<Point3d>> { r }));
                }
                else
                {
                    groups[k].rings.Add(r);
                }
            }
            var res = new List<Brep>();
            foreach (var (_, rings) in groups)
            {
                Planar.PlaneOf(rings.OrderByDescending(r => Planar.Normal(r).Length).First(), double.MaxValue, out Plane pl);
                res.AddRange(Planar.Nest(rings, pl, tolerance).Select(l => new Brep(tolerance, new[] { l })));
            }
            return res.Count > 0 ? res.ToArray() : null;
        }

        // Breps sharing naked edges (overlapping within the tolerance) become one, their loops
        // split where a vertex of another lies on them, faces turned alike; others stay apart.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            if (brepsToJoin == null)
            {
                return null;
            }
            var bs = brepsToJoin.Where(b => b != null).ToList();
            var naked = bs.Select(b => b.E.Where(e => e.Uses.Count == 1).Select(e => new Line(e.PointAtStart, e.PointAtEnd)).ToList()).ToList();
            var g = Enumerable.Range(0, bs.Count).ToArray();
            int Root(int i) => g[i] == i ? i : g[i] = Root(g[i]);
            for (int i = 0; i < bs.Count; i++)
            {
                for (int j = i + 1; j < bs.Count; j++)
                {
                    if (Root(i) != Root(j) && naked[i].Any(a => naked[j].Any(c => Overlap(a, c, tolerance))))
                    {
                        g[Root(i)] = Root(j);
                    }
                }
            }
            var res = new List<Brep>();
            foreach (var grp in Enumerable.Range(0, bs.Count).GroupBy(Root).Select(x => x.Select(i => bs[i]).ToList()))
            {
                var faces = grp.SelectMany(b => b.F.Select(f => Copy(f.L))).ToList();
                var pts = faces.SelectMany(l => l.SelectMany(r => r)).ToList();
                var b = new Brep(grp.Count > 1 ? tolerance : grp[0].Tol, grp.Count > 1 ? faces.Select(l => l.Select(r => Planar.Insert(r, pts, tolerance)).ToList()) : faces);
                if (grp.Count > 1)
                {
                    b.Orient();
                }
                res.Add(b);
            }
            return res.ToArray();
        }

        // Whether two segments lie on one line and share more than tol of it.
        static bool Overlap(Line a, Line c, double tol)
        {
            if (a.ClosestPoint(c.From, false).DistanceTo(c.From) > tol || a.ClosestPoint(c.To, false).DistanceTo(c.To) > tol)
            {
                return false;
            }
            double t0 = a.ClosestParameter(c.From), t1 = a.ClosestParameter(c.To);
            return (Math.Min(1, Math.Max(t0, t1)) - Math.Max(0, Math.Min(t0, t1))) * a.Length > tol;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(F.SelectMany(f => f.L.SelectMany(r => r)));
        public override bool Transform(Transform xform)
        {
            F.ForEach(f => f.L.ForEach(r =>
            {
                for (int i = 0; i < r.Count; i++)
                {
                    r[i] = xform.Apply(r[i]);
                }
            }));
            Build();
            return true;
        }
        public override GeometryBase Duplicate() => DuplicateBrep();
    }

    // A face of a brep: its loops, and as a surface its plane over the extents of its outer loop.
    public class BrepFace : SurfaceProxy
    {
        internal List<List<Point3d>> L;
        internal List<BrepLoop> Lp = new List<BrepLoop>();
        internal Brep B;
        internal int I;

        internal BrepFace(List<List<Point3d>> loops) { L = loops; }

        internal void Set(Brep b, int index)
        {
            B = b;
            I = index;
            Planar.PlaneOf(L[0], double.MaxValue, out Frame);
            var q = L[0].Select(p => Frame.Local(p)).ToList();
            U = new Interval(q.Min(x => x.X), q.Max(x => x.X));
            V = new Interval(q.Min(x => x.Y), q.Max(x => x.Y));
            Lp = L.Select((r, i) => new BrepLoop(this, r, i == 0 ? BrepLoopType.Outer : BrepLoopType.Inner)).ToList();
        }

        // Closest point of the face's region.
        internal Point3d Closest(Point3d p)
        {
            Vector3d q = Frame.Local(p);
            Point3d x = Frame.At(q.X, q.Y);
            if (Planar.InRegion(L, x, Frame, 0) >= 0)
            {
                return x;
            }
            return L.SelectMany(r => r.Select((a, i) => new Line(a, r[(i + 1) % r.Count]).ClosestPoint(p, true))).OrderBy(c => c.DistanceTo(p)).First();
        }

        internal override Brep Make() => DuplicateFace(false);

        // The face swept along the path's start-to-end vector: side faces, and with cap the face
        // and its moved copy, turned outward.
        public Brep CreateExtrusion(Curve pathCurve, bool cap)
        {
            Vector3d d = pathCurve == null ? Vector3d.Zero : pathCurve.PointAtEnd - pathCurve.PointAtStart;
            if (Math.Abs(d * Frame.Normal) <= B.Tol)
            {
                return null;
            }
            var faces = new List<List<List<Point3d>>>();
            if (cap)
            {
                faces.Add(L.Select(r => Enumerable.Reverse(r).ToList()).ToList());
                faces.Add(L.Select(r => r.Select(p => p + d).ToList()).ToList());
            }
            foreach (var r in L)
            {
                faces.AddRange(r.Select((a, i) => Brep.Loop(a, r[(i + 1) % r.Count], r[(i + 1) % r.Count] + d, a + d)));
            }
            var res = new Brep(B.Tol, faces);
            if (cap && res.Signed() < 0)
            {
                res.Flip();
            }
            return res;
        }

        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            int s = Planar.InRegion(L, Frame.At(u, v), Frame, B.Tol);
            return s > 0 ? PointFaceRelation.Interior : s == 0 ? PointFaceRelation.Boundary : PointFaceRelation.Exterior;
        }
        public Brep DuplicateFace(bool duplicateMeshes) => new Brep(B.Tol, new[] { L.Select(r => new List<Point3d>(r)).ToList() });
        public BrepLoop OuterLoop => Lp[0];
        public BrepLoopList Loops => new BrepLoopList(Lp);
        public Surface UnderlyingSurface() => new PlaneSurface(Frame, U, V);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(L.SelectMany(r => r));
        // A face moves with its brep only.
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => DuplicateFace(false);
    }

    // An edge between two vertices (A to B), used by one face loop (naked) or more.
    public class BrepEdge : CurveProxy
    {
        internal int A, B;
        internal List<(BrepLoop loop, bool fwd)> Uses = new List<(BrepLoop loop, bool fwd)>();

        internal BrepEdge(Point3d a, Point3d b, int ia, int ib) : base(new[] { a, b }, true)
        {
            A = ia;
            B = ib;
        }

        public EdgeAdjacency Valence => Uses.Count == 1 ? EdgeAdjacency.Naked : Uses.Count == 2 ? EdgeAdjacency.Interior : EdgeAdjacency.NonManifold;
        public Curve EdgeCurve => new LineCurve(PointAtStart, PointAtEnd);
    }

    public class Point : GeometryBase
    {
        internal Point(Point3d location) { Location = location; }
        public Point3d Location { get; private set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { Location });
        public override bool Transform(Transform xform)
        {
            Location = xform.Apply(Location);
            return true;
        }
        public override GeometryBase Duplicate() => new Point(Location);
    }

    public class BrepVertex : Point
    {
        internal BrepVertex(Point3d location) : base(location) { }
    }

    public class BrepLoop : GeometryBase
    {
        internal BrepFace Face;
        internal List<Point3d> R;

        internal BrepLoop(BrepFace face, List<Point3d> r, BrepLoopType type)
        {
            Face = face;
            R = r;
            LoopType = type;
        }

        public BrepLoopType LoopType { get; }
        public Curve To3dCurve() => new PolylineCurve(R.Concat(new[] { R[0] }));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(R);
        // A loop moves with its brep only.
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => new BrepLoop(Face, new List<Point3d>(R), LoopType);
    }

    public class Unroller
    {
        readonly List<Curve> follow = new List<Curve>();

        public Unroller(Brep brep) { }
        public bool ExplodeOutput { get; set; }
        public void AddFollowingGeometry(Curve curve) => follow.Add(curve);
        public Brep[] PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots)
        {
            unrolledCurves = new Curve[0];
            unrolledPoints = new Point3d[0];
            unrolledDots = new TextDot[0];
            return new Brep[0];
        }
    }

    public class AreaMassProperties
    {
        // Area and area centroid of the faces (null for null or no area).
        public static AreaMassProperties Compute(Brep brep)
        {
            double a = 0, x = 0, y = 0, z = 0;
            foreach (BrepFace f in brep?.F ?? new List<BrepFace>())
            {
                double fa = Planar.Moment(f.L, f.Frame, out Point3d c);
                a += fa;
                x += c.X * fa;
                y += c.Y * fa;
                z += c.Z * fa;
            }
            return a > 0 ? new AreaMassProperties { Area = a, Centroid = new Point3d(x / a, y / a, z / a) } : null;
        }
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }
    }

    public class VolumeMassProperties
    {
        // Volume enclosed by a solid (null when not solid).
        public static VolumeMassProperties Compute(Brep brep) =>
            brep != null && brep.IsSolid ? new VolumeMassProperties { Volume = Math.Abs(brep.Signed()) } : null;
        public double Volume { get; private set; }
    }
}

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        // Points where the curve's segments cross the faces, in curve order.
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null)
            {
                return false;
            }
            var pts = new List<Point3d>();
            var P = curve.Points;
            for (int i = 0; i + 1 < P.Count; i++)
            {
                var hits = new List<(double t, Point3d x)>();
                foreach (BrepFace f in brep.F)
                {
                    double da = f.Frame.Local(P[i]).Z, db = f.Frame.Local(P[i + 1]).Z;
                    if (Math.Abs(da) <= tolerance && Math.Abs(db) <= tolerance || da * db > 0 && Math.Min(Math.Abs(da), Math.Abs(db)) > tolerance)
                    {
                        continue;
                    }
                    double t = Math.Max(0, Math.Min(1, da / (da - db)));
                    Point3d x = Point3d.Lerp(P[i], P[i + 1], t);
                    if (Planar.InRegion(f.L, x, f.Frame, tolerance) >= 0)
                    {
                        hits.Add((t, x));
                    }
                }
                foreach (var (_, x) in hits.OrderBy(h => h.t))
                {
                    if (pts.All(q => q.DistanceTo(x) > tolerance))
                    {
                        pts.Add(x);
                    }
                }
            }
            intersectionPoints = pts.ToArray();
            return true;
        }

        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            return false;
        }
    }
}

// Planar polygon helpers behind the stand-in breps (no RhinoCommon counterpart). A ring is a closed
// polygon of 3D points without a repeated end point; 2D work is done in a plane's coordinates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    internal static class Planar
    {
        // Plane coordinates of x, flattened (z = 0).
        internal static Point3d L(Plane p, Point3d x)
        {
            Vector3d v = p.Local(x);
            return new Point3d(v.X, v.Y, 0);
        }

        static double Cross(Vector3d a, Vector3d b) => a.X * b.Y - a.Y * b.X;

        // Newell normal of a ring: right-hand rule, length twice the area.
        internal static Vector3d Normal(List<Point3d> r)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < r.Count; i++)
            {
                Point3d a = r[i], b = r[(i + 1) % r.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3d(x, y, z);
        }

        // Plane of a ring (origin at its first point, X along its first edge, normal by the ring's
        // direction); false when degenerate or when a point is farther than tol from it.
        internal static bool PlaneOf(List<Point3d> r, double tol, out Plane plane)
        {
            plane = Plane.Unset;
            Vector3d n = Normal(r);
            if (r.Count < 3 || !n.Unitize())
            {
                return false;
            }
            int i = 0;
            while (i < r.Count - 1 && r[i].DistanceTo(r[i + 1]) <= 1e-12)
            {
                i++;
            }
            Vector3d y = Vector3d.CrossProduct(n, r[(i + 1) % r.Count] - r[i]);
            Plane p = plane = new Plane(r[0], Vector3d.CrossProduct(y, n), y);
            return r.All(x => Math.Abs(p.Local(x).Z) <= tol);
        }

        // Whether points with the unit normal n lie in plane a (parallel normals, all within tol).
        internal static bool OnPlane(Plane a, Vector3d n, IEnumerable<Point3d> pts, double tol) =>
            Math.Abs(a.Normal * n) > 0.99 && pts.All(x => Math.Abs(a.Local(x).Z) <= tol);

        // Signed area (counter-clockwise positive) of rings in p, and their centroid.
        internal static double Moment(IEnumerable<List<Point3d>> rings, Plane p, out Point3d c)
        {
            double a = 0, x = 0, y = 0;
            foreach (var r in rings)
            {
                for (int i = 0; i < r.Count; i++)
                {
                    Point3d u = L(p, r[i]), v = L(p, r[(i + 1) % r.Count]);
                    double k = u.X * v.Y - v.X * u.Y;
                    a += k;
                    x += (u.X + v.X) * k;
                    y += (u.Y + v.Y) * k;
                }
            }
            c = a != 0 ? p.At(x / (3 * a), y / (3 * a)) : p.Origin;
            return a / 2;
        }

        internal static double Area(List<Point3d> r, Plane p) => Moment(new[] { r }, p, out _);

        // 1 inside the ring, 0 within tol of it, -1 outside.
        internal static int Side(List<Point3d> r, Point3d x, Plane p, double tol)
        {
            Point3d q = L(p, x);
            bool inside = false;
            for (int i = 0; i < r.Count; i++)
            {
                Point3d a = L(p, r[i]), b = L(p, r[(i + 1) % r.Count]);
                if (new Line(a, b).ClosestPoint(q, true).DistanceTo(q) <= tol)
                {
                    return 0;
                }
                if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < a.X + (q.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside ? 1 : -1;
        }

        // Side of a region (outer ring, then holes).
        internal static int InRegion(List<List<Point3d>> region, Point3d x, Plane p, double tol)
        {
            int s = Side(region[0], x, p, tol);
            for (int i = 1; i < region.Count && s == 1; i++)
            {
                int h = Side(region[i], x, p, tol);
                if (h >= 0)
                {
                    s = -h;
                }
            }
            return s;
        }

        // Whether ring a lies inside ring b (decided by a's first point off b).
        static bool Within(List<Point3d> a, List<Point3d> b, Plane p, double tol)
        {
            foreach (Point3d x in a)
            {
                int s = Side(b, x, p, tol);
                if (s != 0)
                {
                    return s > 0;
                }
            }
            return false;
        }

        // Rings of one plane as regions: a ring at even nesting depth is an outer ring (made
        // counter-clockwise in p), one at odd depth a hole (clockwise) of the ring around it.
        internal static List<List<List<Point3d>>> Nest(IEnumerable<List<Point3d>> rings, Plane p, double tol)
        {
            var rs = rings.Where(r => Math.Abs(Area(r, p)) > tol * tol).OrderByDescending(r => Math.Abs(Area(r, p))).ToList();
            var regions = new List<List<List<Point3d>>>();
            var depth = new int[rs.Count];
            var reg = new int[rs.Count];
            for (int i = 0; i < rs.Count; i++)
            {
                int j = i - 1;
                while (j >= 0 && !Within(rs[i], rs[j], p, tol))
                {
                    j--;
                }
                depth[i] = j < 0 ? 0 : depth[j] + 1;
                bool outer = depth[i] % 2 == 0;
                var r = Area(rs[i], p) > 0 == outer ? new List<Point3d>(rs[i]) : Enumerable.Reverse(rs[i]).ToList();
                if (outer)
                {
                    reg[i] = regions.Count;
                    regions.Add(new List<List<Point3d>> { r });
                }
                else
                {
                    regions[reg[j]].Add(r);
                }
            }
            return regions;
        }

        // Points without consecutive repeats (within tol) and without a closing repeat.
        internal static List<Point3d> Clean(IEnumerable<Point3d> pts, double tol)
        {
            var r = new List<Point3d>();
            foreach (Point3d x in pts)
            {
                if (r.Count == 0 || r[r.Count - 1].DistanceTo(x) > tol)
                {
                    r.Add(x);
                }
            }
            while (r.Count > 1 && r[0].DistanceTo(r[r.Count - 1]) <= tol)
            {
                r.RemoveAt(r.Count - 1);
            }
            return r;
        }

        // The ring with each of pts that lies inside one of its segments (within tol) put there.
        internal static List<Point3d> Insert(List<Point3d> r, List<Point3d> pts, double tol)
        {
            var res = new List<Point3d>();
            for (int i = 0; i < r.Count; i++)
            {
                var s = new Line(r[i], r[(i + 1) % r.Count]);
                res.Add(s.From);
                res.AddRange(pts.Where(x => x.DistanceTo(s.From) > tol && x.DistanceTo(s.To) > tol && s.ClosestPoint(x, true).DistanceTo(x) <= tol)
                    .OrderBy(x => s.ClosestParameter(x)));
            }
            return Clean(res, tol);
        }

        // The ring without points that lie on the segment between their neighbours (within tol),
        // except those kept.
        internal static List<Point3d> Straighten(List<Point3d> r, Func<Point3d, bool> keep, double tol)
        {
            for (int i = 0; i < r.Count && r.Count > 3;)
            {
                var s = new Line(r[(i + r.Count - 1) % r.Count], r[(i + 1) % r.Count]);
                if (!keep(r[i]) && s.ClosestPoint(r[i], true).DistanceTo(r[i]) <= tol)
                {
                    r.RemoveAt(i);
                    i = Math.Max(0, i - 1);
                }
                else
                {
                    i++;
                }
            }
            return r;
        }

        // Cuts a region (outer ring, then holes, as Nest gives them) by segments in its plane. The
        // segments inside the region and its rings make a planar graph; its bounded faces inside
        // the region are the pieces, each an outer ring with the holes that fall in it.
        internal static List<List<List<Point3d>>> Cut(List<List<Point3d>> region, List<Line> cuts, Plane p, double tol)
        {
            var segs = region.SelectMany(r => r.Select((x, i) => (s: new Line(x, r[(i + 1) % r.Count]), cut: false))).ToList();
            segs.AddRange(cuts.Select(c => (s: c, cut: true)));
            var nodes = new Nodes(tol);
            var edges = new HashSet<(int, int)>();
            var bound = new HashSet<(int, int)>();
            foreach (var (s, cut) in segs)
            {
                Point3d a = L(p, s.From);
                Vector3d d = L(p, s.To) - a;
                double dd = d * d;
                if (dd <= tol * tol)
                {
                    continue;
                }
                var ts = new List<double> { 0, 1 };
                foreach (var (o, _) in segs)
                {
                    Point3d c = L(p, o.From), e = L(p, o.To);
                    Vector3d f = e - c, w = c - a;
                    foreach (Point3d q in new[] { c, e })
                    {
                        double t = (q - a) * d / dd;
                        if (t > 0 && t < 1 && (a + d * t).DistanceTo(q) <= tol)
                        {
                            ts.Add(t);
                        }
                    }
                    double den = Cross(d, f);
                    if (Math.Abs(den) > 1e-12 * Math.Sqrt(dd * (f * f)))
                    {
                        double t = Cross(w, f) / den, u = Cross(w, d) / den;
                        if (t > 0 && t < 1 && u >= 0 && u <= 1)
                        {
                            ts.Add(t);
                        }
                    }
                }
                ts.Sort();
                int prev = nodes[s.From];
                foreach (double t in ts.Skip(1))
                {
                    int cur = nodes[t < 1 ? s.PointAt(t) : s.To];
                    if (cur != prev)
                    {
                        edges.Add((Math.Min(prev, cur), Math.Max(prev, cur)));
                        if (!cut)
                        {
                            bound.Add((prev, cur));
                        }
                        prev = cur;
                    }
                }
            }
            // Keep the region's own edges and the cut edges inside it; drop dangling ends.
            var adj = new Dictionary<int, List<int>>();
            foreach (var (a, b) in edges)
            {
                if (bound.Contains((a, b)) || bound.Contains((b, a)) || InRegion(region, Point3d.Lerp(nodes.P[a], nodes.P[b], 0.5), p, tol) > 0)
                {
                    foreach (var (x, y) in new[] { (a, b), (b, a) })
                    {
                        if (!adj.TryGetValue(x, out var l))
                        {
                            adj[x] = l = new List<int>();
                        }
                        l.Add(y);
                    }
                }
            }
            for (bool pruned = true; pruned;)
            {
                pruned = false;
                foreach (int k in adj.Keys.Where(k => adj[k].Count == 1).ToList())
                {
                    if (adj[k].Count == 1)
                    {
                        adj[adj[k][0]].Remove(k);
                        adj[k].Clear();
                        pruned = true;
                    }
                }
            }
            foreach (var kv in adj)
            {
                Point3d o = L(p, nodes.P[kv.Key]);
                kv.Value.Sort((i, j) => Angle(i).CompareTo(Angle(j)));
                double Angle(int i)
                {
                    Vector3d v = L(p, nodes.P[i]) - o;
                    return Math.Atan2(v.Y, v.X);
                }
            }
            // Walk each face with it on the left: counter-clockwise cycles bound pieces (unless a
            // region edge runs against its direction: outside), clockwise ones bound holes.
            var seen = new HashSet<(int, int)>();
            var pos = new List<List<Point3d>>();
            var neg = new List<List<Point3d>>();
            foreach (var kv in adj)
            {
                foreach (int first in kv.Value)
                {
                    int u = kv.Key, v = first;
                    var cyc = new List<Point3d>();
                    bool outside = false;
                    while (seen.Add((u, v)))
                    {
                        cyc.Add(nodes.P[u]);
                        outside |= bound.Contains((v, u));
                        var nb = adj[v];
                        int w = nb[(nb.IndexOf(u) + nb.Count - 1) % nb.Count];
                        u = v;
                        v = w;
                    }
                    double area = cyc.Count < 3 ? 0 : Area(cyc, p);
                    if (area < -tol * tol)
                    {
                        neg.Add(cyc);
                    }
                    else if (area > tol * tol && !outside)
                    {
                        pos.Add(cyc);
                    }
                }
            }
            var res = pos.OrderBy(c => Area(c, p)).Select(c => new List<List<Point3d>> { c }).ToList();
            foreach (var h in neg)
            {
                res.FirstOrDefault(g => Within(h, g[0], p, tol))?.Add(h);
            }
            return res;
        }

        // Scale factor of a transform at a plane (length of its transformed X axis).
        internal static double Scale(Transform x, Plane p) => x.Apply(p.Origin + p.XAxis).DistanceTo(x.Apply(p.Origin));
    }

    // Points merged within a tolerance into indexed nodes (looked up through a grid of tol cells).
    internal class Nodes
    {
        internal readonly List<Point3d> P = new List<Point3d>();
        readonly Dictionary<(long, long, long), List<int>> grid = new Dictionary<(long, long, long), List<int>>();
        readonly double tol;

        internal Nodes(double tol) { this.tol = Math.Max(tol, 1e-9); }

        internal int this[Point3d x]
        {
            get
            {
                long X = (long)Math.Floor(x.X / tol), Y = (long)Math.Floor(x.Y / tol), Z = (long)Math.Floor(x.Z / tol);
                for (long i = X - 1; i <= X + 1; i++)
                {
                    for (long j = Y - 1; j <= Y + 1; j++)
                    {
                        for (long k = Z - 1; k <= Z + 1; k++)
                        {
                            if (grid.TryGetValue((i, j, k), out var l))
                            {
                                foreach (int n in l.Where(n => P[n].DistanceTo(x) <= tol))
                                {
                                    return n;
                                }
                            }
                        }
                    }
                }
                if (!grid.TryGetValue((X, Y, Z), out var c))
                {
                    grid[(X, Y, Z)] = c = new List<int>();
                }
                c.Add(P.Count);
                P.Add(x);
                return P.Count - 1;
            }
        }
    }
}

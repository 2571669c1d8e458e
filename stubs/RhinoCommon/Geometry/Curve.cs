// Stand-in for RhinoCommon's curve classes (CommonObject, GeometryBase, Curve, LineCurve, PolylineCurve,
// NurbsCurve, CurveProxy, Polyline). Every stand-in curve is a polyline: a NurbsCurve is of degree 1
// (CreateInterpolatedCurve runs straight through its points) and all members compute on the vertices.
// Curve.ProjectToBrep is a plain stand-in for the CAD kernel's work and returns an empty array, as the
// host does when nothing projects.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public enum PointContainment { Unset, Inside, Outside, Coincident }
    public enum CurveEnd { Start, End, Both }
    public enum CurveOrientation { Undefined, Clockwise, CounterClockwise }
    public enum CurveOffsetCornerStyle { None, Sharp }
    public enum CurveExtensionStyle { Line }
    public enum Continuity { G2_continuous }
    public class CommonObject
    {
        /// <summary>
        /// Always true in this stub for types that do not override it, unlike RhinoCommon, which
        /// asks the underlying object whether it is valid.
        /// </summary>
        public virtual bool IsValid => true;
    }
    public abstract class GeometryBase : CommonObject
    {
        /// <summary>
        /// Does nothing and returns false in this stub for types that do not override it, unlike
        /// RhinoCommon, which applies the transform to the geometry and returns true on success.
        /// </summary>
        public virtual bool Transform(Transform xform) => false;
        /// <summary>
        /// Always the empty box in this stub for types that do not override it, unlike RhinoCommon,
        /// which computes the box of the geometry.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;
        /// <summary>
        /// A shallow copy in this stub for types that do not override it: fields of reference type
        /// still point to the same objects. RhinoCommon's Duplicate makes a deep copy.
        /// </summary>
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }
    public abstract class Curve : GeometryBase
    {
        // The polyline behind every stand-in curve: vertices (a closed curve repeats its first
        // point at the end) and the increasing curve parameter at each vertex.
        internal List<Point3d> Points = new List<Point3d>();
        internal List<double> Ts = new List<double>();
        // Parameterisation used when the vertices are rebuilt: [0, length] or [0, segment count].
        internal bool ByLength;

        protected internal Curve() { }
        protected internal Curve(IEnumerable<Point3d> points, bool byLength) => SetPoints(points, byLength);

        // Replaces the vertices; byLength: domain [0, length], else [0, n] with one unit per segment.
        internal void SetPoints(IEnumerable<Point3d> points, bool byLength)
        {
            ByLength = byLength;
            Points = new List<Point3d>(points);
            Ts = new List<double>();
            double t = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                t += i == 0 ? 0 : byLength ? Points[i].DistanceTo(Points[i - 1]) : 1;
                Ts.Add(t);
            }
        }

        // A new curve of the same kind (a NurbsCurve for proxies) on the given vertices and parameters.
        internal Curve Make(IEnumerable<Point3d> points, IEnumerable<double> ts)
        {
            Curve c = this is CurveProxy ? new NurbsCurve() : (Curve)MemberwiseClone();
            c.ByLength = ByLength;
            c.Points = new List<Point3d>(points);
            c.Ts = new List<double>(ts);
            return c;
        }
        internal Curve Rebuilt(IEnumerable<Point3d> points)
        {
            Curve c = Make(points, Array.Empty<double>());
            c.SetPoints(c.Points, ByLength);
            return c;
        }

        private int SegCount => Math.Max(0, Points.Count - 1);
        private double Scale => Points.Count == 0 ? 1 : Math.Max(1, Points.Max(p => Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z)))));
        private double DefaultTolerance => 1e-9 * Scale;

        public override bool IsValid
        {
            get
            {
                if (Points.Count < 2 || Ts.Count != Points.Count)
                {
                    return false;
                }
                for (int i = 0; i < Points.Count; i++)
                {
                    if (!Points[i].IsValid || (i > 0 && (Ts[i] <= Ts[i - 1] || Points[i].DistanceTo(Points[i - 1]) <= RhinoMath.ZeroTolerance)))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i] = xform.Apply(Points[i]);
            }
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        public override GeometryBase Duplicate() => DuplicateCurve();

        public Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;
        public Point3d PointAtEnd => Points.Count > 0 ? Points[Points.Count - 1] : Point3d.Unset;
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Interval Domain => Ts.Count > 0 ? new Interval(Ts[0], Ts[Ts.Count - 1]) : new Interval(0, 0);
        public bool IsClosed => Points.Count >= 4 && PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance;

        // Index i of the segment [ts[i], ts[i+1]] that holds t (end segments for t outside the domain).
        private static int SegmentIndex(List<double> ts, double t)
        {
            int i = 0;
            while (i < ts.Count - 2 && ts[i + 1] <= t)
            {
                i++;
            }
            return i;
        }
        private static Point3d Eval(List<Point3d> ps, List<double> ts, double t)
        {
            if (ps.Count < 2)
            {
                return ps.Count == 1 ? ps[0] : Point3d.Unset;
            }
            int i = SegmentIndex(ts, t);
            double dt = ts[i + 1] - ts[i];
            return dt > 0 ? Point3d.Lerp(ps[i], ps[i + 1], (t - ts[i]) / dt) : ps[i];
        }

        public Point3d PointAt(double t) => Eval(Points, Ts, t);
        // Unit direction of the segment at t (the following segment at a vertex, the nearest non-degenerate one).
        public Vector3d TangentAt(double t)
        {
            int i = SegmentIndex(Ts, t);
            for (int k = 0; k < SegCount; k++)
            {
                foreach (int j in new[] { i + k, i - k })
                {
                    if (j >= 0 && j < SegCount)
                    {
                        Vector3d v = Points[j + 1] - Points[j];
                        if (v.Unitize())
                        {
                            return v;
                        }
                    }
                }
            }
            return Vector3d.Zero;
        }
        public Point3d PointAtNormalizedLength(double length) => PointAt(ParameterAtLength(length * GetLength()));
        public bool IsLinear() => IsLinear(DefaultTolerance);
        // All vertices within tolerance of the chord between the ends, and between them.
        public bool IsLinear(double tolerance)
        {
            var line = new Line(PointAtStart, PointAtEnd);
            if (Points.Count < 2 || line.Length <= tolerance)
            {
                return false;
            }
            foreach (Point3d p in Points)
            {
                double t = line.ClosestParameter(p);
                if (line.PointAt(t).DistanceTo(p) > tolerance || t * line.Length < -tolerance || (t - 1) * line.Length > tolerance)
                {
                    return false;
                }
            }
            return true;
        }
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(Points);
            return true;
        }
        // The plane of a planar, non-linear curve (normal by Newell's rule, so a closed curve runs
        // counter-clockwise about it); a line is not planar.
        public bool TryGetPlane(out Plane plane)
        {
            plane = Plane.Unset;
            double tol = DefaultTolerance;
            if (Points.Count < 3 || IsLinear(tol))
            {
                return false;
            }
            var n = new Vector3d(0, 0, 0);
            for (int i = 0; i < Points.Count; i++)
            {
                Point3d a = Points[i], b = Points[(i + 1) % Points.Count];
                n = Vector3d.Add(n, new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y)));
            }
            if (n.Length <= tol * tol)
            {
                Point3d p0 = Points[0];
                Point3d far = Points.OrderBy(p => -p.DistanceTo(p0)).First();
                foreach (Point3d p in Points)
                {
                    Vector3d c = Vector3d.CrossProduct(far - p0, p - p0);
                    if (c.Length > n.Length)
                    {
                        n = c;
                    }
                }
            }
            if (!n.Unitize())
            {
                return false;
            }
            var pl = new Plane(Points[0], n);
            if (Points.Any(p => Math.Abs(pl.Local(p).Z) > tol))
            {
                return false;
            }
            plane = pl;
            return true;
        }
        public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);
        // maximumDistance > 0: false when the curve is farther than that.
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            t = Domain.T0;
            double best = Points.Count == 1 ? testPoint.DistanceTo(Points[0]) : double.MaxValue;
            for (int i = 0; i < SegCount; i++)
            {
                var line = new Line(Points[i], Points[i + 1]);
                double s = Math.Max(0, Math.Min(1, line.ClosestParameter(testPoint)));
                double d = line.PointAt(s).DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    t = Ts[i] + s * (Ts[i + 1] - Ts[i]);
                }
            }
            return Points.Count > 0 && !(maximumDistance > 0 && best > maximumDistance);
        }
        public double GetLength() => LengthAt(Domain.T1);
        public double GetLength(Interval subdomain) => Math.Abs(LengthAt(subdomain.T1) - LengthAt(subdomain.T0));
        // Arc length from the start to parameter t (clamped to the domain).
        private double LengthAt(double t)
        {
            double s = 0;
            for (int i = 0; i < SegCount && Ts[i] < t; i++)
            {
                double len = Points[i].DistanceTo(Points[i + 1]), dt = Ts[i + 1] - Ts[i];
                s += t >= Ts[i + 1] || dt <= 0 ? len : len * (t - Ts[i]) / dt;
            }
            return s;
        }
        private double ParameterAtLength(double s)
        {
            double acc = 0;
            for (int i = 0; i < SegCount; i++)
            {
                double len = Points[i].DistanceTo(Points[i + 1]);
                if (len > 0 && s <= acc + len)
                {
                    return Ts[i] + Math.Max(0, s - acc) / len * (Ts[i + 1] - Ts[i]);
                }
                acc += len;
            }
            return Domain.T1;
        }
        public bool LengthParameter(double segmentLength, out double t)
        {
            double total = GetLength(), eps = 1e-12 * Math.Max(1, total);
            t = Domain.T0;
            if (total <= 0 || segmentLength < -eps || segmentLength > total + eps)
            {
                return false;
            }
            t = ParameterAtLength(segmentLength);
            return true;
        }
        // Parameters at equal arc lengths; a closed curve leaves out the end (it is the start).
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            double total = GetLength();
            if (segmentCount < 1 || total <= 0)
            {
                return null;
            }
            var r = new List<double>();
            for (int k = 0; k <= segmentCount; k++)
            {
                if ((!includeEnds && (k == 0 || k == segmentCount)) || (IsClosed && k == segmentCount))
                {
                    continue;
                }
                r.Add(k == 0 ? Domain.T0 : k == segmentCount ? Domain.T1 : ParameterAtLength(total * k / segmentCount));
            }
            return r.ToArray();
        }
        public Curve DuplicateCurve() => Make(Points, Ts);
        public Curve[] DuplicateSegments()
        {
            var r = new List<Curve>();
            for (int i = 0; i < SegCount; i++)
            {
                if (Points[i].DistanceTo(Points[i + 1]) > 0)
                {
                    r.Add(new LineCurve(Points[i], Points[i + 1]));
                }
            }
            return r.ToArray();
        }
        // Extends the end segments straight by the given length; null for a closed curve.
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (IsClosed || Points.Count < 2)
            {
                return null;
            }
            var pts = new List<Point3d>(Points);
            if (side != CurveEnd.End)
            {
                pts[0] = pts[0] - TangentAt(Domain.T0) * length;
            }
            if (side != CurveEnd.Start)
            {
                pts[pts.Count - 1] = pts[pts.Count - 1] + TangentAt(Domain.T1) * length;
            }
            return Rebuilt(pts);
        }
        // Extends the end segments as rays up to the first curve among the geometry that they hit;
        // null when no requested end hits anything.
        public Curve Extend(CurveEnd side, CurveExtensionStyle style, IEnumerable<GeometryBase> geometry)
        {
            if (IsClosed || Points.Count < 2 || geometry == null)
            {
                return null;
            }
            // Only curves in the collection act as boundaries in this stub; other geometry is
            // skipped. RhinoCommon also extends to surfaces and breps in the collection.
            var curves = geometry.OfType<Curve>().ToList();
            var pts = new List<Point3d>(Points);
            bool hit = false;
            if (side != CurveEnd.End && RayHit(pts[0], -TangentAt(Domain.T0), curves, out Point3d p0))
            {
                pts[0] = p0;
                hit = true;
            }
            if (side != CurveEnd.Start && RayHit(pts[pts.Count - 1], TangentAt(Domain.T1), curves, out Point3d p1))
            {
                pts[pts.Count - 1] = p1;
                hit = true;
            }
            return hit ? Rebuilt(pts) : null;
        }
        private static bool RayHit(Point3d from, Vector3d dir, List<Curve> curves, out Point3d hit)
        {
            hit = from;
            double best = double.MaxValue;
            if (dir.Length == 0)
            {
                return false;
            }
            foreach (Curve c in curves)
            {
                double tol = 1e-6 * Math.Max(c.Scale, 1);
                for (int i = 0; i < c.SegCount; i++)
                {
                    var seg = new Line(c.Points[i], c.Points[i + 1]);
                    // The segment point nearest the ray's line (both ends when they are parallel).
                    var qs = Intersect.Intersection.ClosestParameters(new Line(from, dir), seg, out _, out double u)
                        ? new[] { seg.PointAt(Math.Max(0, Math.Min(1, u))) }
                        : new[] { seg.From, seg.To };
                    foreach (Point3d q in qs)
                    {
                        double s = (q - from) * dir;
                        if (s > tol && s < best && (from + dir * s).DistanceTo(q) <= tol)
                        {
                            best = s;
                            hit = from + dir * s;
                        }
                    }
                }
            }
            return best < double.MaxValue;
        }
        // Signed area of the projection into the plane (positive: counter-clockwise about its normal).
        private double SignedArea(Plane plane)
        {
            double a = 0;
            for (int i = 0; i < SegCount; i++)
            {
                Vector3d p = plane.Local(Points[i]), q = plane.Local(Points[i + 1]);
                a += p.X * q.Y - q.X * p.Y;
            }
            return a / 2;
        }
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            double a = IsClosed && plane.Normal.IsValid ? SignedArea(plane) : 0;
            return a > 0 ? CurveOrientation.CounterClockwise : a < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }
        // Reverses the direction; the domain becomes [-t1, -t0].
        public bool Reverse()
        {
            Points.Reverse();
            Ts = Ts.Select(t => -t).Reverse().ToList();
            return true;
        }
        // Planar offset with mitred corners: a positive distance goes to the left of the direction of
        // travel about the plane normal. Edges that collapse are dropped; null when a closed curve
        // turns inside out.
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (!plane.Normal.IsValid || Points.Count < 2)
            {
                return null;
            }
            bool closed = IsClosed;
            var loc = Points.Select(p => plane.Local(p)).ToList();
            // Offset lines: origin (x, y), unit direction, length, and the elevation of the start vertex.
            var lines = new List<(double x, double y, double dx, double dy, double len, double z)>();
            for (int i = 0; i + 1 < loc.Count; i++)
            {
                double dx = loc[i + 1].X - loc[i].X, dy = loc[i + 1].Y - loc[i].Y, len = Math.Sqrt(dx * dx + dy * dy);
                if (len > RhinoMath.ZeroTolerance)
                {
                    dx /= len;
                    dy /= len;
                    lines.Add((loc[i].X - dy * distance, loc[i].Y + dx * distance, dx, dy, len, loc[i].Z));
                }
            }
            double endZ = loc[loc.Count - 1].Z;
            while (lines.Count >= (closed ? 3 : 1))
            {
                int m = lines.Count;
                // Corner points at each junction k (before line k); open curves also get the end point at m.
                var joints = new List<List<Vector3d>>();
                int flipped = -1;
                for (int k = 0; k <= m; k++)
                {
                    var b = lines[k % m];
                    if (k == m && closed)
                    {
                        break;
                    }
                    if (!closed && k == 0)
                    {
                        joints.Add(new List<Vector3d> { new Vector3d(b.x, b.y, b.z) });
                        continue;
                    }
                    var a = lines[(k - 1 + m) % m];
                    if (!closed && k == m)
                    {
                        joints.Add(new List<Vector3d> { new Vector3d(a.x + a.dx * a.len, a.y + a.dy * a.len, endZ) });
                        continue;
                    }
                    double cross = a.dx * b.dy - a.dy * b.dx, sep = (b.y - a.y) * a.dx - (b.x - a.x) * a.dy;
                    if (Math.Abs(cross) < 1e-12 && a.dx * b.dx + a.dy * b.dy < 0 && sep * (sep + 2 * distance) < 0)
                    {
                        // Opposite edges of a pocket narrower than the offset have passed each other.
                        flipped = k;
                    }
                    if (Math.Abs(cross) < 1e-12)
                    {
                        joints.Add(a.dx * b.dx + a.dy * b.dy > 0
                            ? new List<Vector3d> { new Vector3d(b.x, b.y, b.z) }
                            : new List<Vector3d> { new Vector3d(a.x + a.dx * a.len, a.y + a.dy * a.len, b.z), new Vector3d(b.x, b.y, b.z) });
                        continue;
                    }
                    double s = ((b.x - a.x) * b.dy - (b.y - a.y) * b.dx) / cross;
                    joints.Add(new List<Vector3d> { new Vector3d(a.x + a.dx * s, a.y + a.dy * s, b.z) });
                }
                // A line whose offset runs backwards has collapsed: drop it and recompute the corners.
                int collapsed = -1;
                for (int k = 0; k < m && collapsed < 0; k++)
                {
                    Vector3d p = joints[k][joints[k].Count - 1], q = joints[(k + 1) % joints.Count][0];
                    if ((q.X - p.X) * lines[k].dx + (q.Y - p.Y) * lines[k].dy < -RhinoMath.ZeroTolerance * Scale)
                    {
                        collapsed = k;
                    }
                }
                if (flipped >= 0)
                {
                    lines.RemoveAt(Math.Max(flipped, (flipped - 1 + m) % m));
                    lines.RemoveAt(Math.Min(flipped, (flipped - 1 + m) % m));
                    continue;
                }
                if (collapsed >= 0)
                {
                    lines.RemoveAt(collapsed);
                    continue;
                }
                var pts = joints.SelectMany(j => j).Select(v => plane.At(v.X, v.Y) + plane.Normal * v.Z).ToList();
                if (closed)
                {
                    pts.Add(pts[0]);
                }
                Curve r = Rebuilt(pts);
                if (closed && r.SignedArea(plane) * SignedArea(plane) <= 0)
                {
                    return null;
                }
                // This stub gives at most one offset curve, unlike RhinoCommon's Offset, which can
                // return several curves when the offset breaks apart.
                return new[] { r };
            }
            return null;
        }
        // Pieces between the parameters, in order; a closed curve split at k parameters gives k pieces.
        public Curve[] Split(IEnumerable<double> t)
        {
            Interval d = Domain;
            double eps = RhinoMath.ZeroTolerance * Math.Max(1, Math.Abs(d.Length));
            bool seam = false;
            var ps = new List<double>();
            foreach (double x in t.OrderBy(x => x))
            {
                if (x <= d.T0 + eps || x >= d.T1 - eps)
                {
                    seam |= x >= d.T0 - eps && x <= d.T1 + eps;
                }
                else if (ps.Count == 0 || x - ps[ps.Count - 1] > eps)
                {
                    ps.Add(x);
                }
            }
            var pieces = new List<Curve>();
            if (IsClosed && !seam && ps.Count > 0)
            {
                for (int i = 0; i < ps.Count; i++)
                {
                    pieces.Add(Sub(ps[i], i + 1 < ps.Count ? ps[i + 1] : ps[0] + d.Length));
                }
            }
            else
            {
                ps.Insert(0, d.T0);
                ps.Add(d.T1);
                for (int i = 0; i + 1 < ps.Count; i++)
                {
                    pieces.Add(Sub(ps[i], ps[i + 1]));
                }
            }
            return pieces.ToArray();
        }
        // The part of the curve over [a, b]; for a closed curve b may run past the end through the seam.
        private Curve Sub(double a, double b)
        {
            var ps = new List<Point3d>(Points);
            var ts = new List<double>(Ts);
            double len = Domain.Length, eps = RhinoMath.ZeroTolerance * Math.Max(1, Math.Abs(len));
            if (b > Domain.T1 + eps)
            {
                for (int i = 1; i < Points.Count; i++)
                {
                    ps.Add(Points[i]);
                    ts.Add(Ts[i] + len);
                }
            }
            var rp = new List<Point3d> { Eval(ps, ts, a) };
            var rt = new List<double> { a };
            for (int i = 0; i < ps.Count; i++)
            {
                if (ts[i] > a + eps && ts[i] < b - eps)
                {
                    rp.Add(ps[i]);
                    rt.Add(ts[i]);
                }
            }
            rp.Add(Eval(ps, ts, b));
            rt.Add(b);
            return Make(rp, rt);
        }
        // The part over the interval (keeping its parameters); a decreasing interval on a closed curve
        // runs through the seam. Null when nothing is left.
        public Curve Trim(Interval domain)
        {
            Interval d = Domain;
            double a = domain.T0, b = domain.T1;
            if (IsClosed && a > b)
            {
                b += d.Length;
            }
            else
            {
                a = Math.Max(d.T0, domain.Min);
                b = Math.Min(d.T1, domain.Max);
            }
            return b - a > RhinoMath.ZeroTolerance ? Sub(a, b) : null;
        }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve { ByLength = true, Points = new List<Point3d>(Points), Ts = new List<double>(Ts) };
        // Inside / Outside of a closed curve projected into the plane, Coincident within tolerance of it.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed || !plane.Normal.IsValid)
            {
                return PointContainment.Unset;
            }
            Vector3d p = plane.Local(testPoint);
            bool inside = false;
            for (int i = 0; i < SegCount; i++)
            {
                Vector3d a = plane.Local(Points[i]), b = plane.Local(Points[i + 1]);
                var seg = new Line(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0));
                if (seg.ClosestPoint(new Point3d(p.X, p.Y, 0), true).DistanceTo(new Point3d(p.X, p.Y, 0)) <= tolerance)
                {
                    return PointContainment.Coincident;
                }
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) / (b.Y - a.Y) * (b.X - a.X))
                {
                    inside = !inside;
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }
        // The next vertex in (t0, t1] where the direction turns (openNURBS' default 1 degree cosine
        // tolerance); the ends of the curve are not discontinuities.
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            t = RhinoMath.UnsetValue;
            bool forward = t1 >= t0;
            for (int k = 1; k < SegCount; k++)
            {
                int i = forward ? k : SegCount - k;
                bool inRange = forward ? Ts[i] > t0 && Ts[i] <= t1 : Ts[i] < t0 && Ts[i] >= t1;
                Vector3d u = Points[i] - Points[i - 1], v = Points[i + 1] - Points[i];
                if (inRange && u.Unitize() && v.Unitize() && u * v < 0.99984769515639123)
                {
                    t = Ts[i];
                    return true;
                }
            }
            return false;
        }
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
        // Chains curves end to start within the tolerance (reversing pieces unless preserveDirection);
        // joined chains become PolylineCurves, single curves are copied.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            var list = inputCurves.Where(c => c != null && c.Points.Count > 1).ToList();
            var used = new bool[list.Count];
            var result = new List<Curve>();
            for (int i = 0; i < list.Count; i++)
            {
                if (used[i])
                {
                    continue;
                }
                used[i] = true;
                var chain = new List<Point3d>(list[i].Points);
                int count = 1;
                while (!list[i].IsClosed && chain[0].DistanceTo(chain[chain.Count - 1]) > joinTolerance)
                {
                    int best = -1;
                    bool atEnd = true, reversed = false;
                    double bestD = double.MaxValue;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (used[j] || list[j].IsClosed)
                        {
                            continue;
                        }
                        Point3d s = list[j].PointAtStart, e = list[j].PointAtEnd;
                        var options = new[]
                        {
                            (d: chain[chain.Count - 1].DistanceTo(s), end: true, rev: false),
                            (d: chain[chain.Count - 1].DistanceTo(e), end: true, rev: true),
                            (d: chain[0].DistanceTo(e), end: false, rev: false),
                            (d: chain[0].DistanceTo(s), end: false, rev: true),
                        };
                        foreach (var o in options)
                        {
                            if (o.d <= joinTolerance && o.d < bestD && (!o.rev || !preserveDirection))
                            {
                                (best, bestD, atEnd, reversed) = (j, o.d, o.end, o.rev);
                            }
                        }
                    }
                    if (best < 0)
                    {
                        break;
                    }
                    used[best] = true;
                    count++;
                    var add = new List<Point3d>(list[best].Points);
                    if (reversed)
                    {
                        add.Reverse();
                    }
                    if (atEnd)
                    {
                        chain.AddRange(add.Skip(1));
                    }
                    else
                    {
                        chain.InsertRange(0, add.Take(add.Count - 1));
                    }
                }
                bool closes = chain.Count >= 4 && chain[0].DistanceTo(chain[chain.Count - 1]) <= joinTolerance;
                if (closes)
                {
                    chain[chain.Count - 1] = chain[0];
                }
                result.Add(count > 1 ? new PolylineCurve(chain) : closes && !list[i].IsClosed ? list[i].Rebuilt(chain) : list[i].DuplicateCurve());
            }
            return result.ToArray();
        }
        public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance) => Array.Empty<Curve>();
        // Moves every vertex along the plane normal onto the plane.
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null || !plane.Normal.IsValid)
            {
                return null;
            }
            return curve.Make(curve.Points.Select(p => p - plane.Normal * plane.Local(p).Z), curve.Ts);
        }
        // Degree-1 stand-in: a NurbsCurve straight through the points (consecutive duplicates dropped).
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            var pts = new List<Point3d>();
            foreach (Point3d p in points)
            {
                if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > RhinoMath.ZeroTolerance)
                {
                    pts.Add(p);
                }
            }
            return pts.Count < 2 ? null : new NurbsCurve(pts);
        }
        // True when the curves run the same way: tangents of B at the points nearest A's start, middle
        // and end agree with A's tangents there.
        public static bool DoDirectionsMatch(Curve curveA, Curve curveB)
        {
            double sum = 0;
            foreach (double s in new[] { 0.0, 0.5, 1.0 })
            {
                double ta = curveA.ParameterAtLength(s * curveA.GetLength());
                curveB.ClosestPoint(curveA.PointAt(ta), out double tb);
                sum += curveA.TangentAt(ta) * curveB.TangentAt(tb);
            }
            return sum > 0;
        }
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
        internal NurbsCurve() { }
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points, true) { }
    }
    public class CurveProxy : Curve
    {
        protected internal CurveProxy() { }
        protected internal CurveProxy(IEnumerable<Point3d> points, bool byLength) : base(points, byLength) { }
    }
    public class Polyline : Point3dList
    {
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        public bool IsClosed => Count >= 4 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        public int SegmentCount => Math.Max(0, Count - 1);
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Line[] GetSegments() => Enumerable.Range(0, SegmentCount).Select(SegmentAt).ToArray();
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        // Removes vertices between collinear segments (and repeated points); with includeSeam the
        // start of a closed polyline may go too. Returns the number of vertices removed.
        public int MergeColinearSegments(double angleTolerance, bool includeSeam)
        {
            int removed = 0;
            bool again = true;
            while (again && Count > 2)
            {
                again = false;
                bool closed = IsClosed;
                for (int i = closed && includeSeam ? 0 : 1; i < Count - 1 && !again; i++)
                {
                    Point3d prev = i == 0 ? this[Count - 2] : this[i - 1];
                    Vector3d u = this[i] - prev, v = this[i + 1] - this[i];
                    if (u.Length > 0 && v.Length > 0 && u.IsParallelTo(v, angleTolerance) != 1)
                    {
                        continue;
                    }
                    if (closed && Count <= 4)
                    {
                        break;
                    }
                    RemoveAt(i);
                    if (i == 0)
                    {
                        this[Count - 1] = this[0];
                    }
                    removed++;
                    again = true;
                }
            }
            return removed;
        }
    }
}

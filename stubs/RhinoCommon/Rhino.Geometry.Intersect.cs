// Stand-in for RhinoCommon's curve intersections (Intersection.CurveCurve, Intersection.LineLine,
// CurveIntersections, IntersectionEvent), computed on the stand-in polylines segment by segment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        // Crossings and touches within tolerance, and collinear overlaps longer than the tolerance,
        // with parameters in each curve's own domain, ordered along curve A.
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null)
            {
                return null;
            }
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            // The curves are taken as the polylines through their stored Points, with Ts giving
            // each vertex's parameter, whereas RhinoCommon intersects the exact curves.
            List<Point3d> pa = curveA.Points, pb = curveB.Points;
            var overlaps = new List<IntersectionEvent>();
            var points = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < pa.Count; i++)
            {
                var a = new Line(pa[i], pa[i + 1]);
                if (a.Length <= RhinoMath.ZeroTolerance)
                {
                    continue;
                }
                double TA(double s) => curveA.Ts[i] + s * (curveA.Ts[i + 1] - curveA.Ts[i]);
                for (int j = 0; j + 1 < pb.Count; j++)
                {
                    var b = new Line(pb[j], pb[j + 1]);
                    if (b.Length <= RhinoMath.ZeroTolerance)
                    {
                        continue;
                    }
                    double TB(double u) => curveB.Ts[j] + u * (curveB.Ts[j + 1] - curveB.Ts[j]);
                    if (OffLine(a, b.From) <= tol && OffLine(a, b.To) <= tol && OffLine(b, a.From) <= tol && OffLine(b, a.To) <= tol)
                    {
                        // Collinear: the common part, an overlap or a touch at one point.
                        double s0 = a.ClosestParameter(b.From), s1 = a.ClosestParameter(b.To);
                        double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(1, Math.Max(s0, s1));
                        if ((hi - lo) * a.Length < -tol)
                        {
                            continue;
                        }
                        if ((hi - lo) * a.Length > tol)
                        {
                            double u0 = Clamp(b.ClosestParameter(a.PointAt(lo)));
                            // Overlap events here carry only OverlapA and one ParameterB at the
                            // overlap's start, while RhinoCommon also reports the overlap's range
                            // on curve B.
                            overlaps.Add(new IntersectionEvent
                            {
                                IsOverlap = true, PointA = a.PointAt(lo), ParameterA = TA(lo), ParameterB = TB(u0),
                                OverlapA = new Interval(TA(lo), TA(hi))
                            });
                            continue;
                        }
                        double sm = Math.Max(0, Math.Min(1, 0.5 * (lo + hi)));
                        points.Add(new IntersectionEvent { IsPoint = true, PointA = a.PointAt(sm), ParameterA = TA(sm), ParameterB = TB(Clamp(b.ClosestParameter(a.PointAt(sm)))) });
                        continue;
                    }
                    SegmentClosest(a, b, out double s, out double t);
                    if (a.PointAt(s).DistanceTo(b.PointAt(t)) <= tol)
                    {
                        points.Add(new IntersectionEvent { IsPoint = true, PointA = a.PointAt(s), ParameterA = TA(s), ParameterB = TB(t) });
                    }
                }
            }
            // Overlaps running on from one segment to the next become one event.
            var events = new List<IntersectionEvent>();
            foreach (var o in overlaps.OrderBy(e => e.OverlapA.T0))
            {
                var last = events.Count > 0 ? events[events.Count - 1] : null;
                if (last != null && curveA.PointAt(last.OverlapA.T1).DistanceTo(o.PointA) <= tol)
                {
                    last.OverlapA = new Interval(last.OverlapA.T0, Math.Max(last.OverlapA.T1, o.OverlapA.T1));
                }
                else
                {
                    events.Add(o);
                }
            }
            // Points on an overlap, or repeated at a shared vertex, are dropped.
            var kept = new List<IntersectionEvent>();
            foreach (var p in points.OrderBy(e => e.ParameterA))
            {
                bool onOverlap = events.Any(o => (p.ParameterA >= o.OverlapA.T0 && p.ParameterA <= o.OverlapA.T1)
                    || p.PointA.DistanceTo(curveA.PointAt(o.OverlapA.T0)) <= tol || p.PointA.DistanceTo(curveA.PointAt(o.OverlapA.T1)) <= tol);
                if (!onOverlap && !kept.Any(k => k.PointA.DistanceTo(p.PointA) <= tol))
                {
                    kept.Add(p);
                }
            }
            events.AddRange(kept);
            return new CurveIntersections(events.OrderBy(e => e.ParameterA));
        }
        // Parameters of the closest points of the two lines (infinite unless finiteSegments); false when
        // they are parallel, or when tolerance > 0 and the points are farther apart than that.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            if (!ClosestParameters(lineA, lineB, out a, out b))
            {
                return false;
            }
            if (finiteSegments)
            {
                SegmentClosest(lineA, lineB, out a, out b);
            }
            return !(tolerance > 0) || lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
        }

        // Closest parameters of two infinite lines; false when parallel (or degenerate).
        internal static bool ClosestParameters(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d d1 = lineA.Direction, d2 = lineB.Direction, w = lineA.From - lineB.From;
            double a11 = d1 * d1, a12 = d1 * d2, a22 = d2 * d2, e = d1 * w, f = d2 * w;
            double det = a11 * a22 - a12 * a12;
            a = b = 0;
            if (!(det > 1e-14 * a11 * a22))
            {
                return false;
            }
            a = (a12 * f - a22 * e) / det;
            b = (a11 * f - a12 * e) / det;
            return true;
        }
        // Closest parameters of two finite segments, both in [0, 1].
        private static void SegmentClosest(Line lineA, Line lineB, out double s, out double t)
        {
            ClosestParameters(lineA, lineB, out s, out _);
            s = Clamp(s);
            t = Clamp(lineB.ClosestParameter(lineA.PointAt(s)));
            s = Clamp(lineA.ClosestParameter(lineB.PointAt(t)));
            t = Clamp(lineB.ClosestParameter(lineA.PointAt(s)));
        }
        private static double Clamp(double x) => Math.Max(0, Math.Min(1, x));
        private static double OffLine(Line line, Point3d p) => line.ClosestPoint(p, false).DistanceTo(p);
    }
    public class CurveIntersections
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(IEnumerable<IntersectionEvent> items) { events = items.ToList(); }
        public int Count => events.Count;
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
    }
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }
        public bool IsOverlap { get; internal set; }
        public Point3d PointA { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
    }
}

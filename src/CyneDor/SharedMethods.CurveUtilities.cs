/*
 * Provides geometry helpers for Grasshopper data trees of curves, points, breps and vectors, with
 * all distance tests against the shared tolerance Tol(). Most methods walk the first tree path by
 * path and look up the same path in a second tree, writing results under that same path in a new
 * tree. When that path is missing, some methods skip it and others treat it as empty.
 * GetPointVector and ExpandCrv work as a pair: the first gives each point a unit direction
 * pointing out of the curve end it sits on, or Unset, and the second casts a ray along each set
 * direction and ends it at the nearest target curve. Other methods split endpoints into touched
 * and untouched sets, split curves or breps by cutters, remove duplicate curves, and regroup tree
 * paths.
 */
using Grasshopper;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Data;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        /// <summary>
        /// Filters candidate cut curves per path. A list with one candidate is passed through as
        /// is. For a list with several, only curves whose start and end both lie within Tol() of
        /// some point in the matching point branch are kept. If none qualify, the first candidate
        /// is kept as a fallback. For example, if A matches at both ends and B at one end, only A
        /// is kept. If neither matches, A is kept because it comes first. Null or empty lists add
        /// nothing.
        /// </summary>
        internal static Grasshopper.DataTree<Curve> JudgeCutlines_right(
            DataTree<List<Curve>> cand, DataTree<Point3d> pts)
        {
            var result = new DataTree<Curve>();
            foreach (var path in cand.Paths)
            {
                // Paths with no point branch are dropped entirely, even their single-candidate
                // lists.
                if (!pts.PathExists(path)) continue;
                var ptList = pts.Branch(path);

                foreach (var cands in cand.Branch(path))
                {
                    if (cands == null || cands.Count == 0) continue;

                    if (cands.Count == 1)
                    {
                        result.Add(cands[0], path);
                    }
                    else
                    {
                        var newCands = new List<Curve>();
                        foreach (var cand_crv in cands)
                        {
                            var (start, end) = (cand_crv.PointAtStart, cand_crv.PointAtEnd);
                            // Each end is tested on its own, so both ends may match the same
                            // point.
                            bool startMatch = ptList.Any(p => p.DistanceTo(start) <= Tol());
                            bool endMatch = ptList.Any(p => p.DistanceTo(end) <= Tol());

                            if (startMatch && endMatch)
                                newCands.Add(cand_crv);
                        }

                        if (newCands.Count > 0)
                        {
                            foreach (var nc in newCands)
                                result.Add(nc, path);
                        }
                        else
                        {
                            result.Add(cands[0], path);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes vertices where the outline keeps going straight, returning a new PolylineCurve.
        /// It returns false, with outline null, when the input is not a polyline or fewer than two
        /// vertices survive.
        /// </summary>
        internal static bool CleanOutlineCurve(Curve input, out Curve outline)
        {
            outline = null;
            if (!input.TryGetPolyline(out var pl)) return false;

            int pts_num = pl.Count;
            // A closed polyline repeats its first point at the end. That duplicate is left out of
            // pts_num so the index wrap below visits each corner once.
            bool pl_closed = pl[0].DistanceTo(pl[^1]) < Tol();
            if (pl_closed) pts_num--;

            // With fewer than three distinct vertices there is no interior corner to test, so the
            // polyline is returned unchanged.
            if (pts_num < 3)
            {
                outline = new PolylineCurve(pl);
                return true;
            }

            var newPts = new List<Point3d>();
            for (int i = 0; i < pts_num; i++)
            {
                // An open polyline keeps both its ends; only a closed one wraps around.
                if (!pl_closed && (i == 0 || i == pts_num - 1))
                {
                    newPts.Add(pl[i]);
                    continue;
                }
                // On a closed outline, the first vertex's predecessor is the last distinct vertex
                // and the last vertex's successor is the first, so every corner is tested.
                int prev = (i - 1 + pts_num) % pts_num;
                int next = (i + 1) % pts_num;

                var p0 = pl[prev];
                var p1 = pl[i];
                var p2 = pl[next];

                var v1 = p1 - p0;
                var v2 = p2 - p1;
                v1.Unitize();
                v2.Unitize();

                // With unit vectors, this length is the sine of the turning angle. A straight
                // continuation and a full reversal both give about zero and are dropped. A
                // repeated vertex gives a zero-length step and is dropped too. For example, with
                // open (0,0),(1,0),(2,0),(2,1): vertex (1,0) gives 0 and is dropped, and (2,0)
                // gives 1 and is kept, leaving three points.
                double cross = Vector3d.CrossProduct(v1, v2).Length;
                if (cross > Tol())
                {
                    newPts.Add(p1);
                }
            }

            if (newPts.Count < 2) return false;

            // The closing point is the first kept vertex, so a closed outline whose original first
            // vertex was dropped starts at a different corner.
            if (pl_closed)
                newPts.Add(newPts[0]);

            outline = new PolylineCurve(newPts);
            return true;
        }
        /// <summary>
        /// Removes duplicate curves within each branch, keeping the first occurrence in branch
        /// order. Curves count as duplicates when their endpoints coincide within Tol(), whether
        /// they run the same way or reversed. Only endpoints are compared, so a line and an arc
        /// with the same ends count as duplicates. Each curve is checked against all kept ones, so
        /// the cost grows with the square of the branch size.
        /// </summary>
        internal static DataTree<Curve> DelDupCrv(DataTree<Curve> input)
        {
            var result = new DataTree<Curve>();

            for (int bi = 0; bi < input.BranchCount; bi++)
            {
                var branch = input.Branches[bi];
                var path = input.Paths[bi];
                var unique = new List<Curve>();

                foreach (var crv in branch)
                {
                    bool isDup = false;

                    foreach (var other in unique)
                    {
                        // The direction test picks which endpoint pairing to compare:
                        // start-to-start and end-to-end for matching directions, crossed ends
                        // otherwise.
                        if (Curve.DoDirectionsMatch(crv, other))
                        {
                            if (!crv.PointAtStart.EpsilonEquals(other.PointAtStart, Tol())) continue;
                            if (!crv.PointAtEnd.EpsilonEquals(other.PointAtEnd, Tol())) continue;
                            isDup = true;
                            break;
                        }
                        else
                        {
                            if (crv.PointAtStart.EpsilonEquals(other.PointAtEnd, Tol()) &&
                                crv.PointAtEnd.EpsilonEquals(other.PointAtStart, Tol()))
                            {
                                isDup = true;
                                break;
                            }
                        }
                    }

                    if (!isDup)
                        unique.Add(crv);
                }

                result.AddRange(unique, path);
            }

            return result;
        }

        /// <summary>
        /// Returns the indices of polyline segments that coincide with some cutline, where index i
        /// is the segment from vertex i to vertex i+1. A match needs equal length within Tol() and
        /// endpoints equal in either direction. Each index appears at most once, in ascending
        /// order. A non-polyline input gives an empty list.
        /// </summary>
        internal static List<int> OverlappedIndex(Curve input, List<Curve> cutlines)
        {
            var idx = new List<int>();
            if (!input.TryGetPolyline(out var pl)) return idx;

            var segs = new List<Line>();

            for (int i = 0; i < pl.Count - 1; i++)
                segs.Add(new Line(pl[i], pl[i + 1]));

            for (int i = 0; i < segs.Count; i++)
            {
                var seg = segs[i];

                foreach (var cut in cutlines)
                {
                    // The length check rejects a curved cutline that shares a segment's endpoints
                    // but is longer.
                    if (Math.Abs(cut.GetLength() - seg.Length) > Tol()) continue;

                    var cs = cut.PointAtStart;
                    var ce = cut.PointAtEnd;

                    bool isSame = (seg.From.DistanceTo(cs) < Tol() && seg.To.DistanceTo(ce) < Tol()) ||
                                  (seg.From.DistanceTo(ce) < Tol() && seg.To.DistanceTo(cs) < Tol());

                    if (isSame)
                    {
                        idx.Add(i);
                        break;
                    }
                }
            }
            return idx;
        }

        /// <summary>
        /// Tests whether a polyline looks like an elongated quadrilateral and, if so, outputs a
        /// line through the middle of its two long sides. A 5-point closed quad yields four
        /// segments, the minimum accepted.
        /// </summary>
        internal static bool IsSquareLike(Polyline pl, out Curve centerLine)
        {
            centerLine = null;
            var segs = new List<Line>();

            for (int i = 0; i < pl.Count - 1; i++)
                segs.Add(new Line(pl[i], pl[i + 1]));

            if (segs.Count < 4) return false;

            // Step 1: Get top 2 longest segments
            var byLen = segs.OrderByDescending(e => e.Length).ToList();
            var line0 = byLen[0];
            var line1 = byLen[1];

            // 최장 선분 = 윗변 후보, 그 다음 = 아랫변
            var lastSeg = byLen[byLen.Count - 2];// pl의 첫번째와 마지막 점 사이는 생각하지않기
            // The longest segment is compared with the second-shortest one, and the very shortest
            // is ignored. For a 10×4 rectangle the sorted lengths are 10,10,4,4, the ratio is 10/4
            // = 2.5 and the test passes. A 5×5 square gives 1 and fails.
            var lenRatio = line0.Length / lastSeg.Length;
            if (lenRatio < 1.50) return false;

            // Step 2: Parallel 판단
            var u = line0.Direction;
            var v = line1.Direction;
            u.Unitize();
            v.Unitize();
            var dot = Math.Abs(u * v);
            var parallelAngTol = RhinoMath.ToRadians(5.0);
            // The two longest segments must be within 5 degrees of parallel, in either direction,
            // which means the absolute cosine must be at least about 0.9962.
            if (dot < Math.Cos(parallelAngTol)) return false;

            // Step 3: 짧은 쪽= 대각 꼭짓점 2개 → 중앙선 생성
            var pairs = new List<Line>{
            new Line(line0.From, line1.From),
            new Line(line0.From, line1.To),
            new Line(line0.To, line1.From),
            new Line(line0.To, line1.To)
            };
            // Of the four endpoint pairings between the two long sides, the two shortest are the
            // short ends. For the rectangle (0,0),(10,0),(10,4),(0,4) these are (0,0)-(0,4) and
            // (10,0)-(10,4), each of length 4. The diagonals are about 10.77. Their midpoints give
            // the center line (0,2)-(10,2).
            pairs.Sort((a, b) => a.Length.CompareTo(b.Length));
            var minA = pairs[0];
            var minB = pairs[1];

            var ptA = minA.PointAt(0.5);
            var ptB = minB.PointAt(0.5);
            centerLine = new Line(ptA, ptB).ToNurbsCurve();

            return true;
        }

        /// <summary>
        /// Moves every item one level deeper, giving it a branch of its own by appending its index.
        /// For example, three items at {0;1} go to {0;1;0}, {0;1;1} and {0;1;2}.
        /// </summary>
        internal static DataTree<T> UpperBranch<T>(DataTree<T> input)
        {
            var result = new DataTree<T>();
            if (input == null || input.DataCount == 0)
                return result; // Grasshopper는 이 처리를 별도로 해야 함 (입력 검증 단계에서)

            for (int i = 0; i < input.BranchCount; i++)
            {
                var path = input.Paths[i];
                var branch = input.Branches[i];

                for (int j = 0; j < branch.Count; j++)
                {
                    var newPath = path.AppendElement(j);  // indices.Add(j)에 해당
                    result.Add(branch[j], newPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Moves items one level up by dropping the last path index. Sibling branches merge in
        /// input path order, so {0;1} and {0;2} both feed {0}. Paths with a single index, such as
        /// {3}, are kept as they are. An item from {0} and one from {0;5} therefore also land
        /// together in {0}.
        /// </summary>
        internal static DataTree<T> LowerBranch<T>(DataTree<T> input)
        {
            var result = new DataTree<T>();

            foreach (var path in input.Paths)
            {
                GH_Path newPath;
                if (path.Length < 2)
                {
                    newPath = path;
                }
                else
                {
                    var parentIndices = path.Indices;
                    var newIndices = new int[parentIndices.Length - 1];
                    Array.Copy(parentIndices, newIndices, parentIndices.Length - 1);
                    newPath = new GH_Path(newIndices);
                }

                foreach (var item in input.Branch(path))
                    result.Add(item, newPath);
            }

            return result;
        }

        /// <summary>
        /// Sorts each base curve's two endpoints into touched and untouched trees. An end counts as
        /// touched when a point intersection with any curve in the same path of touchedCrv lies
        /// within Tol() of it. Overlap events are ignored. Every base curve contributes exactly two
        /// points across the two outputs, start then end. A path missing from touchedCrv leaves all
        /// of its endpoints untouched.
        /// </summary>
        internal static (DataTree<Point3d> touchedPt, DataTree<Point3d> untouchedPt) TouchedAndUntouchedPt(
            DataTree<Curve> baseCrv,
            DataTree<Curve> touchedCrv)
        {
            var touched = new DataTree<Point3d>();
            var untouched = new DataTree<Point3d>();

            foreach (var path in baseCrv.Paths)
            {
                var baseCurves = baseCrv.Branch(path);
                var touchCurves = touchedCrv.PathExists(path) ? touchedCrv.Branch(path) : new List<Curve>();

                foreach (var crv in baseCurves)
                {
                    var start = crv.PointAtStart;
                    var end = crv.PointAtEnd;

                    bool startTouched = false;
                    bool endTouched = false;

                    foreach (var touchCrv in touchCurves)
                    {
                        var inters = Intersection.CurveCurve(crv, touchCrv, Tol(), Tol());
                        if (inters == null) continue;

                        foreach (var ev in inters)
                        {
                            if (ev.IsPoint)
                            {
                                var interPt = ev.PointA;
                                if (interPt.DistanceTo(start) < Tol()) startTouched = true;
                                if (interPt.DistanceTo(end) < Tol()) endTouched = true;
                            }
                        }
                    }

                    if (startTouched) touched.Add(start, path);
                    else untouched.Add(start, path);

                    if (endTouched) touched.Add(end, path);
                    else untouched.Add(end, path);
                }
            }

            return (touched, untouched);
        }

        /// <summary>
        /// Gives each point a unit direction pointing outward from the curve end it sits on. The
        /// first curve in the branch with an endpoint within Tol() of the point supplies it. For
        /// line (0,0)-&gt;(10,0), the point (10,0) gets (1,0) and the point (0,0) gets (-1,0).
        /// Paths with no curve branch produce no vectors at all.
        /// </summary>
        internal static DataTree<Vector3d> GetPointVector(
         DataTree<Curve> curves,
         DataTree<Point3d> pts)
        {
            var result = new DataTree<Vector3d>();

            foreach (var path in pts.Paths)
            {
                if (!curves.PathExists(path)) continue;

                var ptList = pts.Branch(path);
                var curveList = curves.Branch(path);

                foreach (var pt in ptList)
                {
                    bool found = false;

                    foreach (var crv in curveList)
                    {
                        var start = crv.PointAtStart;
                        var end = crv.PointAtEnd;

                        if (pt.DistanceTo(start) <= Tol() || pt.DistanceTo(end) <= Tol())
                        {
                            if (crv.ClosestPoint(pt, out double t))
                            {
                                var tan = crv.TangentAt(t);
                                // If the tangent cannot be unitized, the search moves on to the
                                // next curve instead of using it.
                                if (tan.Unitize())
                                {
                                    // At a start point the tangent runs into the curve, so it is
                                    // reversed to point outward like the tangent at an end point.
                                    if (pt.DistanceTo(start) < Tol())
                                        tan.Reverse();

                                    result.Add(tan, path);
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Unset keeps one vector per point in the same order. ExpandCrv depends on
                    // this, skips any branch where the counts differ, and casts no ray for it.
                    if (!found)
                        result.Add(Vector3d.Unset, path);
                }
            }

            return result;
        }

        /// <summary>
        /// Extends each point along its vector to the nearest target curve in the same path. The
        /// ray is 1e6 units long, so targets farther than that are not found. Points with no hit
        /// add nothing, so output indices do not line up with input point indices.
        /// </summary>
        internal static DataTree<Curve> ExpandCrv(
        DataTree<Point3d> pts,
        DataTree<Vector3d> vecs,
        DataTree<Curve> targetLines)
        {
            var result = new DataTree<Curve>();

            foreach (var path in pts.Paths)
            {
                if (!vecs.PathExists(path) || !targetLines.PathExists(path))
                    continue;

                var ptList = pts.Branch(path);
                var vecList = vecs.Branch(path);
                var lines = targetLines.Branch(path);

                if (ptList.Count != vecList.Count)
                    continue;

                for (int i = 0; i < ptList.Count; i++)
                {
                    var pt = ptList[i];
                    var vec = vecList[i];
                    // A point whose vector stayed unset has no direction to cast along.
                    if (!vec.Unitize()) continue;

                    // The ray is built as a curve so the curve-curve intersection routine can be
                    // used against any target curve.
                    var ray = new Line(pt, pt + vec * 1e6).ToNurbsCurve();

                    double minDist = double.MaxValue;
                    Point3d closestPt = Point3d.Unset;

                    foreach (var line in lines)
                    {
                        if (line == null || !line.IsValid) continue;

                        var result_int = Intersection.CurveCurve(ray, line, Tol(), Tol());
                        if (result_int == null || result_int.Count == 0) continue;

                        foreach (var evt in result_int)
                        {
                            if (!evt.IsPoint) continue;

                            var interPt = evt.PointA;
                            if (interPt.DistanceTo(pt) < Tol()) continue; // 자기 자신의 line은 제외

                            double dist = pt.DistanceTo(interPt);
                            // Keeps the closest of all point hits over all target curves. For
                            // example, hits at distances 3 and 7 yield a 3-long line.
                            if (dist < minDist)
                            {
                                minDist = dist;
                                closestPt = interPt;
                            }
                        }
                    }
                    if (closestPt != Point3d.Unset)
                    {
                        var ln = new Line(pt, closestPt);
                        result.Add(ln.ToNurbsCurve(), path);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits points into those lying within Tol() of some curve in the same path and those
        /// that do not. Branches with no curves are skipped, so their points appear in neither
        /// output.
        /// </summary>
        internal static (DataTree<Point3d> touch, DataTree<Point3d> untouch) PtTouchToCrv(
    DataTree<Point3d> points,
    DataTree<Curve> curves)
        {
            var touch = new DataTree<Point3d>();
            var untouch = new DataTree<Point3d>();

            foreach (var path in points.Paths)
            {
                var pts = points.Branch(path);
                var lines = curves.Branch(path);

                if (pts == null || lines == null || lines.Count == 0) continue;

                foreach (var pt in pts)
                {
                    bool isTouching = false;

                    foreach (var crv in lines)
                    {
                        if (crv.ClosestPoint(pt, out double t))
                        {
                            var cp = crv.PointAt(t);
                            if (pt.DistanceTo(cp) < Tol())
                            {
                                isTouching = true;
                                break;
                            }
                        }
                    }

                    if (isTouching)
                        touch.Add(pt, path);
                    else
                        untouch.Add(pt, path);
                }
            }

            return (touch, untouch);
        }

        /// <summary>
        /// Splits each curve at the parameters where it crosses cutters from the same path. Curves
        /// with no cutter path, or no interior crossing, pass through whole. If a split returns
        /// nothing, the original curve is kept.
        /// </summary>
        internal static DataTree<Curve> CuttingLine(
        DataTree<Curve> input,
        DataTree<Curve> cutter)
        {
            var result = new DataTree<Curve>();

            for (int i = 0; i < input.BranchCount; i++)
            {
                var path = input.Paths[i];
                var lines = input.Branches[i];

                var cutterSet = cutter.PathExists(path)
                ? cutter.Branch(path)
                    : new List<Curve>();

                foreach (var line in lines)
                {
                    var cutPoints = new List<double>();

                    foreach (var cut in cutterSet)
                    {
                        if (cut == null || !cut.IsValid) continue;

                        var result_int = Intersection.CurveCurve(line, cut, Tol(), Tol());
                        if (result_int == null || result_int.Count == 0) continue;


                        foreach (var evt in result_int)
                        {
                            if (!evt.IsPoint) continue;

                            var tA = evt.ParameterA;
                            //양끝점 0.001이하 무시
                            if (tA <= line.Domain.T0 + (Tol() * 5)) continue;
                            if (tA >= line.Domain.T1 - (Tol() * 5)) continue;

                            cutPoints.Add(tA);
                        }
                    }

                    // Distinct removes only exactly equal parameters. Two hits that differ by a
                    // tiny amount both stay and can produce a very short piece.
                    cutPoints = cutPoints
                .Distinct()
                .OrderBy(t => t)
                .ToList();

                    if (cutPoints.Count == 0)
                    {
                        result.Add(line, path);
                    }
                    else
                    {
                        var split = line.Split(cutPoints);
                        if (split != null && split.Length > 0)
                        {
                            foreach (var piece in split)
                                result.Add(piece, path);
                        }
                        else
                        {
                            result.Add(line, path);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits each brep by the cut curves of the same path, adding the pieces. When the split
        /// yields nothing, including when there are no cutters, the brep is added whole.
        /// </summary>
        internal static DataTree<Brep> CutSurface(
        DataTree<Brep> input,
        DataTree<Curve> CutLines)
        {
            var result = new DataTree<Brep>();

            foreach (var path in input.Paths)
            {
                foreach (var brep in input.Branch(path))
                {
                    var cutters = CutLines.PathExists(path) ? CutLines.Branch(path) : new List<Curve>();

                    var cutted = brep.Split(cutters, Tol());

                    if (cutted != null && cutted.Length > 0)
                        result.AddRange(cutted, path);
                    else
                        result.Add(brep, path);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports whether curve a's endpoints match, in either order within Tol(), those of any
        /// curve anywhere in b, ignoring paths. A polyline curve is tested segment by segment, so a
        /// may match just one of its edges. Other curves are compared by their own ends. Null a or
        /// b, or an empty tree, gives false.
        /// </summary>
        internal static bool IsEdgeMatched(Curve a, DataTree<Curve> b)
        {
            if (a == null || b == null || b.DataCount == 0)
                return false;

            var (aStart, aEnd) = (a.PointAtStart, a.PointAtEnd);

            foreach (var path in b.Paths)
            {
                foreach (var crv in b.Branch(path))
                {
                    if (crv == null) continue;

                    if (crv.TryGetPolyline(out var pl))
                    {
                        foreach (var seg in pl.GetSegments())
                        {
                            if ((seg.From.DistanceTo(aStart) < Tol() && seg.To.DistanceTo(aEnd) < Tol()) ||
                                (seg.From.DistanceTo(aEnd) < Tol() && seg.To.DistanceTo(aStart) < Tol()))
                                return true;
                        }
                    }
                    else
                    {
                        var bStart = crv.PointAtStart;
                        var bEnd = crv.PointAtEnd;

                        if ((bStart.DistanceTo(aStart) < Tol() && bEnd.DistanceTo(aEnd) < Tol()) ||
                            (bStart.DistanceTo(aEnd) < Tol() && bEnd.DistanceTo(aStart) < Tol()))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test against a single curve. a is read before any check, so it must not be null,
        /// while a null b gives false.
        /// </summary>
        internal static bool IsEdgeMatched(Curve a, Curve b)
        {
            var (aStart, aEnd) = (a.PointAtStart, a.PointAtEnd);

            if (b == null)
                return false;

            if (b.TryGetPolyline(out var pl))
            {
                foreach (var seg in pl.GetSegments())
                {
                    if ((seg.From.DistanceTo(aStart) < Tol() && seg.To.DistanceTo(aEnd) < Tol()) ||
                        (seg.From.DistanceTo(aEnd) < Tol() && seg.To.DistanceTo(aStart) < Tol()))
                        return true;
                }
            }
            else
            {
                var (bStart, bEnd) = (b.PointAtStart, b.PointAtEnd);
                if ((bStart.DistanceTo(aStart) < Tol() && bEnd.DistanceTo(aEnd) < Tol()) ||
                    (bStart.DistanceTo(aEnd) < Tol() && bEnd.DistanceTo(aStart) < Tol()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns translated copies of all non-null items, keeping their paths. The input geometry
        /// is left untouched because each item is duplicated first.
        /// </summary>
        internal static DataTree<T> MoveObject<T>(DataTree<T> input, string axis, double number) where T : GeometryBase
        {
            var result = new DataTree<T>();

            // Compute bounding box
            var bbox = BoundingBox.Empty;
            foreach (var path in input.Paths)
            {
                foreach (var item in input.Branch(path))
                {
                    if (item == null) continue;
                    bbox.Union(item.GetBoundingBox(true));
                }
            }

            // Determine vector
            Vector3d vec = Vector3d.Zero;
            string axisLower = axis.ToLower();
            // The axis is chosen by the first of x, y, z found in the lowercased text. So "XY"
            // moves along x only, and text with none of them gives a zero move, returning plain
            // copies.
            if (axisLower.Contains("x")) vec = new Vector3d(number, 0, 0);
            else if (axisLower.Contains("y")) vec = new Vector3d(0, number, 0);
            else if (axisLower.Contains("z")) vec = new Vector3d(0, 0, number);

            var xform = Transform.Translation(vec);

            // Apply transformation
            foreach (var path in input.Paths)
            {
                foreach (var geometry in input.Branch(path))
                {
                    if (geometry == null) continue;
                    var dup = (T)geometry.Duplicate();
                    dup.Transform(xform);
                    result.Add(dup, path);
                }
            }

            return result;
        }

        /// <summary>
        /// Sorts every face of every brep into three trees by the Z part of its unit normal. A face
        /// with a normal near vertical, up or down, goes to zeroTreeList. One near horizontal goes
        /// to halfTreeList, and all others go to fullTreeList. The normal is sampled at a single
        /// point, so a curved face is judged by that point only. Each face is added as its own
        /// single-face brep under the source path.
        /// </summary>
        internal static (DataTree<Brep> zeroTreeList, DataTree<Brep> halfTreeList, DataTree<Brep> fullTreeList) AngleCalculation(DataTree<Brep> input)
        {
            var zeroTreeList = new DataTree<Brep>();
            var halfTreeList = new DataTree<Brep>();
            var fullTreeList = new DataTree<Brep>();

            foreach (var path in input.Paths)
            {
                foreach (var brep in input.Branch(path))
                {
                    foreach (var faceCell in brep.Faces)
                    {
                        // Get a point on the face (bounding box center)
                        faceCell.ClosestPoint(faceCell.GetBoundingBox(false).Center, out double u, out double v);

                        // Get the normal at the point
                        var norm = faceCell.NormalAt(u, v);
                        norm.Unitize();

                        // Check if normal.Z is close to 1 (tolerance)
                        if (Math.Abs(Math.Abs(norm.Z) - 1) < Tol())
                        {
                            // Add the face with the same path as the geometry
                            zeroTreeList.Add(faceCell.DuplicateFace(false), path);
                        }
                        else if (Math.Abs(norm.Z) < Tol())
                        {
                            // Normal.Z is close to 0
                            halfTreeList.Add(faceCell.DuplicateFace(false), path);
                        }
                        else
                        {
                            // Everything else
                            fullTreeList.Add(faceCell.DuplicateFace(false), path);
                        }
                    }
                }
            }

            return (zeroTreeList, halfTreeList, fullTreeList);
        }

        /// <summary>
        /// Joins the curves of each branch within Tol(). If nothing joins, the branch's curves are
        /// added as they are. Empty branches are skipped, so their paths do not appear in the
        /// result.
        /// </summary>
        internal static DataTree<Curve> JoinCrv(DataTree<Curve> input)
        {
            var result = new DataTree<Curve>();

            for (int i = 0; i < input.BranchCount; i++)
            {
                var path = input.Paths[i];
                var branch = input.Branch(path);
                if (branch.Count == 0) continue;

                var joined = Curve.JoinCurves(branch, Tol());

                if (joined != null && joined.Length > 0)
                {
                    foreach (var crv in joined)
                        result.Add(crv, path);
                }
                else
                {
                    foreach (var crv in branch)
                        result.Add(crv, path);
                }
            }

            return result;
        }
    }
}

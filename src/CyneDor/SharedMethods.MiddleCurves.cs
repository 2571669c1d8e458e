/*
 * Grasshopper data-tree helpers that turn wall outlines and surfaces into split curves, center
 * lines, trimmed surfaces and linking lines, always matching trees to each other by identical
 * branch path. Outlines are split at sharp corners and sorted into straight and curved pieces.
 * Outline sets are filtered by curve count and length, joined into closed outlines and kept only
 * when IsSquareLike accepts them. Mid curves come from the two longest curves of a branch, by
 * offsetting or by averaging sampled points. Surfaces are then chosen by edge matching, split by
 * projected chords, cut by boolean difference, or linked through outline intersection points; no
 * state is shared beyond the Tol() value each method reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CyneDor
{
    static partial class SharedMethods
    {
        #region 線切成216mm_self use
        /// <summary>
        /// Splits each branch's outline at corners turning 10 degrees or more, then sorts the
        /// pieces into curved and straight trees on the same path.
        /// </summary>
        internal static (DataTree<Curve> IsCrv, DataTree<Curve> IsLineCrv) LineLookLikeCrv(DataTree<Brep> input)
        {
            // Every later tree reuses the outline tree's paths, so pivots and split pieces for one
            // branch stay together.
            var outlines = BrepToLine(input);

            var pivotTree = new DataTree<Point3d>();
            // Ten degrees in radians (about 0.1745); a joint whose direction changes by at least
            // this much becomes a split point.
            double angleThreshold = Math.PI / 180.0 * 10.0;
            // Direction at a joint is measured over a chord reaching 5 units from the joint, not
            // from the tangent; the helpers clamp this to the segment length when a segment is
            // shorter.
            double lenNear = 5.0;

            for (int bn = 0; bn < outlines.BranchCount; bn++)
            {
                var path = outlines.Path(bn);
                // Joining first puts the segments in chain order, so corners between separate
                // input curves can be found too.
                var curves = Curve.JoinCurves(outlines.Branch(bn), Tol(), false);
                foreach (var c in curves)
                {
                    if (c == null) continue;
                    var segs = c.DuplicateSegments();
                    int n = segs.Length;
                    // A curve with a single segment has no interior joint to test.
                    if (n < 2) continue;
                    bool isClosed = c.IsClosed;
                    for (int i = 0; i < n; i++)
                    {
                        // Open curves skip the pair (last, first); closed curves reach it through
                        // the modulo on the next line.
                        if (!isClosed && i == n - 1) break;
                        var seg1 = segs[i];
                        var seg2 = segs[(i + 1) % n];
                        var pt = seg1.PointAtEnd;
                        var nearStart = PtAtLengthFromEnd(seg1, lenNear);
                        var nearEnd = PtAtLengthFromStart(seg2, lenNear);
                        if (nearStart == Point3d.Unset || nearEnd == Point3d.Unset) continue;
                        // Example: v1 along +X and v2 along +Y give 90 degrees, well over the
                        // threshold, so the joint is added; a straight continuation gives 0 and is
                        // ignored.
                        var v1 = pt - nearStart;
                        var v2 = nearEnd - pt;
                        var angle = Vector3d.VectorAngle(v1, v2);
                        if (angle >= angleThreshold) pivotTree.Add(pt, path);
                    }
                }
            }

            var filtered = new DataTree<Curve>();
            for (int bn = 0; bn < outlines.BranchCount; bn++)
            {
                var path = outlines.Path(bn);
                // A branch without pivots passes its curves through whole.
                var pivots = pivotTree.PathExists(path) ? pivotTree.Branch(path) : new List<Point3d>();
                foreach (var c in outlines.Branch(bn))
                {
                    if (c == null) continue;
                    if (pivots.Count == 0)
                    {
                        filtered.Add(c, path);
                        continue;
                    }
                    // Every pivot of the branch is projected onto this original, unjoined curve,
                    // and the closest-point parameters become split positions.
                    var ts = new List<double>();
                    foreach (var pt in pivots)
                        if (c.ClosestPoint(pt, out var t)) ts.Add(t);
                    // Sorted so the split parameters run in curve order.
                    ts.Sort();
                    var parts = c.Split(ts);
                    // A failed split keeps the whole curve, so no outline is lost.
                    if (parts == null || parts.Length == 0) filtered.Add(c, path);
                    else foreach (var it in parts) if (it != null) filtered.Add(it, path);
                }
            }

            var isLine = new DataTree<Curve>();
            var isCrv = new DataTree<Curve>();
            for (int bn = 0; bn < filtered.BranchCount; bn++)
            {
                var path = filtered.Path(bn);
                foreach (var c in filtered.Branch(bn))
                {
                    if (c == null) continue;
                    if (c.IsLinear(Tol())) isLine.Add(c, path);
                    else isCrv.Add(c, path);
                }
            }
            // The tuple puts curved pieces first and straight pieces second.
            return (isCrv, isLine);
        }

        /// <summary>
        /// 從曲線末端起，沿曲線往起點取一段「固定長度」的點（反向取點）。
        /// </summary>
        static Point3d PtAtLengthFromEnd(Curve c, double length)
        {
            // Example: a 12-unit curve with length 5 gives LengthParameter(7), the point 5 units
            // before the end; a 3-unit curve is clamped to 3 and gives LengthParameter(0), the
            // start point.
            double total = c.GetLength();
            var target = Math.Min(length, total);
            // 先由幾何長度的目標位置，反查出 curve parameter
            // 目標位置 = total - target，也就是「從起點往終點方向」的距離
            if (!c.LengthParameter(total - target, out double t))
                return Point3d.Unset;

            // 回傳曲線上該參數對應的點
            return c.PointAt(t);
        }

        /// <summary>
        /// 從曲線起點出發，沿著曲線「往終點方向」取一段固定長度的點。
        /// </summary>
        static Point3d PtAtLengthFromStart(Curve c, double length)
        {
            // Example: a 12-unit curve with length 5 gives the point 5 units from the start; a
            // 3-unit curve is clamped and returns its end point.
            double total = c.GetLength();
            var target = Math.Min(length, total);
            if (!c.LengthParameter(target, out double t))
                return Point3d.Unset;
            return c.PointAt(t);
        }
        #endregion

        /// <summary>
        /// 清理曲線與射線長度，篩選出有效的曲線、射線和曲面
        /// </summary>
        /// <param name="Crvsrf">曲面資料森林</param>
        /// <param name="onlycrv">曲線資料森林</param>
        /// <param name="line">射線資料森林</param>
        /// <returns>清理後的曲線、射線和曲面資料森林</returns>
        internal static (DataTree<Brep> cleanedSrf,
                    DataTree<Curve> cleanedOnlyCrv,
                    DataTree<Curve> cleanedOutline,
                    DataTree<Curve> centerLine) CleanedCrv(
                    DataTree<Brep> Crvsrf,
                    DataTree<Curve> onlycrv,
                    DataTree<Curve> line)
        {
            // A path is flagged by storing its own last index under that path; the later checks
            // look for that same value with Contains.
            var pathsToDelete = new DataTree<int>();

            // Only paths present in the line tree can be flagged, and a missing curve branch
            // counts as zero curves, which triggers rule one.
            foreach (var path in line.Paths)
            {
                var onlycrvItems = onlycrv.PathExists(path) ? onlycrv.Branch(path) : new List<Curve>();
                var lineItems = line.Branch(path);

                // 刪除規則一：若曲線數量少於 2，則刪除該射線
                bool rule1 = onlycrvItems.Count < 2;

                // 刪除規則二：比較曲線總長與射線總長
                double curveLengthSum = onlycrvItems.Sum(c => c.GetLength());
                // Example: curves of 40 and 35 (sum 75) against a line total of 80 make rule two
                // true, so the path is flagged.
                double lineLengthSum = lineItems.Sum(l => l.GetLength());
                bool rule2 = curveLengthSum < lineLengthSum;

                if (rule1 || rule2)
                {
                    pathsToDelete.Add(path.Indices[path.Indices.Length - 1], path);
                }
            }

            // 每條射線與其曲線接合成輪廓，清理後保留近似方形者
            var cleanedOutlines = new DataTree<Curve>();
            var centerLines = new DataTree<Curve>();
            foreach (var path in line.Paths)
            {
                var lineItems = line.Branch(path);
                var onlycrvItems = onlycrv.PathExists(path) ? onlycrv.Branch(path) : new List<Curve>();
                int lastIndex = path.Indices[path.Indices.Length - 1];
                bool shouldRemove = pathsToDelete.PathExists(path) && pathsToDelete.Branch(path).Contains(lastIndex);
                // A copy is used so the line tree's own branch list is not changed.
                var inputCurves = new List<Curve>(lineItems);
                // 被刪除的路徑以曲線兩端點的直線取代曲線
                if (shouldRemove)
                {
                    foreach (var item in onlycrvItems)
                    {
                        // On flagged paths each curve is replaced by the straight chord between
                        // its end points, so the outline closes with straight sides.
                        var spanLine = new Line(item.PointAtStart, item.PointAtEnd).ToNurbsCurve();
                        inputCurves.Add(spanLine);
                    }
                }
                else
                {
                    inputCurves.AddRange(onlycrvItems);
                }

                // Only the first joined curve goes on; any other joined pieces are dropped.
                var joined = Curve.JoinCurves(inputCurves.ToArray(), Tol());
                if (joined == null || joined.Length == 0) continue;
                if (!CleanOutlineCurve(joined[0], out var cleanedOutline) || cleanedOutline == null) continue;
                // The result flag is not read; only a null polyline ends this path.
                cleanedOutline.TryGetPolyline(out var pl2);
                if (pl2 == null) continue;
                // IsSquareLike also supplies the center line, and both trees are written together
                // so each path's outline and center line stay paired.
                if (!IsSquareLike(pl2, out var centerLine)) continue;
                centerLines.Add(centerLine, path);
                cleanedOutlines.Add(cleanedOutline, path);
            }

            // Output only visible outlines (not deleted)
            var cleanedSrf = new DataTree<Brep>();
            var cleanedOnlyCrv = new DataTree<Curve>();

            // Surfaces and curves are emitted only for unflagged paths, and curves only for paths
            // that also exist in the surface tree.
            foreach (var path in Crvsrf.Paths)
            {
                int lastIndex = path.Indices[path.Indices.Length - 1];
                bool shouldRemove = pathsToDelete.PathExists(path) && pathsToDelete.Branch(path).Contains(lastIndex);

                if (!shouldRemove)
                {
                    foreach (var s in Crvsrf.Branch(path))
                    {
                        cleanedSrf.Add(s, path);
                    }
                    if (onlycrv.PathExists(path))
                    {
                        foreach (var s in onlycrv.Branch(path))
                        {
                            cleanedOnlyCrv.Add(s, path);
                        }
                    }
                }
            }
            return (cleanedSrf, cleanedOnlyCrv, cleanedOutlines, centerLines);
        }

        /// <summary>
        /// 計算內外輪廓線到新中線的位置
        /// </summary>
        internal static DataTree<Curve> MiddleCrv(DataTree<Curve> cleanedCrv)
        {
            var Midcrv = new DataTree<Curve>();
            for (int i = 0; i < cleanedCrv.BranchCount; i++)
            {
                var path = cleanedCrv.Path(i);

                    // The longest curve is taken as the outer edge and the second longest as the
                    // inner edge; branches with fewer than two curves produce nothing.
                    var curves = cleanedCrv.Branch(i);
                    // 過濾空曲線、按長度由大到小排序、取前兩條有效曲線
                    var topTwo = curves
                        .Where(c => c != null)
                        .OrderByDescending(c => c.GetLength())
                        .Take(2)
                        .ToList();

                    if (topTwo.Count >= 2)
                    {
                        var outer = topTwo[0];
                        var inner = topTwo[1];

                        // The inner curve's length midpoint and its distance to the nearest outer
                        // point give the band width used for the offsets.
                        var p = inner.PointAtNormalizedLength(0.5);
                        // A failed closest-point search skips the whole branch.
                        if (!outer.ClosestPoint(p, out var t)) continue;
                        var dist = p.DistanceTo(outer.PointAt(t));
                        // A width below tolerance means the two curves coincide, so no mid curve
                        // is made.
                        if (dist >= Tol())
                        {
                            // Offsets are taken to both sides by half the width because which side
                            // points inward depends on the curve's orientation; a width of 10
                            // gives offsets of +5 and -5.
                            var o = outer.Offset(Plane.WorldXY, dist / 2, Tol(), Rhino.Geometry.CurveOffsetCornerStyle.None);
                            var i2 = outer.Offset(Plane.WorldXY, -dist / 2, Tol(), Rhino.Geometry.CurveOffsetCornerStyle.None);

                            Curve cs = null, cs2 = null;

                            foreach (var os in new [] { o, i2 })
                            {
                                if (os == null || os.Length == 0)
                                    continue;

                                // Offset pieces of 1 unit or less are dropped as fragments.
                                var cspan = os.Where(c => c != null && c.GetLength() > 1.0).ToArray();
                                if (cspan.Length == 0)
                                    continue;

                                Curve item;

                                if (cspan.Length == 1)
                                {
                                    item = cspan[0];
                                }
                                else
                                {
                                    // Several pieces are merged by sampling 31 points on each (30
                                    // divisions with both ends) and fitting one degree-3 curve
                                    // through them.
                                    var ss = new List<Point3d>();
                                    foreach (var c in cspan)
                                    {
                                        foreach (var t2 in c.DivideByCount(30, true))
                                            ss.Add(c.PointAt(t2));
                                    }

                                    // 依「對應 outer」的 closest point 參數 t 排序
                                    ss = ss
                                        .OrderBy(p3 =>
                                        {
                                            // Points are ordered by their parameter along the
                                            // outer curve, so the fitted curve follows the outer
                                            // edge instead of jumping between pieces.
                                            outer.ClosestPoint(p3, out var t3);
                                            return t3;          // 沿著 outer 走的方向
                                        })
                                        .ToList();


                                    item = Curve.CreateInterpolatedCurve(ss, 3);
                                }

                                // The first usable offset fills cs and the second fills cs2,
                                // whichever side each came from.
                                if (cs == null)
                                    cs = item;
                                else
                                    cs2 = item;
                            }

                            // 選一條比較貼近 inner 中線的 offset
                            Curve hst;
                            if (cs == null)
                            {
                                hst = cs2;
                            }
                            else if (cs2 == null)
                            {
                                hst = cs;
                            }
                            else
                            {
                                // The inward offset lies about half the width from the inner
                                // midpoint and the outward one about one and a half widths away;
                                // with width 10 that is about 5 against 15, so the nearer curve is
                                // kept.
                                cs.ClosestPoint(p, out var t_cs);
                                cs2.ClosestPoint(p, out var t_cs2);
                                var d1 = cs.PointAt(t_cs).DistanceTo(p);
                                var d2 = cs2.PointAt(t_cs2).DistanceTo(p);
                                hst = d1 <= d2 ? cs : cs2;
                            }

                            // 把最終的 hst 採樣成線
                            if (hst != null)
                            {
                                // Resampling at 21 points and re-interpolating evens out the
                                // curve; if interpolation fails the unsampled curve is kept.
                                var divepts = hst.DivideByCount(20, true);
                                var lspts = new List<Point3d>();
                                foreach (var t2 in divepts)
                                    lspts.Add(hst.PointAt(t2));

                                var resampled = Curve.CreateInterpolatedCurve(lspts, 3);
                                Midcrv.Add(resampled??hst, path);
                            }
                        }
                    }
            }

            return Midcrv;
        }

        /// <summary>
        /// Builds a mid curve by averaging matching sample points of the two longest valid curves
        /// in each branch, rather than by offsetting.
        /// </summary>
        internal static DataTree<Curve> MiddleCrv_centerline(DataTree<Curve> cleanedCrv)
        {
            var Midcrv = new DataTree<Curve>();
            for (int i = 0; i < cleanedCrv.BranchCount; i++)
            {
                var path = cleanedCrv.Path(i);
                var curves = cleanedCrv.Branch(i)
                    .Where(c => c != null && c.IsValid)
                    .OrderByDescending(c => c.GetLength())
                    .Take(2)
                    .ToList();
                if (curves.Count < 2) continue;

                var outer = curves[0];
                var inner = curves[1];
                // Each curve is divided into 20 spans, giving 21 parameters; mismatched or failed
                // divisions skip the branch.
                var outerParams = outer.DivideByCount(20, true);
                var innerParams = inner.DivideByCount(20, true);
                if (outerParams == null || innerParams == null || outerParams.Length != innerParams.Length) continue;

                var outerPts = outerParams.Select(t => outer.PointAt(t)).ToList();
                var innerPts = innerParams.Select(t => inner.PointAt(t)).ToList();

                // 確保兩側點順序一致（避免一側逆向造成整條中線如野火燒痕般彎曲）
                double forward = outerPts.First().DistanceTo(innerPts.First()) + outerPts.Last().DistanceTo(innerPts.Last());
                double backward = outerPts.First().DistanceTo(innerPts.Last()) + outerPts.Last().DistanceTo(innerPts.First());
                if (backward < forward)
                {
                    innerPts.Reverse();
                }

                var centerPts = new List<Point3d>();
                for (int k = 0; k < outerPts.Count; k++)
                {
                    var a = outerPts[k];
                    var b = innerPts[k];
                    // Each center point is the midpoint of the k-th outer and k-th inner samples.
                    centerPts.Add(new Point3d((a.X + b.X) * 0.5, (a.Y + b.Y) * 0.5, (a.Z + b.Z) * 0.5));
                }

                // The 21 midpoints are fitted with a degree-3 curve; a failed fit leaves the
                // branch empty.
                var centerCrv = Curve.CreateInterpolatedCurve(centerPts, 3);
                if (centerCrv != null)
                {
                    Midcrv.Add(centerCrv, path);
                }
            }

            return Midcrv;
        }

        /// <summary>
        /// 選擇符合條件的曲面，考慮既有邊線
        /// </summary>
        /// <param name="divideSrf_crv">曲面資料森林</param>
        /// <param name="cleanedCrv_crv">曲線資料森林</param>
        /// <returns>篩選後的曲面資料森林</returns>
        internal static DataTree<Brep> SelectVaildSrf(DataTree<Brep> divideSrf_crv, DataTree<Curve> cleanedCrv_crv)
        {

            // Each branch reduces to one base curve: a single curve stands as is, otherwise the
            // longest is chosen.
            var filteredBases = new DataTree<Curve>();
            foreach (var path in cleanedCrv_crv.Paths)
            {
                var curves = cleanedCrv_crv.Branch(path);
                if (curves.Count == 1)
                    filteredBases.Add(curves[0], path);
                else
                {
                    var chosen = curves.OrderByDescending(c => c.GetLength()).First();
                    filteredBases.Add(chosen, path);
                }
            }

            var resultSrf = new DataTree<Brep>();
            foreach (var path in divideSrf_crv.Paths)
            {
                // Surface branches without a base curve on the same path are dropped.
                if (!filteredBases.PathExists(path)) continue;
                var ss = divideSrf_crv.Branch(path);

                // A lone surface is kept without any edge check.
                if (ss.Count == 1)
                    resultSrf.Add(ss[0], path);
                else
                {
                    // The base curve is broken into segments; a surface qualifies only if every
                    // segment has some edge that IsEdgeMatched accepts.
                    var baseCrvMatched = filteredBases.Branch(path)[0].DuplicateSegments();
                    var matchedBreps = new List<Brep>();

                    foreach (var srf in ss)
                    {
                        if (srf == null) continue;
                        var brepEdges = srf.DuplicateEdgeCurves();
                        bool allMatch = true;

                        foreach (var baseEdge in baseCrvMatched)
                        {
                            bool anyMatch = false;
                            foreach (var edge in brepEdges)
                            {
                                if (IsEdgeMatched(baseEdge, edge))
                                {
                                    anyMatch = true;
                                    break;
                                }
                            }
                            if (!anyMatch) { allMatch = false; break; }
                        }
                        if (allMatch)
                            matchedBreps.Add(srf);
                    }

                    // With no qualifying surface, the largest-area surface is kept; a failed area
                    // computation counts as 0.
                    if (matchedBreps.Count == 0)
                    {
                        // pick the largest-area brep as the best candidate when no edge match found
                        var bBest = ss.Where(b => b != null)
                                      .OrderByDescending(b => AreaMassProperties.Compute(b)?.Area ?? 0)
                                      .FirstOrDefault();
                        if (bBest != null)
                            resultSrf.Add(bBest, path);
                    }
                    else
                        resultSrf.AddRange(matchedBreps, path);
                }
            }
            return resultSrf;
        }

        internal static DataTree<Brep> DivideCrvConcaveConvex(DataTree<Brep> surface, DataTree<Curve> middleCrv)
        {
            var input = new DataTree<Curve>();
            foreach (var path in middleCrv.Paths)
            {
                foreach (var item in middleCrv.Branch(path))
                {  //將開放曲線轉換成端點連線
                    // Closed mid curves are left out; each open one is replaced by the straight
                    // LineCurve between its end points.
                    if (!item.IsClosed)
                    {
                        var pt1 = item.PointAtStart;
                        var pt2 = item.PointAtEnd;
                        var lc = new Rhino.Geometry.LineCurve(pt1, pt2);
                        input.Add(lc, path);
                    }
                }
            }

            // The chord tree goes through UpperBranch, and only surfaces whose paths match its
            // result are split; the split tree goes through LowerBranch before return.
            var upper_crv_branch = UpperBranch(input);
            var BrepTrim = new DataTree<Brep>();

            foreach (var path in surface.Paths)
            {
                var lsb = surface.Branch(path);

                // Surfaces without cutting curves on their path pass through unchanged.
                if (!(upper_crv_branch.PathExists(path)))
                {
                    BrepTrim.AddRange(lsb, path);
                }
                else
                {
                    var crv_trimbrep = upper_crv_branch.Branch(path);
                    foreach (var b in lsb)
                    {
                        var ptSurfaceList = new List<Curve>();
                        foreach (var crv in crv_trimbrep)
                        {
                            // Each chord is projected along world Z onto the surface so it can act
                            // as a split curve.
                            var crvProj = Curve.ProjectToBrep(crv, b, new Vector3d(0, 0, 1), Tol());
                            if (crvProj != null && crvProj.Length > 0)
                                ptSurfaceList.AddRange(crvProj);
                        }

                        // If nothing projects onto this surface it is kept whole.
                        if ((ptSurfaceList.Count) == 0)
                        {
                            BrepTrim.Add(b, path);
                            continue;
                        }

                        // A failed or empty split keeps the original surface.
                        var dd = b.Split(ptSurfaceList, Tol());
                        if (dd != null && dd.Length > 0)
                            BrepTrim.AddRange(dd, path);
                        else BrepTrim.Add(b, path);
                    }
                }
            }

            return LowerBranch(BrepTrim);
        }

        /// <summary>
        /// 以布林差集將切割體從曲面中減去
        /// </summary>
        /// <param name="wall">曲面樹狀資料</param>
        /// <param name="cutter">切割用的曲面樹狀資料</param>
        /// <returns>切割後的樹狀資料</returns>
        internal static DataTree<Brep> CutBrep(DataTree<Brep> wall, DataTree<Brep> cutter)
        {
            var ts = new DataTree<Brep>();
            // Paths[i] and Branches[i] are read by the same index, so path and branch stay in
            // step.
            for (int i = 0; i < wall.BranchCount; i++)
            {
                var p = wall.Paths[i];
                var wallBreps = wall.Branches[i];

                if (cutter.PathExists(p) == false)
                {
                    ts.AddRange(wallBreps, p);
                    continue;
                }

                var cutterBreps = cutter.Branch(p);
                for (int j = 0; j < wallBreps.Count; j++)
                {
                    var b = wallBreps[j];

                    // Each wall brep is differenced against all cutters of its path at once; a
                    // null or empty result keeps the original brep.
                    var diff = Brep.CreateBooleanDifference(new List<Brep>() { b }, cutterBreps, Tol());
                    if (diff != null && diff.Length > 0)
                        ts.AddRange(diff, p);
                    else ts.Add(b, p);
                }
            }
            return ts;
        }

        /// <summary>
        /// 取得各曲面的輪廓線，並將兩兩輪廓線的交點以最近點連線
        /// </summary>
        internal static DataTree<Curve> ConnectIntersection(DataTree<Brep> input)
        {
            // Each brep gets its own sub-path by appending its index, so outlines of different
            // breps in one branch stay separate.
            var brepTree = new DataTree<Brep>();
            foreach (var path in input.Paths)
            {
                var branch = input.Branch(path);
                for (int i = 0; i < branch.Count; i++)
                {
                    var appendedPath = path.AppendElement(i);
                    brepTree.Add(branch[i], appendedPath);
                }
            }
            var outlines = BrepOutline(brepTree, false);
            var connectingLines = new DataTree<Curve>();
            var snapTol = 0.1;
            var outlinePaths = outlines.Paths.ToList();
            // Outlines are looked up by path string, with null curves removed.
            var outlinesByPath = new Dictionary<string, List<Curve>>();
            foreach (var p in outlinePaths)
            {
                outlinesByPath[p.ToString()] = outlines.Branch(p).Where(c => c != null).ToList();
            }
            // Each unordered pair of breps is handled once because j starts after i.
            for (int i = 0; i < outlinePaths.Count; i++)
            {
                var outlinesA = outlinesByPath[outlinePaths[i].ToString()];
                for (int j = i + 1; j < outlinePaths.Count; j++)
                {
                    var outlinesB = outlinesByPath[outlinePaths[j].ToString()];
                    var candidates = new List<Point3d>();
                    foreach (var crvA in outlinesA)
                        foreach (var crvB in outlinesB)
                        {
                            // PointA is the intersection point on the curve from brep A.
                            var ints = Intersection.CurveCurve(crvA, crvB, Tol(), Tol());
                            if (ints != null)
                                foreach (var ev in ints)
                                    candidates.Add(ev.PointA);
                        }
                    // Fewer than two intersection points cannot form a line.
                    if (candidates.Count < 2) continue;

                    var lines = new List<Curve>();
                    // Each point links to its nearest other point farther than snapTol; for points
                    // at x = 0, 0.05 and 10, the first point skips the one 0.05 away and links to
                    // 10, while the point at 10 links to 0.05 (9.95 away).
                    for (int m = 0; m < candidates.Count; m++)
                    {
                        int best = -1;
                        double bestDist = double.MaxValue;
                        for (int k = 0; k < candidates.Count; k++)
                        {
                            if (k == m) continue;
                            var d = candidates[m].DistanceTo(candidates[k]);
                            if (d > snapTol && d < bestDist)
                            {
                                bestDist = d;
                                best = k;
                            }
                        }
                        // A point with every other point within snapTol gets no line.
                        if (best < 0) continue;
                        lines.Add(new Line(candidates[m], candidates[best]).ToNurbsCurve());
                    }

                    // Each line is written to both breps' paths, the second as a copy.
                    foreach (var li in lines)
                    {
                        connectingLines.Add(li, outlinePaths[i]);
                        connectingLines.Add(li.DuplicateCurve(), outlinePaths[j]);
                    }
                }
            }
            // Mutual nearest pairs yield the same segment twice (A to B and B to A), and the
            // combined tree goes through DelDupCrv before return.
            connectingLines = DelDupCrv(connectingLines);
            return connectingLines;
        }

    }
}

/*
 * Helpers that take Grasshopper DataTrees of curves and points and return new trees, matching
 * branches by GH_Path throughout. The work covers building cutting and connecting lines inside
 * outlines that have right-angle corners, extending or pruning lines by where their ends meet
 * other curves, joining parallel lines, dropping straight-through polyline vertices, finding
 * T-junctions, splitting curves at points, and extruding curves by a bounding-box height. Several
 * methods append an element index to the input path, so their output sits one level deeper, with
 * {path;j} tied to the jth curve. Other methods such as UpperBranch, LowerBranch and ExpandCrv
 * then move data between these levels. Every closeness test uses Tol(), except FinalLine's
 * direction test.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using Brep = Rhino.Geometry.Brep;

namespace CyneDor
{
    /// <summary>
    /// DrawLaserRhinos38 shared methods
    /// </summary>
    internal static partial class SharedMethods
    {
        /// <summary>
        /// Returns (ptstocut, crvstoCut, layer_CutLines). It keeps outline polylines from
        /// touchedCrv that have at least two right-angle corners. It takes the cutMid curves and
        /// cutMidPt points that lie inside those outlines, and the squareline_set endpoints that
        /// lie on them. It then builds connector lines from those endpoints and points onto each
        /// interior cut curve.
        /// </summary>
        internal static (DataTree<Curve>, DataTree<Curve>, DataTree<Curve>) Touched_line(
            DataTree<Curve> touchedCrv, DataTree<Curve> cutMid, DataTree<Point3d> cutMidPt,
            DataTree<Curve> squareline_set, DataTree<Curve> CutLines)
        {
            #region 判断边角切线 upper

            // Assigned from UpperBranch at the end of the first loop; its paths drive every later
            // loop in this method.
            DataTree<Curve> cornerCrvs;
            DataTree<Curve> touchedCrv_temp = new DataTree<Curve>();

            foreach (GH_Path path in touchedCrv.Paths)
            {
                List<Curve> curves = touchedCrv.Branch(path);
                foreach (Curve curve in curves)
                {
                    /*判断内轮廓 不需要与外轮廓平齐部分的切线*/
                    if (curve.TryGetPolyline(out Polyline polyline))
                    {
                        // Count - 1 treats the last point as a repeat of the first, as in a closed
                        // polyline. For example, a closed rectangle stores 5 points and is checked
                        // at 4 corners.
                        int totalVertices = polyline.Count - 1;
                        int rightAngleCount = 0;

                        for (int i = 0; i < totalVertices; i++) //判断有否交点位于同一个面内
                        {
                            // The modulo wraps around the seam. With totalVertices = 4 and i = 0,
                            // A is polyline[3] and C is polyline[1].
                            Point3d A = polyline[(i - 1 + totalVertices) % totalVertices];
                            Point3d B = polyline[i];
                            Point3d C = polyline[(i + 1) % totalVertices];

                            Vector3d BA = A - B;
                            Vector3d BC = C - B;
                            // Unitizing makes the dot product below equal the cosine of the corner
                            // angle, so it can be compared with a tolerance independent of segment
                            // length.
                            BA.Unitize();
                            BC.Unitize();

                            // A dot product of two unit vectors near zero means the corner at B is
                            // a right angle.
                            if (Math.Abs(Vector3d.Multiply(BA, BC)) < Tol())
                            {
                                rightAngleCount++;
                            }
                        }

                        // Only the absolute dot product is tested, so reflex 270-degree corners
                        // count as well. A rectangle scores 4 and an L-shaped outline scores 6.
                        if (rightAngleCount >= 2)
                        {
                            // Curves that are not polylines, or have fewer than two right corners,
                            // are dropped here and play no further part.
                            touchedCrv_temp.Add(curve, path);
                        }
                    }
                }
            }

            cornerCrvs = UpperBranch(touchedCrv_temp); //判断角部直线 这里是角部直线

            /*判断切线不能干涉到切缝内的部分*/
            DataTree<Curve> Line1_temp = new DataTree<Curve>();

            // For every outline branch, the cutMid curves of all branches are tested. The same cut
            // curve can therefore land in several branches of Line1_temp.
            foreach (GH_Path path in cornerCrvs.Paths)
            {
                foreach (Curve curve in cutMid.AllData())
                {
                    // The midpoint is taken by arc length, not by parameter, so it stays the
                    // geometric middle for any parameterization.
                    Point3d p3d = curve.PointAtNormalizedLength(0.5); //取中间点
                    bool isInterior = false;

                    foreach (Curve curve1 in cornerCrvs.Branch(path))
                    {
                        curve1.TryGetPlane(out Plane myPlane);

                        // Only a strictly interior midpoint qualifies. A cut curve whose midpoint
                        // lies on the outline is left out, unlike the point test below, which also
                        // accepts Coincident.
                        if (curve1.Contains(p3d, myPlane, Tol()) == PointContainment.Inside)
                        {
                            isInterior = true;
                            break;
                        }
                    }

                    if (isInterior)
                    {
                        // The order inside each branch follows cutMid.AllData(). That index
                        // becomes j and k in the {path;j} paths built later.
                        Line1_temp.Add(curve, path);
                    }
                }
            }

            #endregion


            #region 生成完整的切线 lower

            //判断所有可能生产直线可能端点的点
            DataTree<Point3d> Cut_Ebody = new DataTree<Point3d>();

            foreach (GH_Path path in cornerCrvs.Paths)
            {
                foreach (Point3d pt in cutMidPt.AllData())
                {
                    bool isInterior = false;
                    foreach (Curve curve in cornerCrvs.Branch(path))
                    {
                        curve.TryGetPlane(out Plane myPlane);

                        // Points on the outline count too, so cut midpoints that reach the
                        // boundary are also collected in Cut_Ebody.
                        if (curve.Contains(pt, myPlane, Tol()) == PointContainment.Inside
                            || curve.Contains(pt, myPlane, Tol()) == PointContainment.Coincident)
                        {
                            isInterior = true;
                            break;
                        }
                    }

                    if (isInterior)
                    {
                        Cut_Ebody.Add(pt, path);
                    }
                }
            }

            // Points are added without a path. Only AllData() is read from this tree, so their
            // branch placement does not matter.
            DataTree<Point3d> squarePts_tree = new DataTree<Point3d>();
            foreach (Curve curve in squareline_set.AllData())
            {
                squarePts_tree.Add(curve.PointAtStart);
                squarePts_tree.Add(curve.PointAtEnd);
            }

            DataTree<Point3d> squarePts_tree_passedUpper = new DataTree<Point3d>();
            foreach (GH_Path path in cornerCrvs.Paths)
            {
                List<Point3d> squarepassed = new List<Point3d>();
                foreach (Point3d pt in squarePts_tree.AllData())
                {
                    foreach (Curve crv in cornerCrvs.Branch(path))
                    {
                        // An endpoint counts as on an outline when its closest point is within
                        // Tol(). The break stops the same endpoint from being added twice for one
                        // branch. An endpoint shared by two square lines still appears twice in
                        // squarePts_tree.
                        if (crv.ClosestPoint(pt, out double t))
                        {
                            if (crv.PointAt(t).DistanceTo(pt) < Tol())
                            {
                                squarepassed.Add(pt);
                                break;
                            }
                        }
                    }
                }

                foreach (Point3d pt in squarepassed)
                {
                    // Endpoints near any Cut_Ebody point, in any branch, are excluded, so points
                    // already covered by a cut midpoint get no connector line.
                    bool add = !Cut_Ebody.AllData().Any(mp => mp.DistanceTo(pt) < Tol());
                    if (add)
                    {
                        squarePts_tree_passedUpper.Add(pt, path);
                    }
                }
            }

            DataTree<Point3d> squarePts_tree_with_ptNames = new DataTree<Point3d>();
            DataTree<Curve> ptstocut = new DataTree<Curve>();

            // Only paths that have both boundary points and interior cut curves produce
            // connectors. Other branches contribute nothing to ptstocut.
            foreach (GH_Path path in squarePts_tree_passedUpper.Paths)
            {
                if (Line1_temp.PathExists(path))
                {
                    List<Curve> line1_temp = Line1_temp.Branch(path);
                    if (line1_temp is not null && line1_temp.Count > 0)
                    {
                        for (int j = 0; j < line1_temp.Count; j++)
                        {
                            Curve pt2_cutline = line1_temp[j];
                            // {path;j} ties the projected points and connectors to the jth
                            // interior cut curve. radiusPts builds {path;k} the same way, so the
                            // lookup in the later loop finds matching branches.
                            GH_Path extendedPath = path.AppendElement(j);

                            foreach (Point3d pt in squarePts_tree_passedUpper.Branch(path))
                            {
                                // The connector runs from the boundary point to its foot on the
                                // cut curve, and the foot is clamped to the curve. For example,
                                // point (0,5,0) against a cut line from (2,0,0) to (8,0,0) yields
                                // the foot (2,0,0).
                                if (pt2_cutline.ClosestPoint(pt, out double t))
                                {
                                    Point3d pt_closest = pt2_cutline.PointAt(t);
                                    squarePts_tree_with_ptNames.Add(pt_closest, extendedPath);
                                    ptstocut.Add(new Line(pt, pt_closest).ToNurbsCurve(), extendedPath);
                                }
                            }
                        }
                    }
                }
            }

            //半封闭和未封闭角部

            DataTree<Point3d> radiusPts = new DataTree<Point3d>();
            // The kth cut curve is paired with the kth Cut_Ebody point of the same branch purely
            // by index. When the branch holds fewer points than curves, the extra curves get no
            // radius point.
            foreach (GH_Path path in Line1_temp.Paths)
            {
                List<Curve> cutline_branch = Line1_temp.Branch(path);
                List<Point3d> C_Ebody_branch = Cut_Ebody.PathExists(path) ? Cut_Ebody.Branch(path) : null;

                for (int k = 0; k < cutline_branch.Count; k++)
                {
                    GH_Path extendedPath = path.AppendElement(k);
                    if (C_Ebody_branch != null && k < C_Ebody_branch.Count)
                    {
                        radiusPts.Add(C_Ebody_branch[k], extendedPath);
                    }
                }
            }

            DataTree<Point3d> extended_ptCut = new DataTree<Point3d>();
            DataTree<Curve> crvstoCut = new DataTree<Curve>();   //半封闭或封闭的角部补齐

            foreach (GH_Path path in radiusPts.Paths)
            {
                List<Point3d> Cutline_pos = radiusPts.Branch(path);
                // This is null or empty when no connector was made for this {path;k}, and then the
                // branch is skipped.
                List<Point3d> Pt_crvstocut = squarePts_tree_with_ptNames.Branch(path);
                if (Pt_crvstocut is not null && Pt_crvstocut.Count > 0)
                {
                    foreach (Point3d pt_pos in Cutline_pos)
                    {
                        // Keeps the projected point farthest from pt_pos. With candidates at
                        // distances 3 and 7, the one at 7 wins, and ties keep the first seen
                        // because of the strict >.
                        double maxDis = double.MinValue;
                        Point3d max_pt = Point3d.Unset;
                        foreach (Point3d pt_crv in Pt_crvstocut)
                        {
                            double dis = pt_pos.DistanceTo(pt_crv);
                            if (dis > maxDis)
                            {
                                maxDis = dis;
                                max_pt = pt_crv;
                            }
                        }
                        // Any real distance beats double.MinValue, so max_pt is set whenever
                        // Pt_crvstocut is non-empty. The Unset check guards the remaining case.
                        if (max_pt != Point3d.Unset)
                        {
                            crvstoCut.Add(new Line(pt_pos, max_pt).ToNurbsCurve(), path);
                            extended_ptCut.Add(max_pt, path);
                        }
                    }
                }
                else
                {
                    continue;
                }
            }

            //完整的切线
            DataTree<Curve> two_cutline = new DataTree<Curve>();
            // Both connector sets use {path;j} paths, so merging them puts the two kinds of line
            // for one cut curve into the same branch.
            two_cutline.MergeTree(ptstocut);
            two_cutline.MergeTree(crvstoCut);

            // Two LowerBranch passes are followed by SpliteOverlappedCrv and DelDupCrv. Only
            // layer_CutLines goes through this cleanup; the first two returned trees keep their
            // raw {path;j} form.
            var CutLines_temp1 = LowerBranch(LowerBranch(two_cutline));
            var CutLines_temp2 = SpliteOverlappedCrv(CutLines_temp1);

            DataTree<Curve> layer_CutLines = DelDupCrv(CutLines_temp2);

            #endregion

            return (ptstocut, crvstoCut, layer_CutLines);
        }

        //----------------------- 2tCdPro ----------------------
        internal static DataTree<Curve> Surround_line(DataTree<Curve> surround, DataTree<Curve> line_temp)
        {
            #region 半封闭部分两条短切线 封闭切线
            /// <summary>
            /// Semi-closed section: 
            /// two short cutting lines; 
            /// closed section: 
            /// cutting lines
            /// </summary>

            DataTree<Curve> joinLines = new DataTree<Curve>();
            //半封闭或封闭部分生成两条短切线
            DataTree<Point3d> touchedPt = TouchedAndUntouchedPt(line_temp, surround).Item1;

            // touchedPt is the first item of TouchedAndUntouchedPt. The same line_temp tree feeds
            // both the vector lookup here and the one for joinPt below.
            DataTree<Vector3d> pointVector = GetPointVector(line_temp, touchedPt);

            // DelDupCrv runs before the selection loop, so identical expanded curves cannot
            // inflate each other's touch counts.
            DataTree<Curve> joinLine_temp = DelDupCrv(ExpandCrv(touchedPt, pointVector, surround));

            DataTree<Curve> joinCrv = new DataTree<Curve>();     //长边上的线
            foreach (var path in joinLine_temp.Paths)
            {
                var crvs = joinLine_temp.Branch(path);
                if (crvs is not null && crvs.Count > 0)
                {
                    // Keeps one curve per branch: the one that crosses the most other curves in
                    // that branch. For example, with three curves where only the middle one
                    // crosses both others, the counts are 1, 2, 1 and the middle one is kept. Ties
                    // keep the earliest because of the strict >.
                    Curve bestCurve = null;
                    int maxTouches = -1;

                    for (int i = 0; i < crvs.Count; i++)
                    {
                        var curve1 = crvs[i];
                        int touchCount = 0;
                        for (int j = 0; j < crvs.Count; j++)
                        {
                            if (i != j)
                            {
                                var curve2 = crvs[j];
                                // Every ordered pair is intersected, so the cost grows with the
                                // square of the branch size, and each unordered pair is computed
                                // twice.
                                var intersections = Intersection.CurveCurve(curve1, curve2, Tol(), Tol());
                                if (intersections != null && intersections.Count > 0)
                                {
                                    touchCount++;
                                }
                            }
                        }

                        if (touchCount > maxTouches)
                        {
                            maxTouches = touchCount;
                            bestCurve = curve1;
                        }
                    }

                    if (bestCurve is not null)
                    {
                        joinCrv.Add(bestCurve, path);
                    }
                }
            }

            // The second item of PtTouchToCrv gives the points expanded from the chosen long-edge
            // curve in the next two calls.
            DataTree<Point3d> joinPt = PtTouchToCrv(touchedPt, joinCrv).Item2;

            DataTree<Vector3d> pointVector_join = GetPointVector(line_temp, joinPt);

            DataTree<Curve> joinLines_Ebody = ExpandCrv(joinPt, pointVector_join, joinCrv);

            // The result holds the CuttingLine output merged first, then the expanded join lines,
            // branch by branch.
            DataTree<Curve> existingCurves2 = CuttingLine(joinCrv, joinLines_Ebody);

            //将所有切线放到结果集中
            joinLines.MergeTree(existingCurves2);
            joinLines.MergeTree(joinLines_Ebody);

            #endregion

            return joinLines;
        }

        #region 版本2
        /// <summary>
        /// Finds the free endpoints of join curves, skipping curves that also sit in the same
        /// middleCrv branch. It passes them through PtTouchToCrv against Outline and expands them
        /// with ExpandCrv. Among expanded lines that cross each other away from their ends, the
        /// shorter ones are kept.
        /// </summary>
        internal static DataTree<Curve> ConnectLine(DataTree<Curve> Outline, DataTree<Curve> join, DataTree<Curve> middleCrv)
        {
            DataTree<Point3d> points = new DataTree<Point3d>();

            foreach (var path in join.Paths)
            {
                List<Curve> curves = join.Branch(path);
                if (curves is not null && curves.Count > 0)
                {
                    // A missing middleCrv, or a missing branch in it, yields an empty set, so
                    // every curve in the branch contributes endpoints.
                    HashSet<Curve> middleCrvs = (middleCrv != null && middleCrv.PathExists(path))
                        ? new HashSet<Curve>(middleCrv.Branch(path))
                        : new HashSet<Curve>();

                    List<Point3d> Endpoints = new List<Point3d>();

                    foreach (var curve in curves)
                    {
                        if (middleCrvs.Contains(curve)) continue;
                        Endpoints.Add(curve.PointAtStart);
                        Endpoints.Add(curve.PointAtEnd);
                    }

                    //找到独立端点
                    for (int k = 0; k < Endpoints.Count; k++)
                    {
                        Point3d pt = Endpoints[k];
                        // The count includes the curve that owns the endpoint, so 1 means only its
                        // own curve reaches it. Two lines sharing a corner, or an end lying on
                        // another curve's middle, give 2 and are not free.
                        int touchesCount = 0;
                        foreach (var curve in curves)
                        {
                            curve.ClosestPoint(pt, out double t);
                            // The return value of ClosestPoint is ignored here; if it fails, t
                            // may not be a valid parameter.
                            if (pt.DistanceTo(curve.PointAt(t)) < Tol())
                            {
                                touchesCount++;
                                if (touchesCount >= 2)
                                    break;
                            }
                        }

                        // Free endpoints are collected under the join branch's path. Those paths
                        // must line up with Outline for the next step.
                        if (touchesCount < 2)
                        {
                            points.Add(pt, path);
                        }
                    }
                }
                else
                {
                    continue;
                }
            }

            //生成线
            DataTree<Point3d> points1 = PtTouchToCrv(points, Outline).Item2;

            DataTree<Vector3d> pointVectors = GetPointVector(join, points1);

            DataTree<Curve> crvs = ExpandCrv(points1, pointVectors, join);

            DataTree<Curve> finalCrvs = new DataTree<Curve>();
            foreach (var path in crvs.Paths)
            {
                var branchCrvs = crvs.Branch(path);
                if (branchCrvs is not null && branchCrvs.Count > 0)
                {
                    // Marks replace removal, so indices into branchCrvs stay stable while every
                    // pair is compared.
                    bool[] toDelete = new bool[branchCrvs.Count];

                    for (int i = 0; i < branchCrvs.Count; i++)
                    {
                        if (toDelete[i])
                            continue;

                        for (int j = i + 1; j < branchCrvs.Count; j++)
                        {
                            if (toDelete[j])
                                continue;

                            var curve1 = branchCrvs[i];
                            var curve2 = branchCrvs[j];

                            var intersections = Intersection.CurveCurve(curve1, curve2, Tol(), Tol());

                            if (intersections.Count > 0)
                            {
                                bool hasInteriorIntersection = false;
                                foreach (var intersection in intersections)
                                {
                                    var domain1 = curve1.Domain;
                                    var domain2 = curve2.Domain;

                                    // Parameters are compared to Tol() directly, so "at an end" is
                                    // measured in curve parameter units, not in model distance.
                                    bool isAatStart = Math.Abs(intersection.ParameterA - domain1.Min) < Tol();
                                    bool isAatEnd = Math.Abs(intersection.ParameterA - domain1.Max) < Tol();

                                    bool isBatStart = Math.Abs(intersection.ParameterB - domain2.Min) < Tol();
                                    bool isBatEnd = Math.Abs(intersection.ParameterB - domain2.Max) < Tol();

                                    // A crossing counts as interior unless it sits at an end of
                                    // both curves. Two lines meeting end to end survive, while an
                                    // X crossing or a T meeting is treated as a clash.
                                    if (!(isAatStart || isAatEnd) || !(isBatStart || isBatEnd))
                                    {
                                        hasInteriorIntersection = true;
                                        break;
                                    }
                                }

                                if (hasInteriorIntersection)
                                {
                                    // Of a clashing pair the longer curve is dropped, and with
                                    // equal lengths the earlier one is. Once curve i is dropped,
                                    // the break skips its remaining comparisons.
                                    if (curve1.GetLength() >= curve2.GetLength())
                                    {
                                        toDelete[i] = true;
                                        break;
                                    }
                                    else
                                    {
                                        // When j is dropped, the scan continues, so curve i can
                                        // still knock out later curves.
                                        toDelete[j] = true;
                                    }
                                }
                            }
                        }
                    }

                    for (int i = 0; i < branchCrvs.Count; i++)
                    {
                        if (!toDelete[i])
                        {
                            finalCrvs.Add(branchCrvs[i], path);
                        }
                    }
                }
            }

            return finalCrvs;
        }
        #endregion

        #region 连接线，端点和其他曲线有交点
        /// <summary>
        /// Extends each middleCrv curve at any end that is still dangling. An end is dangling when
        /// no other middle curve reaches it and it lies on no cleanCrv or Outline curve. The
        /// extension is a straight line to those cleanCrv and Outline curves. Only paths present in
        /// middleCrv appear in the result.
        /// </summary>
        internal static DataTree<Curve> ConnectLine_crv(DataTree<Curve> Outline, DataTree<Curve> cleanCrv, DataTree<Curve> middleCrv)
        {
            DataTree<Curve> resultCrvs = new DataTree<Curve>();

            foreach (var path in middleCrv.Paths)
            {
                List<Curve> crvs = middleCrv.Branch(path);
                if (crvs is not null && crvs.Count > 0)
                {
                    List<Curve> existingCrvs = new List<Curve>();

                    // Boundary curves come from the same path in both cleanCrv and Outline. Null
                    // or invalid ones are left out, so they can neither connect an end nor stop an
                    // extension.
                    if (cleanCrv != null && cleanCrv.PathExists(path))
                    {
                        foreach (var curve in cleanCrv.Branch(path))
                        {
                            if (curve != null && curve.IsValid)
                                existingCrvs.Add(curve);
                        }
                    }

                    if (Outline != null && Outline.PathExists(path))
                    {
                        foreach (var curve in Outline.Branch(path))
                        {
                            if (curve != null && curve.IsValid)
                                existingCrvs.Add(curve);
                        }
                    }

                    foreach (var curve in crvs)
                    {
                        // Null or invalid curves are passed through unchanged, so each branch
                        // returns one curve per input curve.
                        if (curve == null || !curve.IsValid)
                        {
                            resultCrvs.Add(curve, path); //基础检查
                            continue;
                        }

                        // Working on a copy leaves the curves in middleCrv, which the touch test
                        // below still reads, unchanged.
                        Curve extendedCrv = curve.DuplicateCurve();

                        foreach (CurveEnd end in new CurveEnd[] { CurveEnd.Start, CurveEnd.End })
                        {
                            // The end point is read from extendedCrv, so the End pass sees the
                            // curve as already extended at its start.
                            Point3d endPt = (end == CurveEnd.Start) ? extendedCrv.PointAtStart : extendedCrv.PointAtEnd;

                            //是否已接上其他线
                            bool alreadyConnected = false;

                            int touchesCount = 0;
                            // The curve being processed is in crvs too and always touches its own
                            // end, so a second touch is needed to count as connected.
                            foreach (var crv in crvs)
                            {
                                if (crv != null && crv.IsValid)
                                {
                                    crv.ClosestPoint(endPt, out double t);
                                    if (endPt.DistanceTo(crv.PointAt(t)) < Tol())
                                    {
                                        touchesCount++;
                                        if (touchesCount >= 2)
                                        {
                                            alreadyConnected = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!alreadyConnected)
                            {
                                foreach (var crv in existingCrvs)
                                {
                                    crv.ClosestPoint(endPt, out double t);
                                    if (endPt.DistanceTo(crv.PointAt(t)) < Tol())
                                    {
                                        alreadyConnected = true;
                                        break;
                                    }
                                }
                            }

                            if (!alreadyConnected && existingCrvs.Count > 0)
                            {
                                // CurveExtensionStyle.Line extends straight along the end tangent
                                // to the boundary geometry. A null or invalid result keeps the end
                                // as it was.
                                Curve newCrv = extendedCrv.Extend(end, CurveExtensionStyle.Line, existingCrvs);
                                if (newCrv != null && newCrv.IsValid)
                                {
                                    extendedCrv = newCrv;
                                }
                            }
                        }

                        resultCrvs.Add(extendedCrv, path);
                    }
                }
            }

            return resultCrvs;
        }
        #endregion



        //----------------------- 4fillet ----------------------
        internal static DataTree<Curve> FinalLine(DataTree<Curve> merged_line)
        {
            DataTree<Curve> finalJoin = new DataTree<Curve>();
            // |dot| > 1 - 1e-6 groups lines whose directions differ by less than about 0.08
            // degrees. This is much tighter than Tol() and independent of it.
            double tolerance = 1e-6;

            for (int i = 0; i < merged_line.BranchCount; i++)
            {
                GH_Path path = merged_line.Paths[i];
                List<Curve> curves = merged_line.Branch(path);

                var dirGroups = new List<(Vector3d dir, List<Curve> lines)>();

                //分离非直线，暂时不用处理
                foreach (var c in curves)
                {
                    // Non-linear curves go straight to the output under the same path and are
                    // never joined.
                    if (!c.IsLinear())
                    {
                        finalJoin.Add(c, path);
                        continue;
                    }

                    Vector3d vector3D = c.PointAtEnd - c.PointAtStart;
                    // Unitize fails on a zero vector, so lines whose start and end coincide are
                    // passed through ungrouped.
                    if (!vector3D.Unitize())
                    {
                        finalJoin.Add(c, path);
                        continue;
                    }

                    bool found = false;
                    for (int j = 0; j < dirGroups.Count; j++)
                    {
                        Vector3d gDir = dirGroups[j].dir;
                        // The absolute value groups opposite directions together. The group
                        // direction stays that of its first line, and parallel but offset lines
                        // share a group too.
                        if (Math.Abs(vector3D * gDir) > 1.0 - tolerance)
                        {
                            dirGroups[j].lines.Add(c);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        dirGroups.Add((vector3D, new List<Curve> { c }));
                    }
                }

                foreach (var g in dirGroups)
                {
                    // Joining only within a direction group merges collinear pieces that meet end
                    // to end, while lines meeting at a corner stay separate.
                    Curve[] res = Curve.JoinCurves(g.lines, Tol());
                    if (res is not null && res.Length > 0)
                    {
                        foreach (Curve curve in res)
                        {
                            finalJoin.Add(curve, path);
                        }
                    }
                    else
                    {
                        // When JoinCurves gives nothing, the group's lines are output unchanged so
                        // none are lost.
                        foreach (Curve curve in g.lines)
                        {
                            finalJoin.Add(curve, path);
                        }
                    }
                }
            }

            return finalJoin;
        }



        //----------------------- 5renewal ------------------------
        internal static DataTree<Curve> CleanCrv(DataTree<Curve> input)
        {
            DataTree<Curve> renewal = new DataTree<Curve>();
            // a is the size of cos 179 degrees, about 0.99985; a vertex is kept only where its two
            // segments turn by more than about one degree, so straight-through vertices are
            // dropped and corners stay.
            double a = Math.Abs(Math.Cos(RhinoMath.ToRadians(179)));

            foreach (var path in input.Paths)
            {
                var crvs = input.Branch(path);

                foreach (var c in crvs)
                {
                    // Curves that are not polylines are copied unchanged.
                    if (!c.TryGetPolyline(out var pl))
                    {
                        renewal.Add(c.DuplicateCurve(), path);
                        continue;
                    }

                    // A polyline with fewer than three points has no interior vertex to test.
                    if (pl.Count < 3)
                    {
                        renewal.Add(new PolylineCurve(pl), path);
                        continue;
                    }

                    // The first and last points are always kept, even where a closed polyline runs
                    // straight through its seam.
                    var pts = new List<Point3d> { pl[0] };
                    for (int i = 1; i < pl.Count - 1; i++)
                    {
                        var preVector = pl[i] - pl[i - 1];
                        var nextvector = pl[i + 1] - pl[i];

                        // A vertex beside a segment shorter than this length is skipped and so
                        // dropped from the result.
                        if (preVector.Length < 2.3283064365386963e-10 || nextvector.Length < 2.3283064365386963e-10)
                            continue;

                        preVector.Unitize();
                        nextvector.Unitize();

                        // For points (0,0), (1,0), (2,0), (2,1), vertex (1,0) has dot 1 and is
                        // dropped, while (2,0) has dot 0 and is kept. The result is (0,0), (2,0),
                        // (2,1). Because of Math.Abs, a full reversal with dot -1 is dropped as
                        // well.
                        if (Math.Abs(preVector * nextvector) < a)
                        {
                            pts.Add(pl[i]);
                        }
                    }

                    pts.Add(pl[pl.Count - 1]);

                    renewal.Add(new PolylineCurve(pts), path);
                }
            }

            return renewal;
        }



        //----------------------- 7extrudeSrf ------------------------
        internal static (DataTree<Curve>, DataTree<Curve>, DataTree<Point3d>) T_Points(DataTree<Curve> input)
        {
            // Finds T-junctions, where an end of one curve lies on another curve away from that
            // curve's ends. Each hit curve and the touching end points are filed under {path;j},
            // where j is the hit curve's index. Curves never hit this way go to untouchedCurves
            // under their original path.
            DataTree<Curve> touchedCurves = new DataTree<Curve>();
            DataTree<Curve> untouchedCurves = new DataTree<Curve>();
            DataTree<Point3d> points = new DataTree<Point3d>();

            foreach (GH_Path path in input.Paths)
            {
                var curves = input.Branch(path);
                // Collects the indices of curves hit in their interior by another curve's end.
                // Only these are kept out of untouchedCurves.
                HashSet<int> touchedIndex = new HashSet<int>();

                for (int i = 0; i < curves.Count; i++)
                {
                    var currentCurve = curves[i];
                    Point3d startPt = currentCurve.PointAtStart;
                    Point3d endPt = currentCurve.PointAtEnd;

                    // 与所有其他曲线比较
                    for (int j = 0; j < curves.Count; j++)
                    {
                        if (i == j) continue;

                        var otherCurve = curves[j];
                        Point3d otherStart = otherCurve.PointAtStart;
                        Point3d otherEnd = otherCurve.PointAtEnd;

                        // Keyed by the hit curve j, so the points from every curve that ends on
                        // curve j gather in one branch.
                        GH_Path resultPath = new GH_Path(path.AppendElement(j));

                        // 检查startPt是否为其他曲线的T点（但非端点）
                        if (otherCurve.ClosestPoint(startPt, out double t1))
                        {
                            Point3d p1 = otherCurve.PointAt(t1);
                            if (p1.DistanceTo(startPt) < Tol())
                            {
                                // 确保这个点不是其他曲线的端点
                                if (p1.DistanceTo(otherStart) >= Tol() && p1.DistanceTo(otherEnd) >= Tol())
                                {
                                    // The hit curve is stored once per branch, although several
                                    // points can be added to that branch.
                                    if (!touchedCurves.PathExists(resultPath))
                                    {
                                        touchedCurves.Add(otherCurve, resultPath);
                                    }
                                    points.Add(startPt, resultPath);
                                    touchedIndex.Add(j);
                                }
                            }
                        }

                        // 检查endPt是否为其他曲线的T点（但非端点）
                        if (otherCurve.ClosestPoint(endPt, out double t2))
                        {
                            Point3d p2 = otherCurve.PointAt(t2);
                            if (p2.DistanceTo(endPt) < Tol())
                            {
                                // 确保这个点不是其他曲线的端点
                                if (p2.DistanceTo(otherStart) >= Tol() && p2.DistanceTo(otherEnd) >= Tol())
                                {
                                    if (!touchedCurves.PathExists(resultPath))
                                    {
                                        touchedCurves.Add(otherCurve, resultPath);
                                    }
                                    points.Add(endPt, resultPath);
                                    touchedIndex.Add(j);
                                }
                            }
                        }
                    }
                }

                // A curve whose own ends land on others can still be untouched, because only being
                // hit in its interior removes it from this list.
                for (int k = 0; k < curves.Count; k++)
                {
                    if (!touchedIndex.Contains(k))
                    {
                        untouchedCurves.Add(curves[k], path);
                    }
                }
            }

            return (touchedCurves, untouchedCurves, points);
        }



        //----------------------- A0-faceRemesh ------------------
        internal static DataTree<Curve> DivideCrvWithPt(DataTree<Curve> input, DataTree<Point3d> t_points)
        {
            DataTree<Curve> result = new DataTree<Curve>();

            foreach (GH_Path path in input.Paths)
            {
                // With no matching point branch, the list is empty and every curve in the branch
                // is returned unsplit.
                var points = t_points.PathExists(path) ? t_points.Branch(path) : new List<Point3d>();

                foreach (Curve curve in input.Branch(path))
                {
                    List<double> splitParams = new List<double>();
                    foreach (Point3d pt in points)
                    {
                        // Only points within Tol() of the curve give split parameters. Points
                        // farther away are ignored.
                        if (curve.ClosestPoint(pt, out double t))
                        {
                            if (curve.PointAt(t).DistanceTo(pt) < Tol())
                            {
                                splitParams.Add(t);
                            }
                        }
                    }

                    if (splitParams.Count == 0)
                    {
                        result.Add(curve, path); // 没有分割点，原样添加
                        continue;
                    }


                    var segments = curve.Split(splitParams);

                    // 添加分割后的曲线
                    if (segments is null || segments.Length == 0)
                    {
                        // When Split yields nothing, the original curve is kept so the branch
                        // never loses a curve.
                        result.Add(curve, path);
                    }
                    else
                    {
                        foreach (var seg in segments)
                        {
                            result.Add(seg, path);
                        }
                    }
                }
            }

            return result;
        }



        //------------------ D diyEntity -----------------------
        //DrawLaserRhinos47采用,统一将输入数据转化为一致的模型
        internal static DataTree<Surface> ExtrudeCrv(DataTree<Curve> input, DataTree<BoundingBox> boundingBox)
        {
            // Curves are taken from UpperBranch(input), while bounding boxes are read from
            // boundingBox as passed in.
            var curve = UpperBranch(input);
            UpperBranch(boundingBox);

            DataTree<Surface> surfaces = new DataTree<Surface>();

            foreach (var path in curve.Paths)
            {
                // CullElement drops the last path element, so a curve at {0;1} uses the box stored
                // at {0}.
                var path1 = path.CullElement();

                if (boundingBox.PathExists(path1))
                {
                    // Only the first box of the branch is used, and any others are ignored.
                    BoundingBox bbox = boundingBox.Branch(path1)[0];
                    // The height is rounded to the nearest whole unit, so 2.4 becomes 2 and 2.6
                    // becomes 3. Math.Round rounds a tie to even, so 2.5 becomes 2, and a box
                    // under 0.5 tall gives zero height.
                    double height = Math.Round(bbox.Max.Z - bbox.Min.Z);
                    // Extrudes along world Z, 1% past the rounded height (3 becomes 3.03),
                    // whatever the curve's own plane.
                    var height_t = new Vector3d(0, 0, height * 1.01);

                    foreach (var crv in curve.Branch(path))
                    {
                        Surface srf = Surface.CreateExtrusion(crv, height_t);
                        // A null extrusion is skipped, so the output can hold fewer surfaces than
                        // input curves.
                        if (srf != null)
                        {
                            surfaces.Add(srf, path);
                        }

                    }
                }
            }

            return surfaces;
        }
    }
}

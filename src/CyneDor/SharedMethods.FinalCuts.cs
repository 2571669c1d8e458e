/*
 * Turns cut lines drawn on a flattened wall into a final set of cuts, splits the wall along them,
 * and builds closed solids and wide and narrow faces from the pieces. The results chain from one
 * method to the next: the connecting lines from paired parallel cuts replace the indexed parallel
 * cuts, the split regions of the resulting cut set yield extra corner cuts and a set of flagged
 * outlines, and the wall pieces matching flagged outlines are dropped before capping. There are no
 * fields, so all data passes through Grasshopper DataTree arguments and return values, usually
 * regrouped with UpperBranch or LowerBranch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;


namespace CyneDor
{
    internal static partial class SharedMethods // These are functions shared between the "Add Cut" and the "Preview" components
    {
        /// <summary>
        /// Only the first two curves of each parallel_cut branch are used, and any further curves
        /// are ignored. It joins their starts and their ends with straight lines and keeps each
        /// line for which IsEdgeMatched finds no match among the elseBrep curves at the parent
        /// path. A branch with one curve, or whose parent path is absent from the elseBrep tree,
        /// adds nothing.
        /// </summary>
        internal static DataTree<Curve> ReplaceDumpCrv(DataTree<Curve> elseBrep, DataTree<Curve> parallel_cut)
        {
            DataTree<Curve> parallel_cut_replace = new DataTree<Curve>();
            DataTree<Curve> elseBrep_struct = UpperBranch(elseBrep);

            foreach (var path in parallel_cut.Paths)
            {
                var curves = parallel_cut.Branch(path);
                if (curves.Count >= 2)
                {
                    var crv0 = curves[0];
                    var crv1 = curves[1];

                    // The lines pair start with start and end with end, so if one curve runs the
                    // opposite way the two lines join opposite ends and cross.
                    Curve new_line_start = new Line(crv0.PointAtStart, crv1.PointAtStart).ToNurbsCurve();
                    Curve new_line_end = new Line(crv0.PointAtEnd, crv1.PointAtEnd).ToNurbsCurve();

                    // The parent path drops the last index, for example {0;2;1} becomes {0;2}.
                    GH_Path elsePath = new GH_Path(path.Indices.Take(path.Indices.Length - 1).ToArray());
                    if (elseBrep_struct.PathExists(elsePath))
                    {
                        List<Curve> elseCurves = elseBrep_struct.Branch(elsePath);


                        foreach (var newLine in new[] { new_line_start, new_line_end })
                        {
                            // IsEdgeMatched takes a tree, so the parent branch's curves are copied
                            // into a one-branch tree at {0} for each of the two lines.
                            var elseCurves_s = new DataTree<Curve>();
                            foreach (var crv in elseCurves)
                            {
                                elseCurves_s.Add(crv, new GH_Path(0));
                            }

                            bool isMatched = IsEdgeMatched(newLine, elseCurves_s);

                            if (!isMatched)
                            {
                                // Each unmatched line is stored under the full original path, so a
                                // branch can yield zero, one or two lines.
                                parallel_cut_replace.Add(newLine, path);
                            }
                        }

                    }

                }
            }

            return parallel_cut_replace;
        }

        internal static DataTree<Curve> FinalCut_beforeSquare(DataTree<Curve> cutlines_new, DataTree<Curve> parallel_cut_replace, DataTree<int> parallel_cut_idx)
        {
            DataTree<Curve> final_cut_beforeSquare = new DataTree<Curve>();
            DataTree<int> parallel_idx_low = LowerBranch(parallel_cut_idx);

            foreach (var path in cutlines_new.Paths)
            {
                var cutlines_cur = cutlines_new.Branch(path);
                List<int> parallel_idx_cur = new List<int>();
                // With no index branch at this path, the empty list removes nothing and every cut
                // line is kept.
                if (parallel_idx_low.PathExists(path))
                {
                    parallel_idx_cur = parallel_idx_low.Branch(path);
                }

                for (int i = 0; i < cutlines_cur.Count; i++)
                {
                    // The indices are positions within this branch, so duplicates and out-of-range
                    // values have no effect.
                    if (!parallel_idx_cur.Contains(i))
                    {
                        final_cut_beforeSquare.Add(cutlines_cur[i], path);
                    }
                }
            }

            // The replacement lines are lowered twice before merging, and MergeTree appends them
            // after the kept lines in any branch with an equal path or adds a new branch.
            var parallel_cut_replace_low = LowerBranch(LowerBranch(parallel_cut_replace));

            final_cut_beforeSquare.MergeTree(parallel_cut_replace_low);

            return final_cut_beforeSquare;
        }

        /// <summary>
        /// Splits srf_new by the cuts and looks at the region outlines for four-cornered regions
        /// that are not rectangles and have no side shorter than the wall thickness. In each one it
        /// finds a side that is not an existing cut; if exactly one end of that side is obtuse, it
        /// adds a line from the obtuse corner square onto the acute corner's other side. Only these
        /// new lines are returned, not the input cuts.
        /// </summary>
        internal static DataTree<Curve> ReplaceSquareCut(DataTree<Curve> final_cut_beforeSquare, DataTree<Brep> srf_new, double wall_material_thickness)
        {
            DataTree<Curve> replaced_cut = new DataTree<Curve>();

            var cutted_brep = CutSurface(srf_new, final_cut_beforeSquare);
            var cutted_line = BrepToLine(cutted_brep);
            DataTree<Curve> notRec = new DataTree<Curve>();
            foreach (var path in cutted_line.Paths)
            {
                foreach (var curve in cutted_line.Branch(path))
                {

                    if (curve.TryGetPolyline(out Polyline polyline))
                    {
                        // A closed polyline repeats its first point at the end, so Count - 1 is
                        // the number of corners: a quadrilateral has Count 5.
                        int count = polyline.Count - 1;
                        // Only quadrilaterals are tested, so triangles and regions with more
                        // corners never reach the later passes.
                        if (count != 4) continue;
                        bool isRec = true;

                        for (int i = 0; i < count; i++)
                        {
                            // The modulo wraps the index, so corner 0 takes corner count-1 as its
                            // previous corner.
                            Point3d prev = polyline[(i - 1 + count) % count];
                            Point3d curr = polyline[i];
                            Point3d next = polyline[(i + 1) % count];

                            Vector3d e0 = (curr - prev);
                            Vector3d e1 = (next - curr);

                            e0.Unitize();
                            e1.Unitize();

                            // For unit edge directions the absolute dot product is the cosine of
                            // the turn, and 0.01 allows roughly 0.57 degrees off a right angle
                            // before the region counts as not rectangular.
                            double dot = Math.Abs(e0 * e1);
                            if (dot > 0.01)
                            {
                                isRec = false;
                                break;
                            }
                        }

                        // Rectangles, and outlines that are not polylines, are dropped here.
                        if (!isRec) notRec.Add(curve, path);
                    }
                }
            }

            DataTree<Curve> noShortEdgeCrvs = new DataTree<Curve>();
            foreach (var path in notRec.Paths)
            {
                foreach (var item in notRec.Branch(path))
                {
                    if (item.TryGetPolyline(out Polyline polyline))
                    {
                        int num = polyline.Count - 1;
                        bool hasShortEdge = false;

                        for (int i = 0; i < num; i++)
                        {
                            // A side counts as short only if it is shorter than the wall thickness
                            // by more than Tol(). With thickness 18 and a small Tol(), a side of
                            // 17.9 is short, while a side of 18 is not.
                            if (polyline[i].DistanceTo(polyline[(i + 1) % num]) - wall_material_thickness < -Tol())
                            {
                                hasShortEdge = true;
                                break;
                            }
                        }
                        if (!hasShortEdge)
                        {
                            noShortEdgeCrvs.Add(item, path);
                        }

                    }
                }
            }

            foreach (var path in noShortEdgeCrvs.Paths)
            {
                foreach (var curve in noShortEdgeCrvs.Branch(path))
                {

                    if (curve.TryGetPolyline(out Polyline polyline))
                    {
                        int count = polyline.Count - 1;

                        Curve edgeLine = null;
                        int foundIdx = -1;
                        for (int i = 0; i < count; i++)
                        {
                            Point3d p0 = polyline[i];
                            Point3d p1 = polyline[(i + 1) % count];
                            Curve edge = new LineCurve(p0, p1);
                            // The first side in polyline order that IsEdgeMatched does not find in
                            // final_cut_beforeSquare is used; if every side matches, the region is
                            // skipped at the next check.
                            if (IsEdgeMatched(edge, final_cut_beforeSquare) == false)
                            {
                                edgeLine = edge;
                                foundIdx = i;
                                break;
                            }
                        }

                        if (edgeLine == null) continue;

                        int idxCur = foundIdx;
                        int idxNext = (foundIdx + 1) % count;

                        Point3d pA = polyline[idxCur];
                        Point3d pB = polyline[idxNext];

                        // Both vectors point away from pA, so VectorAngle, which ranges from 0 to
                        // pi, gives the interior angle at pA.
                        Vector3d vA0 = polyline[(idxCur - 1 + count) % count] - pA;
                        Vector3d vA1 = pB - pA;
                        vA0.Unitize(); vA1.Unitize();
                        double angleA = Vector3d.VectorAngle(vA0, vA1);

                        // pC is the corner after pB, giving the angle at pB between the chosen
                        // side and the next side.
                        Point3d pC = polyline[(idxNext + 1) % count];

                        // Angle at pB with other edge
                        Vector3d vB0 = pA - pB;
                        Vector3d vB1 = pC - pB;
                        vB0.Unitize(); vB1.Unitize();
                        double angleB = Vector3d.VectorAngle(vB0, vB1);

                        bool isAObtuse = angleA > RhinoMath.ToRadians(90);
                        bool isBObtuse = angleB > RhinoMath.ToRadians(90);

                        // If both ends are obtuse or neither is, the region adds no cut; an angle
                        // of exactly 90 degrees counts as not obtuse.
                        if (isAObtuse == isBObtuse) continue;
                        Point3d obtusePt, acutePt;
                        int obtuseIdx, acuteIdx;
                        if (isAObtuse)
                        {
                            obtusePt = pA;
                            obtuseIdx = idxCur;
                            acuteIdx = idxNext;
                        }
                        else
                        {
                            obtusePt = pB;
                            obtuseIdx = idxNext;
                            acuteIdx = idxCur;
                        }

                        int adjAcute1 = (acuteIdx + 1) % count;
                        int adjAcute2 = (acuteIdx - 1 + count) % count;

                        if (!(adjAcute1 == obtuseIdx || adjAcute2 == obtuseIdx)) continue;

                        // p2B is the neighbour of the acute corner that is not the obtuse corner,
                        // so targetLine is the acute corner's other side.
                        Point3d p2A, p2B;
                        if (adjAcute1 == obtuseIdx)
                        {
                            p2A = polyline[acuteIdx];
                            p2B = polyline[adjAcute2];
                        }
                        else
                        {
                            p2A = polyline[acuteIdx];
                            p2B = polyline[adjAcute1];
                        }

                        Line targetLine = new Line(p2A, p2B);
                        // On a Line, ClosestParameter runs from 0 at p2A to 1 at p2B. Example: a
                        // target from (0,0) to (10,0) and an obtuse corner at (3,5) give t = 0.3,
                        // foot (3,0) and a new cut of length 5.
                        double tParam = targetLine.ClosestParameter(obtusePt);

                        // If the foot of the perpendicular lies off the side by more than
                        // tolerance, no cut is made; a small overshoot is clamped onto the end
                        // point instead.
                        if (tParam < 0 - Tol() || tParam > 1 + Tol()) continue;

                        tParam = Math.Max(0, Math.Min(1, tParam));
                        Point3d closestPt = targetLine.PointAt(tParam);

                        replaced_cut.Add(new LineCurve(obtusePt, closestPt), path);
                    }
                }
            }

            return replaced_cut;
        }

        /// <summary>
        /// Splits srf_new with final_cut and collects the region outlines to flag: every triangle,
        /// quadrilaterals with a corner off square that IsSquareLike rejects, and shapes with any
        /// other corner count that IsSquareLike rejects. Outlines that are not polylines are never
        /// flagged.
        /// </summary>
        internal static DataTree<Curve> UnvalidCrv(DataTree<Curve> final_cut, DataTree<Brep> srf_new, double wall_material_thickness)
        {
            var brep = CutSurface(srf_new, final_cut);
            var brep_line = BrepToLine(brep);
            DataTree<Curve> unvalidCrv = new DataTree<Curve>();
            foreach (var path in brep_line.Paths)
            {
                var curves = brep_line.Branch(path);
                for (int i = 0; i < curves.Count; i++)
                {
                    var item = curves[i];
                    if (item.TryGetPolyline(out Polyline polyline))
                    {
                        int num = polyline.Count - 1;
                        if (num == 3)
                        {
                            unvalidCrv.Add(item, path);
                        }
                        else if (num == 4)
                        {
                            var isAllRight = true;
                            for (int index = 0; index < num; index++)
                            {
                                Point3d prev = polyline[(index - 1 + num) % num];
                                Point3d curr = polyline[index];
                                Point3d next = polyline[(index + 1) % num];

                                Vector3d e0 = (curr - prev);
                                Vector3d e1 = (next - curr);

                                e0.Unitize();
                                e1.Unitize();

                                double dot = Math.Abs(e0 * e1);
                                // This limit is looser than the 0.01 in ReplaceSquareCut, about
                                // 2.9 degrees off square, and at the first such corner the verdict
                                // passes to IsSquareLike.
                                if (dot > 0.05)
                                {
                                    isAllRight = IsSquareLike(polyline, out Curve line);
                                    break;
                                }
                            }
                            // A quadrilateral whose corners are all within the limit keeps
                            // isAllRight true and is not flagged.
                            if (!isAllRight) unvalidCrv.Add(item, path);
                        }
                        else
                        {
                            var isSquare = IsSquareLike(polyline, out Curve line);
                            if (!isSquare) unvalidCrv.Add(item, path);
                        }
                    }
                }
            }
            return unvalidCrv;
        }

        /// <summary>
        /// Splits each wall brep by the final_cut curves at its own path and drops every piece
        /// whose bounding-box centre lies within Tol() of the centre of a flagged outline. Breps
        /// that are not split are kept as they are and are never checked against the flagged
        /// centres. The centre trees are returned alongside the kept breps.
        /// </summary>
        internal static (DataTree<Point3d> invalidCen_tree, DataTree<Point3d> pieceCen_tree, DataTree<Brep> flattenedWall_cutted) Cut_flattenWall(DataTree<Brep> flattenedWall, DataTree<Curve> final_cut, DataTree<Curve> unvalidCrv)
        {
            DataTree<Brep> flattenedWall_cut = new DataTree<Brep>();
            DataTree<Brep> flattenedWall_removeOut = new DataTree<Brep>();

            foreach (var path in flattenedWall.Paths)
            {
                // A missing or empty cut branch leaves every brep on that path uncut.
                var cutCrv = final_cut.Branch(path);
                var branch_brep = flattenedWall.Branch(path);
                foreach (var f in branch_brep)
                {
                    if (cutCrv == null || cutCrv.Count == 0)
                    {
                        flattenedWall_cut.Add(f, path);
                        continue;
                    }

                    // The cutters are applied along the world Z axis, so cut lines drawn in plan
                    // act on the flattened wall.
                    var pieces = f.Split(cutCrv, Vector3d.ZAxis, false, Tol());

                    // If the split gives no pieces, the whole brep is kept without a centre check.
                    if (pieces == null || pieces.Length == 0)
                    {
                        flattenedWall_cut.Add(f, path);
                        continue;
                    }
                    foreach (var p in pieces)
                    {
                        flattenedWall_removeOut.Add(p, path);
                    }
                }
            }

            //get center point of nameCrv and final_cut
            DataTree<Point3d> invalidCen_tree = new DataTree<Point3d>();
            foreach (var path in unvalidCrv.Paths)
            {
                var invalidCrvs = unvalidCrv.Branch(path);
                foreach (var invalidCrv in invalidCrvs)
                {
                    if (invalidCrv.TryGetPolyline(out Polyline polyline))
                    {
                        // The centre is the midpoint of the XY bounding box, not the area
                        // centroid, with Z set to 0. Example: corners (0,0), (4,0), (4,2) and
                        // (0,2) give (2,1,0); the repeated closing point does not change it.
                        double xMin = double.MaxValue, xMax = double.MinValue;
                        double yMin = double.MaxValue, yMax = double.MinValue;

                        foreach (var pt in polyline)
                        {
                            if (pt.X < xMin) xMin = pt.X;
                            if (pt.X > xMax) xMax = pt.X;
                            if (pt.Y < yMin) yMin = pt.Y;
                            if (pt.Y > yMax) yMax = pt.Y;
                        }

                        Point3d center = new Point3d((xMin + xMax) / 2, (yMin + yMax) / 2, 0);
                        invalidCen_tree.Add(center, path);
                    }
                }
            }

            DataTree<Point3d> pieceCen_tree = new DataTree<Point3d>();
            foreach (var path in flattenedWall_removeOut.Paths)
            {
                var branch_brep = flattenedWall_removeOut.Branch(path);
                foreach (var item in branch_brep)
                {
                    double xMin = double.MaxValue, xMax = double.MinValue;
                    double yMin = double.MaxValue, yMax = double.MinValue;
                    // Pieces use the same bounding-box rule over their brep vertices, so a piece
                    // whose outline equals a flagged region gets the same centre.
                    foreach (var vertex in item.Vertices)
                    {
                        if (vertex.Location.X < xMin) xMin = vertex.Location.X;
                        if (vertex.Location.X > xMax) xMax = vertex.Location.X;
                        if (vertex.Location.Y < yMin) yMin = vertex.Location.Y;
                        if (vertex.Location.Y > yMax) yMax = vertex.Location.Y;
                    }
                    Point3d center = new Point3d((xMin + xMax) / 2, (yMin + yMax) / 2, 0);
                    // Centres are added in the same order as branch_brep, so index i below refers
                    // to the same piece.
                    pieceCen_tree.Add(center, path);
                }
            }

            //keep the pieces whose center doesn't coincide with the center of an invalid region
            foreach (var path in flattenedWall_removeOut.Paths)
            {
                var branch_brep = flattenedWall_removeOut.Branch(path);
                var branch_cen = pieceCen_tree.Branch(path);
                var branch_cen_uncut = invalidCen_tree.Branch(path);
                for (int i = 0; i < branch_brep.Count; i++)
                {
                    var match = false;
                    // A path with no flagged outlines keeps all of its pieces.
                    if (branch_cen_uncut != null)
                    {
                        foreach (var item in branch_cen_uncut)
                        {
                            if (branch_cen[i].DistanceTo(item) < Tol()) { match = true; break; }
                        }
                    }

                    if (match == false)
                    {
                        flattenedWall_cut.Add(branch_brep[i], path);

                    }
                }

            }

            return (invalidCen_tree, pieceCen_tree, flattenedWall_cut);
        }

        /// <summary>
        /// Caps the planar holes in each brep, keeping the original when capping returns null, and
        /// then drops any brep with one face or fewer.
        /// </summary>
        internal static DataTree<Brep> CapBrep(DataTree<Brep> flattenedWall_cutted)
        {

            DataTree<Brep> capBrep = new DataTree<Brep>();
            DataTree<Brep> output = new DataTree<Brep>();

            foreach (var path in flattenedWall_cutted.Paths)
            {
                var branch_brep = flattenedWall_cutted.Branch(path);
                foreach (var item in branch_brep)
                {
                    Brep capped = item.CapPlanarHoles(Tol());
                    if (capped != null)
                    {
                        output.Add(capped, path);
                    }
                    else
                    {
                        output.Add(item, path);
                    }

                }
            }

            foreach (var path in output.Paths)
            {
                var branch_brep = output.Branch(path);
                foreach (var item in branch_brep)
                {
                    if (item.Faces.Count <= 1) continue;
                    capBrep.Add(item, path);
                }
            }
            return capBrep;
        }

        /// <summary>
        /// Solid breps pass through unchanged. For the others it gathers horizontal naked edges,
        /// groups edges whose plan projections coincide, lofts the groups in pairs ordered by
        /// height, joins the lofts with their breps at each path, and merges coplanar faces in
        /// every result.
        /// </summary>
        internal static DataTree<Brep> ClosedOpenBrep(DataTree<Brep> capBrep)
        {
            DataTree<Brep> nClosedBrep = new DataTree<Brep>();
            DataTree<Brep> closedBrep = new DataTree<Brep>();
            DataTree<Brep> pseudoClosedBrep = new DataTree<Brep>();

            foreach (var path in capBrep.Paths)
            {
                foreach (var item in capBrep.Branch(path))
                {
                    if (item.IsSolid)
                    {
                        closedBrep.Add(item, path);
                    }
                    else
                    {
                        pseudoClosedBrep.Add(item, path);
                    }
                }

            }
            DataTree<Curve> horizontalNakedCrvs = new DataTree<Curve>();
            foreach (var path in pseudoClosedBrep.Paths)
            {
                foreach (var brep in pseudoClosedBrep.Branch(path))
                {
                    foreach (BrepEdge edge in brep.Edges)
                    {
                        if (edge.Valence == EdgeAdjacency.Naked)
                        {
                            Vector3d dir = edge.PointAtEnd - edge.PointAtStart;
                            dir.Unitize();

                            // The test uses the unit chord between the edge ends, so a chord
                            // within about 0.57 degrees of horizontal counts, whatever the curve's
                            // shape between its ends.
                            if (Math.Abs(dir.Z) < 0.01)
                            {
                                horizontalNakedCrvs.Add(edge.EdgeCurve, path);
                            }
                        }
                    }
                }
            }

            DataTree<Brep> loftSrf = new DataTree<Brep>();
            foreach (var path in horizontalNakedCrvs.Paths)
            {
                var Crvs = horizontalNakedCrvs.Branch(path);

                // The used flags keep an edge from joining a second group, and j numbers the
                // groups within this branch.
                List<bool> used = new List<bool>(new bool[Crvs.Count]);
                int j = 0;
                for (int i = 0; i < Crvs.Count; i++)
                {
                    if (used[i]) continue;
                    // Each group gets its own sub-path, for example group 2 of {0;1} goes to
                    // {0;1;2}.
                    GH_Path newPath = path.AppendElement(j);
                    List<Curve> group = new List<Curve>();

                    var p0 = Crvs[i].PointAtStart;
                    Point3d ps = new Point3d(p0.X, p0.Y, 0);
                    var p1 = Crvs[i].PointAtEnd;
                    Point3d pe = new Point3d(p1.X, p1.Y, 0);

                    // The scan starts at 0 and includes i, so the seed edge always joins its own
                    // group at zero distance.
                    for (int k = 0; k < Crvs.Count; k++)
                    {
                        if (used[k]) continue;
                        var p0k = Crvs[k].PointAtStart;
                        Point3d ps_k = new Point3d(p0k.X, p0k.Y, 0);
                        var p1k = Crvs[k].PointAtEnd;
                        Point3d pe_k = new Point3d(p1k.X, p1k.Y, 0);
                        // With Z dropped, edges match when their plan ends coincide in the same or
                        // the reverse direction, so stacked top and bottom edges group together.
                        if ((ps.DistanceTo(ps_k) < Tol() && pe.DistanceTo(pe_k) < Tol()) ||
                            (ps.DistanceTo(pe_k) < Tol() && pe.DistanceTo(ps_k) < Tol()))
                        {
                            group.Add(Crvs[k]);
                            used[k] = true;
                        }
                    }

                    // Sorting by start height makes each pair of neighbours stacked edges; with an
                    // odd count the highest edge is left unlofted.
                    group.Sort((a, b) => a.PointAtStart.Z.CompareTo(b.PointAtStart.Z));

                    // loft the curves in pairs
                    for (int k = 0; k + 1 < group.Count; k += 2)
                    {
                        Curve c0 = group[k];
                        Curve c1 = group[k + 1];

                        // c1 is reversed when its end is nearer c0's start, so both curves run the
                        // same way and the loft does not twist.
                        if (c0.PointAtStart.DistanceTo(c1.PointAtEnd) < c0.PointAtStart.DistanceTo(c1.PointAtStart))
                        {
                            c1.Reverse();
                        }
                        var loft = Brep.CreateFromLoft(new List<Curve> { c0, c1 }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                        if (loft != null)
                        {

                            foreach (var l in loft)
                            {
                                loftSrf.Add(l, newPath);
                            }
                        }
                    }

                    j++;

                }
            }
            // The loft surfaces are lowered and merged into the open breps' branches so that
            // JoinBreps sees them together.
            var loft_lowB = LowerBranch(loftSrf);
            pseudoClosedBrep.MergeTree(loft_lowB);

            DataTree<Brep> nClosedBrep_join = new DataTree<Brep>();
            foreach (var path in pseudoClosedBrep.Paths)
            {
                // If the join returns null, that branch adds nothing, including its original open
                // breps.
                var breps = Brep.JoinBreps(pseudoClosedBrep.Branch(path), Tol());
                if (breps != null)
                {
                    foreach (var brep in breps)
                    {
                        nClosedBrep_join.Add(brep, path);
                    }
                }
            }
            // The solids are added after the joined breps in branches with equal paths.
            nClosedBrep_join.MergeTree(closedBrep);

            foreach (var path in nClosedBrep_join.Paths)
            {
                var branch_brep = nClosedBrep_join.Branch(path);
                foreach (var item in branch_brep)
                {
                    // MergeCoplanarFaces changes the brep in place, and its return value is not
                    // read.
                    item.MergeCoplanarFaces(Tol());
                    nClosedBrep.Add(item, path);
                }

            }

            return nClosedBrep;
        }

        /// <summary>
        /// Takes the vertical faces from AngleCalculation at each path and sorts them by area,
        /// largest first. Four-edged faces with two horizontal and two vertical edges, one
        /// horizontal edge matching the wall thickness, are set aside first. The largest remaining
        /// face goes to the wide output and the next to the narrow output.
        /// </summary>
        internal static (DataTree<Brep> wideSrf, DataTree<Brep> narrowSrf) WideSrf(DataTree<Brep> capBrep, double wall_material_thickness)
        {
            var breps = UpperBranch(capBrep);
            var verticalFaces = AngleCalculation(breps).Item2;
            DataTree<Brep> maxSrf = new DataTree<Brep>();
            DataTree<Brep> minSrf = new DataTree<Brep>();

            foreach (var path in verticalFaces.Paths)
            {
                var branch = verticalFaces.Branch(path);
                var candidates = new List<Brep>();

                foreach (var brep in branch)
                {
                    var horizontalEdges = new List<BrepEdge>();
                    var verticalEdges = new List<BrepEdge>();

                    foreach (var edge in brep.Edges)
                    {
                        Vector3d dir = edge.PointAtEnd - edge.PointAtStart;
                        dir.Unitize();

                        // An edge counts as horizontal when its unit chord has an absolute Z below
                        // 0.01; every other edge counts as vertical.
                        if (Math.Abs(dir.Z) < 0.01) horizontalEdges.Add(edge);
                        else verticalEdges.Add(edge);
                    }

                    // must be a rectangle: 4 edges
                    if (horizontalEdges.Count != 2 || verticalEdges.Count != 2)
                    {
                        // Faces with any other edge mix stay candidates and are not tested against
                        // the thickness.
                        candidates.Add(brep);
                        continue;
                    }

                    bool matchesWallThickness = false;

                    // check horizontal edge lengths
                    foreach (var edge in horizontalEdges)
                    {
                        double len = edge.GetLength();
                        // Example: with a thickness of 18, a face of 18 by 2400 is a strip along
                        // the board's edge and is set aside.
                        if (Math.Abs(len - wall_material_thickness) < Tol())
                        {
                            matchesWallThickness = true;
                            break;
                        }
                    }

                    if (!matchesWallThickness)
                        candidates.Add(brep);
                }

                // If every face was excluded, the whole branch is ranked instead, and Sort then
                // reorders that branch of verticalFaces itself.
                var finalCandidates = (candidates.Count > 0) ? candidates : branch;

                //sort the candidates by area
                finalCandidates.Sort((a, b) =>
                {
                    var ampA = AreaMassProperties.Compute(a);
                    var ampB = AreaMassProperties.Compute(b);

                    // A face whose area cannot be computed counts as 0 and sorts last.
                    double areaA = (ampA != null) ? ampA.Area : 0.0;
                    double areaB = (ampB != null) ? ampB.Area : 0.0;

                    return areaB.CompareTo(areaA);
                });

                // With one candidate, the same face goes to both outputs.
                int narrowIndex = finalCandidates.Count >= 2 ? 1 : 0;
                maxSrf.Add(finalCandidates[0], path);
                minSrf.Add(finalCandidates[narrowIndex], path);
            }

            // Both outputs are lowered with LowerBranch before they are returned.
            DataTree<Brep> wideSrf = LowerBranch(maxSrf);
            DataTree<Brep> narrowSrf = LowerBranch(minSrf);

            return (wideSrf, narrowSrf);
        }

    }
}

/*
 * Turns Grasshopper trees of extruded surfaces and wall breps into wall outlines, planar wall
 * faces, thickened wall solids and corner solids, and then unions them. Each method returns a new
 * tree. Trees are linked by path: wall and surface branches are matched by the first index of a
 * path, and branches are regrouped through UpperBranch and LowerBranch. The methods share no state
 * except the tolerance from Tol(), which is passed to every Rhino call. ConerBrep returns wall
 * indices in the same tree shape that UnionOneByOne reads to decide which walls are unioned with
 * the corners first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        /// <summary>
        /// For each extrude branch, the matching wall branch is {first index, 0} of
        /// UpperBranch(sc_walls). Every valid surface is intersected with every valid wall brep,
        /// and all resulting curves are stored under the extrude path. Extrude branches with no
        /// matching wall branch add nothing.
        /// </summary>
        internal static DataTree<Curve> Border_1(DataTree<Surface> extrude, DataTree<Brep> sc_walls)
        {
            var adjScWalls = UpperBranch(sc_walls);
            var result = new DataTree<Curve>();

            foreach (var path in extrude.Paths)
            {
                // Only the first index is used, so extrude branches {2;0} and {2;5} are both
                // intersected with the same wall branch {2;0}.
                var adjScPath = new GH_Path(path.Indices[0], 0);
                if (!adjScWalls.PathExists(adjScPath)) continue;

                var surfaces = extrude.Branch(path);
                foreach (var sf in surfaces)
                {
                    if (sf == null) continue;
                    var sfBrep = sf.ToBrep();
                    if (sfBrep == null || !sfBrep.IsValid) continue;

                    var scBreps = adjScWalls.Branch(adjScPath);
                    foreach (var sc in scBreps)
                    {
                        if (sc == null || !sc.IsValid) continue;

                        try
                        {
                            Curve[] curves;
                            Point3d[] points;
                            // BrepBrep returns intersection curves and isolated points; only the
                            // curves are kept.
                            var intersects = Intersection.BrepBrep(sc, sfBrep, Tol(), out curves, out points);

                            if (intersects && curves != null && curves.Length > 0)
                            {
                                result.AddRange(curves, path);
                            }
                        }
                        catch
                        {
                            // An exception from one wall–surface pair skips only that pair, so the
                            // remaining pairs are still intersected.
                            continue;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps each surface edge whose start-to-end chord is parallel to world Z within Tol().
        /// IsParallelTo returns 1 for parallel and -1 for antiparallel, so upward and downward
        /// edges both pass; it returns 0 for anything else. Only the chord is tested, so a curved
        /// edge whose ends lie one above the other also passes.
        /// </summary>
        internal static DataTree<Curve> VerticLine(DataTree<Surface> extrude)
        {

            var tree = new DataTree<Curve>();
            foreach (var path in extrude.Paths)
            {
                foreach (var srf in extrude.Branch(path))
                {
                    var brep = srf.ToBrep();
                    if (brep == null) continue;
                    foreach (var edge in brep.Edges)
                    {
                        var nurbsCrv = edge.ToNurbsCurve();
                        if (nurbsCrv == null) continue;
                        var tangent = nurbsCrv.PointAtEnd - nurbsCrv.PointAtStart;
                        tangent.Unitize();
                        if (tangent.IsParallelTo(Vector3d.ZAxis, Tol()) != 0)
                        {
                            tree.Add(nurbsCrv, path);
                        }
                    }
                }
            }
            return tree;
        }

        /// <summary>
        /// Each vertical curve is intersected with every wall brep of branch {first index, 0}. The
        /// curve is split at the parameters of the hit points, and only the pieces whose midpoint
        /// lies strictly inside that wall are kept. Example: a 3-unit vertical line that passes
        /// through a slab between heights 1.0 and 1.2 splits into three pieces. Only the middle
        /// piece, whose midpoint is at 1.1, is kept.
        /// </summary>
        internal static DataTree<Curve> IntersectVertic(DataTree<Curve> verticline, DataTree<Brep> sc_walls)
        {

            var adjScWalls = UpperBranch(sc_walls);

            var newTree = new DataTree<Curve>();

            foreach (var path in verticline.Paths)
            {
                var index = path.Indices[0];
                var crvList = verticline.Branch(path);
                if (crvList == null) continue;

                var adjScPath = new GH_Path(index, 0);
                if (!adjScWalls.PathExists(adjScPath)) continue;

                foreach (var crv in crvList)
                {
                    var scList = adjScWalls.Branch(adjScPath);
                    foreach (var sc in scList)
                    {
                        Curve[] overlapCurves;
                        Point3d[] intersectionPoints;
                        Intersection.CurveBrep(crv, sc, Tol(), out overlapCurves, out intersectionPoints);

                        // Only intersection points are used; any overlap curves from CurveBrep are
                        // ignored. A curve with no hit points is not added at all.
                        if (intersectionPoints == null || intersectionPoints.Length == 0) continue;

                        var parameters = new List<double>();
                        foreach (var ptt in intersectionPoints)
                        {
                            double curvePara;
                            // Hit points are mapped back to curve parameters, because Split needs
                            // parameters, not points.
                            if (crv.ClosestPoint(ptt, out curvePara))
                            {
                                parameters.Add(curvePara);
                            }
                        }

                        if (parameters.Count == 0) continue;

                        var splitted = crv.Split(parameters);
                        if (splitted != null)
                        {
                            foreach (var c in splitted)
                            {
                                var midPoint = c.PointAtNormalizedLength(0.5);
                                // strictlyIn is true, so a piece whose midpoint lies on the wall's
                                // boundary surface is rejected.
                                if (sc.IsPointInside(midPoint, Tol(), true))
                                {
                                    newTree.Add(c, path);
                                }
                            }
                        }
                    }
                }
            }

            return newTree;
        }

        /// <summary>
        /// Each border curve is exploded into its segments, merged with the trimmed vertical
        /// pieces, and the combined tree is passed to JoinCrv. Where both trees have the same path,
        /// their curves share one branch with the border segments first.
        /// </summary>
        internal static DataTree<Curve> Border_2(DataTree<Curve> border, DataTree<Curve> interVertic)
        {

            var cleanedTree = new DataTree<Curve>();
            for (int i = 0; i < border.BranchCount; i++)
            {
                var crvs = border.Branches[i];
                var path = border.Paths[i];

                foreach (var crv in crvs)
                {
                    if (crv == null) continue;
                    // A polycurve becomes its separate segments. A curve for which
                    // DuplicateSegments returns nothing is kept whole, so no curve is lost.
                    var dups = crv.DuplicateSegments();
                    if (dups != null && dups.Length > 0)
                    {
                        cleanedTree.AddRange(dups, path);
                    }
                    else
                    {
                        cleanedTree.Add(crv, path);
                    }
                }
            }

            var mergedTree = new DataTree<Curve>();
            mergedTree.MergeTree(cleanedTree);
            mergedTree.MergeTree(interVertic);

            return JoinCrv(mergedTree);
        }

        /// <summary>
        /// Builds planar breps from each branch of outline curves and regroups them through
        /// LowerBranch. Multi-face breps pass through unchanged. Single-face breps are grouped by
        /// the direction of their normal, and each group is joined and has its coplanar faces
        /// merged.
        /// </summary>
        internal static DataTree<Brep> WallSurface(DataTree<Curve> border)
        {

            var tempB = new DataTree<Brep>();
            foreach (var path in border.Paths)
            {
                // All curves of a branch are passed to CreatePlanarBreps together. A null result
                // leaves that branch out of tempB.
                var brList = Brep.CreatePlanarBreps(border.Branch(path), Tol());
                if (brList != null)
                    tempB.AddRange(brList, path);
            }

            var _cleanTree = LowerBranch(tempB);

            var cleanTree = new DataTree<Brep>();
            foreach (var path in _cleanTree.Paths)
            {
                var breps = _cleanTree.Branch(path);

                foreach (var b in breps.Where(b => b.Faces.Count > 1).ToList())
                {
                    cleanTree.Add(b, path);
                }

                var singleFaceBreps = breps.Where(b => b.Faces.Count == 1).ToList();
                var processed = new List<int>();

                for (int i = 0; i < singleFaceBreps.Count; i++)
                {
                    // Grouping is greedy. Each single-face brep ends up in exactly one group, the
                    // first earlier i whose normal it matches, and j is compared only with i's
                    // normal.
                    if (processed.Contains(i)) continue;

                    var face = singleFaceBreps[i].Faces[0];
                    double u, v;
                    // The normal is sampled at the face point closest to the bounding-box centre;
                    // for a planar face it is the same everywhere.
                    face.ClosestPoint(face.GetBoundingBox(false).Center, out u, out v);
                    var faceNormal = face.NormalAt(u, v);
                    faceNormal.Unitize();

                    var sameBreps = new List<Brep> { singleFaceBreps[i] };
                    processed.Add(i);

                    for (int j = i + 1; j < singleFaceBreps.Count; j++)
                    {
                        if (processed.Contains(j)) continue;

                        var faceB = singleFaceBreps[j].Faces[0];
                        double uu, vv;
                        faceB.ClosestPoint(faceB.GetBoundingBox(false).Center, out uu, out vv);
                        var faceBNormal = faceB.NormalAt(uu, vv);
                        faceBNormal.Unitize();

                        // Absolute components are compared, so opposite normals match. For
                        // example, (0,1,0) groups with (0,-1,0). Mirrored directions also match,
                        // so (0.707,0.707,0) groups with (0.707,-0.707,0).
                        if (Math.Abs(Math.Abs(faceNormal.X) - Math.Abs(faceBNormal.X)) < Tol() &&
                            Math.Abs(Math.Abs(faceNormal.Y) - Math.Abs(faceBNormal.Y)) < Tol() &&
                            Math.Abs(Math.Abs(faceNormal.Z) - Math.Abs(faceBNormal.Z)) < Tol())
                        {
                            sameBreps.Add(singleFaceBreps[j]);
                            processed.Add(j);
                        }
                    }

                    // JoinBreps joins only along shared edges, so group members that don't touch
                    // come back as separate breps. If the join returns nothing, the members are
                    // added unchanged.
                    var resultsU = Brep.JoinBreps(sameBreps, Tol());
                    if (resultsU != null && resultsU.Length > 0)
                    {
                        foreach (var b in resultsU)
                        {
                            // MergeCoplanarFaces changes b in place; its return value is not
                            // checked.
                            b.MergeCoplanarFaces(Tol());
                            cleanTree.Add(b, path);
                        }
                    }
                    else
                    {
                        foreach (var b in sameBreps)
                        {
                            cleanTree.Add(b, path);
                        }
                    }
                }
            }

            return cleanTree;
        }

        // create thickness input brep
        internal static DataTree<Brep> ThickWall(DataTree<Brep> input, double wall_material_thickness)
        {

            // Each brep is offset by half the thickness to each side as a solid, giving two slabs
            // that together span the full thickness centred on the original. Example: a thickness
            // of 0.2 gives offsets of +0.1 and −0.1. Both slabs are added to the same path as
            // separate items, and a side whose offset fails is left out.
            var outputBreps = new DataTree<Brep>();

            // A null or empty input returns an empty tree.
            if (input == null || input.DataCount == 0)
                return new DataTree<Brep>();

            foreach (var path in input.Paths)
            {
                var breps = input.Branch(path);

                foreach (var brep in breps)
                {

                    var offDist = wall_material_thickness * 0.5;
                    var thickBreps1 = Brep.CreateOffsetBrep(brep, offDist, true, true, Tol(), out _, out _);
                    var thickBreps2 = Brep.CreateOffsetBrep(brep, offDist * -1, true, true, Tol(), out _, out _);

                    if (thickBreps1 != null || thickBreps2 != null)
                    {
                        if (thickBreps1 != null)
                            outputBreps.AddRange(thickBreps1, path);
                        if (thickBreps2 != null)
                            outputBreps.AddRange(thickBreps2, path);
                    }

                }

            }
            return outputBreps;

        }

        /// <summary>
        /// Unions the breps of each branch separately. Every brep is first duplicated, repaired,
        /// split at kinks, flipped if inward-facing and standardized. If the boolean union yields
        /// nothing, the breps are joined instead; if that also fails, plain copies of the input are
        /// kept. Every output brep then has its coplanar faces merged.
        /// </summary>
        internal static DataTree<Brep> Union(DataTree<Brep> input)
        {
            if (input == null || input.DataCount == 0)
                return new DataTree<Brep>();

            var mid = new DataTree<Brep>();
            foreach (var path in input.Paths)
            {
                var breps = input.Branch(path);
                if (breps == null || breps.Count == 0) continue;
                // A branch holding a single brep is only duplicated, without the repair steps.
                if (breps.Count < 2)
                {
                    mid.AddRange(breps.Select(b => b.DuplicateBrep()), path);
                    continue;
                }

                var cleaned = new List<Brep>();
                foreach (var singleInput in breps)
                {
                    // Work on a duplicate so we don't mutate the caller's breps in-place
                    var copyBrep = singleInput.DuplicateBrep();

                    // Repair topology
                    copyBrep.Repair(Tol());
                    // Splitting faces at kinks gives the boolean union smooth faces to work with.
                    copyBrep.Faces.SplitKinkyFaces();

                    // flip to outward orientation
                    if (copyBrep.SolidOrientation == BrepSolidOrientation.Inward)
                        copyBrep.Flip();

                    copyBrep.Standardize();
                    cleaned.Add(copyBrep);
                }

                // Try boolean union first (preferred)
                var results = Brep.CreateBooleanUnion(cleaned, Tol());
                // A null or empty result from the boolean union falls through to JoinBreps. That
                // method connects breps along shared edges and doesn't trim where they intersect.
                if (results == null || results.Length == 0)
                {
                    // If boolean fails, fall back to JoinBreps
                    results = Brep.JoinBreps(cleaned, Tol());
                }

                if (results != null && results.Length > 0)
                {
                    mid.AddRange(results, path);
                }
                else
                {
                    // As a final fallback, keep copies of the input breps
                    mid.AddRange(breps.Select(b => b.DuplicateBrep()), path);
                }
            }

            // Post-process merge-coplanar faces per-branch
            var final = new DataTree<Brep>();
            foreach (var path in mid.Paths)
            {
                var brs = mid.Branch(path);
                foreach (var b in brs)
                {
                    // This changes the breps in mid in place. All of them are duplicates or newly
                    // created results, so the caller's input breps are left as they were.
                    b.MergeCoplanarFaces(Tol());
                    final.Add(b, path);
                }
            }

            return final;
        }

        /// <summary>
        /// Reduces the vertical curves with LowerBranch and DelDupCrv. It keeps each curve that
        /// overlaps an edge of two or more wall surfaces, searching every path of wallSrf. Each
        /// kept curve is placed on its own branch, the source path extended by its index, and that
        /// branch receives the curve's start point followed by its end point.
        /// </summary>
        internal static DataTree<Point3d> BaseVerticPt(DataTree<Curve> intersectVertic, DataTree<Brep> wallSrf)
        {

            // clean
            var sortDownIntersectVertic = LowerBranch(intersectVertic);
            var cleanedIntersectVertic = DelDupCrv(sortDownIntersectVertic);


            // wall Edge
            var verticIntersected = new DataTree<Curve>();

            foreach (var path in cleanedIntersectVertic.Paths)
            {
                var crvList = cleanedIntersectVertic.Branch(path);

                for (int i = 0; i < crvList.Count; i++)
                {
                    var tempCrv = crvList[i];
                    var overlapBreps = new List<Brep>();
                    foreach (var wall_path in wallSrf.Paths)
                    {
                        foreach (var sfc in wallSrf.Branch(wall_path))
                        {
                            var overlaps = false;
                            foreach (var sfcEdge in sfc.Edges)
                            {
                                // Only an overlap counts. A curve that meets a wall edge at a
                                // single point does not mark that wall.
                                var intersections = Intersection.CurveCurve(tempCrv, sfcEdge, Tol(), Tol());
                                if (intersections == null) continue;
                                foreach (var ixEvent in intersections)
                                {
                                    if (ixEvent.IsOverlap)
                                    {
                                        overlaps = true;
                                        break;
                                    }
                                }
                                if (overlaps) break;
                            }
                            if (overlaps)
                            {
                                overlapBreps.Add(sfc);
                            }
                        }
                    }
                    // Two or more surfaces are required, so a line that lies along only one wall's
                    // edge is dropped.
                    if (overlapBreps.Count >= 2)
                    {
                        // Example: curve 2 of branch {0;1} is filed under {0;1;2}, which keeps its
                        // two endpoints together on one branch.
                        var newPath = path.AppendElement(i);

                        verticIntersected.Add(tempCrv, newPath);
                    }
                }
            }

            // basePts

            var startnEndPts = new DataTree<Point3d>();

            foreach (var path in verticIntersected.Paths)
            {
                var crvList = verticIntersected.Branch(path);
                foreach (var crv in crvList)
                {
                    startnEndPts.Add(crv.PointAtStart, path);
                    startnEndPts.Add(crv.PointAtEnd, path);
                }
            }

            return startnEndPts;

        }

        /// <summary>
        /// For each base point, collects the non-vertical edges of walls on branch {first index}
        /// that end at the point. When there are three or more, it keeps the widest-opening pair.
        /// It offsets the point by half the thickness beside each edge, extends long lines through
        /// those offsets and intersects them. Those points and UpperBranch(basePt) are ordered by
        /// angle into closed outlines, which are lofted and capped into corner solids. It also
        /// returns, per {first index}, the indices of the walls whose edges were kept.
        /// </summary>
        internal static (DataTree<Brep> corners, DataTree<int> wallsrf_idxs) ConerBrep(DataTree<Point3d> basePt, DataTree<Brep> wallsrf, double wall_material_thickness)
        {

            // Track which walls flank each basePt

            // 1. non-vertical wall edges meeting at each base point
            var filter_adjacents = new DataTree<Curve>();
            var wallsrf_idxs = new DataTree<int>();
            foreach (var path in basePt.Paths)
            {
                var points = basePt.Branch(path);
                var wallsrfPath = new GH_Path(path.Indices[0]); // path - branch

                var walls = wallsrf.Branch(wallsrfPath);

                if (walls == null || walls.Count == 0) continue;

                // Each point gets its own branch: point 1 of branch {0;1} becomes {0;1;1}.
                for (int i = 0; i < points.Count; i++)
                {
                    var pt = points[i];
                    var newPath = path.AppendElement(i);

                    var candidateEdges = new List<Curve>();
                    var candidateWallIdxs = new List<int>();

                    for (int wIdx = 0; wIdx < walls.Count; wIdx++)
                    {
                        foreach (var e in walls[wIdx].Edges)
                        {
                            var edgeStart = e.PointAtStart;
                            var edgeEnd = e.PointAtEnd;
                            // An edge qualifies if either of its ends lies within Tol() of the
                            // point.
                            if (edgeStart.DistanceTo(pt) < Tol() || edgeEnd.DistanceTo(pt) < Tol())
                            {
                                Vector3d tan = edgeEnd - edgeStart;
                                tan.Unitize();
                                // tan * ZAxis is the cosine of the angle to Z. Edges whose cosine
                                // exceeds 1 − Tol() are treated as vertical and skipped.
                                if (!(Math.Abs(tan * Vector3d.ZAxis) > (1.0 - Tol())))
                                {
                                    candidateEdges.Add(e.EdgeCurve);
                                    candidateWallIdxs.Add(wIdx);
                                }
                            }
                        }
                    }

                    if (candidateEdges.Count != 0)
                    {
                        // One or two candidates are kept as they are. Only three or more are
                        // reduced to a single pair.
                        if (candidateEdges.Count >= 3)
                        {
                            // Find the pair of edges pointing away from the point with the widest angle
                            int bestI = 0, bestJ = 1;
                            double maxAngle = -1;

                            for(int k=0; k<candidateEdges.Count; k++) {
                                for(int l=k+1; l<candidateEdges.Count; l++) {
                                    var v1 = candidateEdges[k].PointAtEnd - candidateEdges[k].PointAtStart;
                                    var v2 = candidateEdges[l].PointAtEnd - candidateEdges[l].PointAtStart;

                                    // We want vector pointing AWAY from pt
                                    if (candidateEdges[k].PointAtStart.DistanceTo(pt) < Tol()) v1 = -v1; // Now v1 points away
                                    if (candidateEdges[l].PointAtStart.DistanceTo(pt) < Tol()) v2 = -v2; // Now v2 points away

                                    v1.Unitize(); v2.Unitize();
                                    // Clamping keeps rounding from pushing the dot product past
                                    // ±1, which would make Acos return NaN.
                                    double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, v1 * v2)));

                                    if (angle > maxAngle) {
                                        maxAngle = angle;
                                        bestI = k;
                                        bestJ = l;
                                    }
                                }
                            }

                            // Skip the point if the best pair is parallel
                            Vector3d vI = candidateEdges[bestI].PointAtEnd - candidateEdges[bestI].PointAtStart;
                            Vector3d vJ = candidateEdges[bestJ].PointAtEnd - candidateEdges[bestJ].PointAtStart;
                            vI.Unitize(); vJ.Unitize();
                            // Collinear best edges, such as two walls running straight through pt,
                            // skip this point, so no edges or wall indices are recorded for it.
                            if (Math.Abs(vI * vJ) > (1.0 - Tol())) continue;

                            candidateEdges = new List<Curve> { candidateEdges[bestI], candidateEdges[bestJ] };
                            candidateWallIdxs = new List<int> { candidateWallIdxs[bestI], candidateWallIdxs[bestJ] };
                        }

                        for(int k=0; k<candidateEdges.Count; k++)
                        {
                            filter_adjacents.Add(candidateEdges[k], newPath);
                            // Wall indices go to branch {first index}, not the per-point path.
                            // Indices from every point with that first index build up in one list,
                            // and repeats are possible.
                            wallsrf_idxs.Add(candidateWallIdxs[k], new GH_Path(path.Indices[0]));
                        }
                    }
                }
            }

            // 2. base points one level up
            var sortUpBasePt = UpperBranch(basePt);
            // 3. base points offset by half the wall thickness
            var offsetBasePts = new DataTree<Point3d>();
            foreach (var path in filter_adjacents.Paths)
            {
                var curves = filter_adjacents.Branch(path);
                // Assumes filter paths of the form {a;b;i} built from two-index base-point paths,
                // so branch {a;b} and item i recover the same point. A missing branch is skipped.
                var newPts = basePt.Branch(new GH_Path(path.Indices[0], path.Indices[1]));
                if (newPts == null || newPts.Count == 0) continue;
                var ptOnList = newPts[path.Indices[2]];

                foreach (var c in curves)
                {
                    var link = c.PointAtEnd - c.PointAtStart;
                    link.Unitize();
                    // Crossing with Z gives the horizontal perpendicular to the edge. Vertical
                    // edges were excluded earlier, so this is never a zero vector.
                    var offsetDir = Vector3d.CrossProduct(link, Vector3d.ZAxis);
                    offsetDir.Unitize();

                    var wallHalf = wall_material_thickness / 2;
                    var basePt1 = ptOnList + offsetDir * wallHalf;
                    var basePt2 = ptOnList - offsetDir * wallHalf;

                    var otherMid = Point3d.Unset;
                    foreach (var other in curves)
                    {
                        if (other != c)
                        {
                            otherMid = (other.PointAtStart + other.PointAtEnd) / 2;
                            break;
                        }
                    }

                    // With only one edge on the path there is nothing to compare against, so the
                    // +offsetDir side is used.
                    if (otherMid == Point3d.Unset)
                    {
                        offsetBasePts.Add(basePt1, path);
                    }
                    else
                    {
                        // The side farther from the other edge's midpoint is picked. Example:
                        // edges along +X and +Y from the origin, each 2 long, with thickness 0.2.
                        // The X edge yields (0,−0.1,0) and the Y edge yields (−0.1,0,0), both on
                        // the outer side.
                        var chosen = basePt1.DistanceTo(otherMid) > basePt2.DistanceTo(otherMid) ? basePt1 : basePt2;
                        offsetBasePts.Add(chosen, path);
                    }
                }
            }

            // 4. long lines through the offset points along the edges
            var crossCrv = new DataTree<Curve>();
            foreach (var path in offsetBasePts.Paths)
            {
                var newPts = offsetBasePts.Branch(path);
                var curves = filter_adjacents.Branch(path);
                if (curves == null || curves.Count == 0 || newPts == null || newPts.Count == 0) continue;
                for (int i = 0; i < newPts.Count; i++)
                {
                    var pt = newPts[i];
                    // Offset point i pairs with edge i, since both were added to this path in the
                    // same order.
                    var crv = curves[i];
                    var ptLine = crv.PointAtEnd - crv.PointAtStart;
                    ptLine.Unitize();

                    // Extending 10000 units each way makes the line long enough to meet its
                    // partner even when the offset points lie beyond the edges.
                    var ext1 = pt + (ptLine * 10000.0);
                    var line2Crv = new LineCurve(pt - (ptLine * 10000.0), ext1);
                    crossCrv.Add(line2Crv, path);
                }
            }

            // 5. intersections of those lines
            var stPts = new DataTree<Point3d>();
            foreach (var path in crossCrv.Paths)
            {
                var curves = crossCrv.Branch(path);
                if (curves != null && curves.Count >= 2)
                {
                    for (int i = 0; i < curves.Count; i++)
                    {
                        for (int j = i + 1; j < curves.Count; j++)
                        {
                            // In the example above, the lines y = −0.1 and x = −0.1 meet at
                            // (−0.1,−0.1,0), the outer corner point. Parallel lines contribute no
                            // point.
                            var intersection = Rhino.Geometry.Intersect.Intersection.CurveCurve(curves[i], curves[j], Tol(), Tol());
                            if (intersection != null && intersection.Count > 0)
                            {
                                foreach (var evt in intersection)
                                {
                                    stPts.Add(evt.PointA, path);
                                }
                            }
                        }
                    }
                }
            }

            // 6. collect the corner outline points
            var cornerOutlinePts = new DataTree<Point3d>();

            // Points from the three trees share a branch only where their paths are equal.
            cornerOutlinePts.MergeTree(offsetBasePts);
            cornerOutlinePts.MergeTree(stPts);
            cornerOutlinePts.MergeTree(sortUpBasePt);

            // Create a DataTree<Curve> to store the loft polylines
            var loftPolylines = new DataTree<Curve>();

            // Loop through each branch of the DataTree
            foreach (var path in cornerOutlinePts.Paths)
            {
                // Get the list of Point3d on this branch
                var pts = cornerOutlinePts.Branch(path);
                // Only process if at least 3 points are available (otherwise it can't form a triangle)
                if (pts != null && pts.Count >= 3)
                {
                    // Calculate the average of all point coordinates to get the “internal center point” (centroid) of this group of points
                    var center = new Point3d(
                        pts.Average(p => p.X),
                        pts.Average(p => p.Y),
                        pts.Average(p => p.Z));
                    // Sort the points by their angle around the center
                    var ordered = pts.OrderBy(p => Math.Atan2(p.Y - center.Y, p.X - center.X)).ToList();
                    // Close the polyline
                    ordered.Add(ordered[0]);
                    // Create a polyline using the sorted points
                    var pline = new Polyline(ordered);
                    // Polylines are converted to NURBS curves and added to the results tree (the corresponding path is maintained)
                    loftPolylines.Add(pline.ToNurbsCurve(), path);
                }
            }

            // loft

            var sortedLoft = LowerBranch(loftPolylines);

            // Outlines are regrouped by LowerBranch before lofting, so the curves being lofted
            // together come from different original paths.
            var base_sc = new DataTree<Brep>();

            foreach (var evPath in sortedLoft.Paths)
            {
                var eachBranch = sortedLoft.Branch(evPath);
                // Lofting needs at least two outlines per branch; a branch with one produces no
                // solid.
                if (eachBranch != null && eachBranch.Count >= 2)
                {
                    // The loft uses the curves in branch order and is left open, not closed into a
                    // ring.
                    var brepsEach = Brep.CreateFromLoft(eachBranch, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                    if (brepsEach != null && brepsEach.Length > 0)
                    {
                        foreach (var bloft in brepsEach)
                        {
                            // CapPlanarHoles returns null when it can't cap, in which case the
                            // open loft is kept.
                            var capped = bloft.CapPlanarHoles(Tol());
                            var finalBrep = capped ?? bloft;
                            base_sc.Add(finalBrep, evPath);
                        }
                    }
                }

            }


            return (LowerBranch(base_sc), wallsrf_idxs);

        }

        /// <summary>
        /// Walls whose index appears in wallsrf_idx on the same path are unioned with the corner
        /// breps first. That result is then unioned with the remaining walls. Union works per
        /// branch, so only breps that share a path are combined. Example: walls 0–3 on {0} with
        /// indices {1,2,1} send walls 1 and 2 into the first pass, and walls 0 and 3 join in the
        /// second.
        /// </summary>
        internal static DataTree<Brep> UnionOneByOne(DataTree<Brep> wallBrep, DataTree<Brep> cornerBrep, DataTree<int> wallsrf_idx)
        {
            // split walls by whether they flank a corner
            var wallBrep_Unionignored = new DataTree<Brep>();
            var wallBrep_Unionable = new DataTree<Brep>();

            foreach (var path in wallBrep.Paths)
            {
                var walls = wallBrep.Branch(path);
                if (walls == null || walls.Count == 0) continue;
                var idxSet = new HashSet<int>();
                // Indices are looked up by the wall's own path. With no index branch, the set
                // stays empty and every wall of that path waits for the second pass.
                if (wallsrf_idx.PathExists(path))
                    idxSet = new HashSet<int>(wallsrf_idx.Branch(path));

                for (int i = 0; i < walls.Count; i++)
                {
                    if (idxSet.Contains(i))
                        wallBrep_Unionignored.Add(walls[i], path);
                    else
                        wallBrep_Unionable.Add(walls[i], path);
                }
            }

            // union corners with the walls flanking them, then with the remaining walls
            var combined = new DataTree<Brep>();
            combined.MergeTree(wallBrep_Unionignored);
            combined.MergeTree(cornerBrep);
            var unionOneByOne = Union(combined);

            var midResult = new DataTree<Brep>();
            midResult.MergeTree(wallBrep_Unionable);
            midResult.MergeTree(unionOneByOne);

            return Union(midResult);
        }

        /// <summary>
        /// Flattens the tree so that each item gets its own single-item branch, numbered {0}, {1},
        /// … in branch order and then item order. Example: branches holding 2 and 1 items give {0},
        /// {1}, {2}.
        /// </summary>
        internal static DataTree<Brep> Wall_TreeClean(DataTree<Brep> input)
        {
            var result = new DataTree<Brep>();
            var outerPath = 0;
            for (int i = 0; i < input.BranchCount; i++)
            {
                foreach (var item in input.Branches[i])
                {
                    var path = new GH_Path(outerPath);
                    result.Add(item, path);
                    outerPath++;
                }
            }
            return result;
        }
    }
}

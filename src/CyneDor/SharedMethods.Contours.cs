/*
 * Turns Rhino breps into horizontal slices at a fixed thickness, cuts the slices into sheet-sized
 * pieces, projects curves onto those pieces, and finds rigid transforms that match slab outlines.
 * OutLoft builds a skirt from a surface's border down to below its bounding box. The outputs fit
 * one another as inputs: Contour_Entire takes that skirt plus the surfaces and returns per-level
 * contours with open ends bridged. Contour_SpliteByBuildings turns contours into floors and
 * removes the parts inside buildings, and SpliteUntilSizeIn cuts pieces with X and Y planes.
 * ProjectSameZcrv and ProjectBuildings project curves onto those pieces by matching heights, while
 * RigidMatchBrep relies on SlabOutlineFeatures and OutlineRegistrationError. Every method measures
 * against the shared Tol(), and the optional progress callbacks report values from 0 to 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace CyneDor;

internal static partial class SharedMethods
{
    /// <summary>
    /// 生成侧面放样面（由最长边界线放样至包围盒底部以下一个厚度处）。
    /// </summary>
    internal static Brep OutLoft
        (DataTree<Brep> input, BoundingBox bb, double thickness)
    {
        // The naked edges of each brep are joined into outline loops and kept under the brep's
        // source path; null breps add nothing.
        DataTree<Curve> outlineCrvs = new DataTree<Curve>();
        foreach (var path in input.Paths)
        {
            List<Brep> branch = input.Branch(path);
            for (int i = 0; i < branch.Count; i++)
            {
                var b = branch[i];
                if (b is not null)
                {
                    var nakedEdges = new List<Curve>();
                    foreach (var edge in b.Edges)
                    {
                        // A naked edge is used by only one face, so these edges form the open
                        // border of the surface.
                        if (edge.Valence == EdgeAdjacency.Naked)
                        {
                            nakedEdges.Add(edge.EdgeCurve);
                        }

                    }
                    // Joining can return several curves when the border has separate loops, for
                    // example an outer loop and a hole.
                    var joined = Curve.JoinCurves(nakedEdges, Tol());
                    if (joined != null)
                    {
                        foreach (var curve in joined)
                        {
                            outlineCrvs.Add(curve, path);
                        }

                    }
                }
            }
        }
        Curve boundary = null;
        foreach (var path in outlineCrvs.Paths)
        {
            List<Curve> crvs = outlineCrvs.Branch(path);
            // Sorting longest first makes crvs[0] the longest outline; because each pass
            // overwrites boundary, the result is the longest outline of the last branch.
            crvs.Sort((a, b) => b.GetLength().CompareTo(a.GetLength()));
            boundary = crvs[0];
        }
        if (boundary != null)
        {
            var bbox = boundary.GetBoundingBox(false);
            // When the boundary's height range is under tolerance, the method returns null and
            // builds no loft.
            if (bbox.Max.Z - bbox.Min.Z < Tol())
            {
                return null;
            }
        }
        Curve projected = null;
        if (boundary != null)
        {
            // The target plane lies one thickness below the box's lowest point: bb.Min.Z = 0 and
            // thickness 3 put it at Z = -3.
            var bottomPlane = new Plane(
          new Point3d(bb.Min.X, bb.Min.Y, bb.Min.Z - thickness),
          Vector3d.ZAxis
      );
            // Projecting straight down onto a horizontal plane keeps the boundary's XY shape, so
            // the loft below forms vertical-sided walls.
            projected = Curve.ProjectToPlane(boundary, bottomPlane);
        }
        Brep loft = null;
        if (boundary != null && projected != null)
        {
            // Lofts the two curves as an open, normal loft; the first resulting brep is returned,
            // or null if lofting yields nothing.
            var lofts = Brep.CreateFromLoft(new List<Curve> { boundary, projected }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
            if (lofts != null && lofts.Length > 0)
            {
                loft = lofts[0];
            }
        }
        return loft;
    }

    /// <summary>整体等高线：合并面与侧面放样后按厚度切片，并连接开放端点。</summary>
    internal static DataTree<Curve> Contour_Entire(DataTree<Brep> srf, Brep loft, BoundingBox bb, double thickness, Action<int> reportProgress = null)
    {
        // The loft is added beside the surface branches so that joining gives one brep with a
        // skirt reaching below the box; each branch is joined on its own and the last branch's
        // result is kept.
        DataTree<Brep> mergedSrf = new DataTree<Brep>();
        mergedSrf.MergeTree(srf);
        mergedSrf.Add(loft);
        Brep unSplitedBrep = null;
        foreach (var path in mergedSrf.Paths)
        {
            var joined = Brep.JoinBreps(mergedSrf.Branch(path), Tol());
            if (joined != null)
            {
                // When a branch joins into several breps, the one with the largest bounding-box
                // volume is taken.
                unSplitedBrep = joined.OrderByDescending(b => b.GetBoundingBox(false).Volume).First();
            }
        }

        // Progress is 5 after joining, 5 to 60 while slicing, 60 to 90 while bridging open ends,
        // and 100 at the end.
        reportProgress?.Invoke(5);

        int index = 0;
        DataTree<Curve> contourLine = new DataTree<Curve>();
        double maxZ = bb.Max.Z;
        double totalHeight = maxZ - bb.Min.Z;
        // Slices start at bb.Min.Z and step by thickness while z stays at or below bb.Max.Z; from
        // 0 to 10 by 3 this gives 0, 3, 6, 9.
        for (double z = bb.Min.Z; z <= bb.Max.Z; z += thickness)
        {
            var currentPlane = new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
            var curves = Brep.CreateContourCurves(unSplitedBrep, currentPlane);
            if (curves != null && curves.Length > 0)
            {
                // index only counts levels that produced curves, so branches run {0}, {1}, …
                // without gaps for empty levels.
                var path = new GH_Path(index);
                contourLine.AddRange(curves, path);
                index++;
            }
            if (totalHeight > Tol() && reportProgress != null)
            {
                // For Min.Z 0, Max.Z 10 and z = 5 this reports 5 + (int)(0.5 * 55) = 32; the
                // totalHeight test avoids dividing by zero for a flat box.
                reportProgress.Invoke(5 + (int)((z - bb.Min.Z) / totalHeight * 55));
            }
        }

        DataTree<Curve> horizontalLines = new DataTree<Curve>();
        int horizontalTotal = contourLine.Paths.Count;
        int horizontalDone = 0;
        foreach (var path in contourLine.Paths)
        {
            var contours = contourLine.Branch(path);
            // Only open contours contribute their two endpoints; closed loops need no bridging.
            List<Point3d> endPoints = new List<Point3d>();
            foreach (var contour in contours)
            {
                if (!contour.IsClosed)
                {
                    endPoints.Add(contour.PointAtStart);
                    endPoints.Add(contour.PointAtEnd);
                }
            }
            if (endPoints.Count > 0)
            {
                var connectedPoints = new HashSet<int>();
                var connectionCurves = new List<Curve>();
                for (int i = 0; i < endPoints.Count; i++)
                {
                    if (connectedPoints.Contains(i)) continue;
                    double minDistance = double.MaxValue;
                    int nearestIndex = -1;
                    for (int j = i + 1; j < endPoints.Count; j++)
                    {
                        if (connectedPoints.Contains(j)) continue;
                        double dist = endPoints[i].DistanceTo(endPoints[j]);
                        if (dist < minDistance)
                        {
                            minDistance = dist;
                            nearestIndex = j;
                        }
                    }

                    if (nearestIndex != -1)
                    {
                        var connectionCurve = new LineCurve(endPoints[i], endPoints[nearestIndex]);
                        connectionCurves.Add(connectionCurve);
                        connectedPoints.Add(i);
                        connectedPoints.Add(nearestIndex);
                    }
                }

                horizontalLines.AddRange(connectionCurves, path);
                // horizontalDone only advances for branches that had open ends, so progress may
                // stay below 90 until the final 100.
                horizontalDone++;
                if (horizontalTotal > 0 && reportProgress != null)
                {
                    reportProgress.Invoke(60 + horizontalDone * 30 / horizontalTotal);
                }
            }
        }
        // Contours and bridging lines share branch paths, so each level's curves and connectors
        // are merged before JoinCrv.
        DataTree<Curve> mergedOutlines = new DataTree<Curve>();
        mergedOutlines.MergeTree(contourLine);
        mergedOutlines.MergeTree(horizontalLines);
        DataTree<Curve> joinedOutlines = JoinCrv(mergedOutlines);
        reportProgress?.Invoke(100);
        return joinedOutlines;
    }

    /// <summary>按厚度生成等高线，跳过最底层。</summary>
    internal static DataTree<Curve> Contour(DataTree<Brep> srf, BoundingBox bb, double thickness)
    {
        // Only the first brep of srf.AllData() is sliced; srf must hold at least one brep, or the
        // index lookup throws.
        int index = 0;
        DataTree<Curve> contourLine = new DataTree<Curve>();
        for (double z = bb.Min.Z; z <= bb.Max.Z; z += thickness)
        {
            var currentPlane = new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
            var curves = Brep.CreateContourCurves(srf.AllData()[0], currentPlane);
            if (curves != null && curves.Length > 0)
            {
                var path = new GH_Path(index);
                contourLine.AddRange(curves, path);
                index++;
            }
        }
        DataTree<Curve> cn = new DataTree<Curve>();
        int offsetIndex = 0;
        // Skip(1) drops the lowest level that produced curves, and the remaining branches are
        // renumbered from {0}.
        foreach (var path in contourLine.Paths.Skip(1))
        {
            var branchCurves = contourLine.Branch(path);
            cn.AddRange(branchCurves, new GH_Path(offsetIndex));
            offsetIndex++;
        }
        return cn;
    }

    /// <summary>轮廓 ∩ 体素 / 楼板。</summary>
    internal static DataTree<Brep> Contour_SpliteByBuildings(DataTree<Curve> contour, DataTree<Brep> buildings, Action<int> reportProgress = null)
    {
        // 轮廓曲线转为楼板
        DataTree<Brep> floors = LineToBrep(contour);
        // 将 buildings 展平为列表，便于后续逐个拆分
        List<Brep> voxels = new List<Brep>();
        // Buildings are flattened into one list so every floor is tested against all of them
        // regardless of branch.
        foreach (var path in buildings.Paths)
        {
            voxels.AddRange(buildings.Branch(path));
        }
        DataTree<Brep> results = new DataTree<Brep>();
        int totalFloorPaths = floors.Paths.Count;
        int processedPaths = 0;
        foreach (var path in floors.Paths)
        {
            var floorBreps = floors.Branch(path);
            for (int i = 0; i < floorBreps.Count; i++)
            {
                var floor = floorBreps[i];
                if (floor is null) continue;
                BoundingBox floorBB = floor.GetBoundingBox(false);
                List<Brep> interVoxels = new List<Brep>();
                foreach (var voxel in voxels)
                {
                    if (voxel is null) continue;
                    BoundingBox voxelBB = voxel.GetBoundingBox(false);
                    // Only voxels whose bounding box overlaps the floor's box become cutters,
                    // which keeps each Split limited to nearby buildings.
                    var inter = BoundingBox.Intersection(floorBB, voxelBB);
                    if (inter.IsValid)
                    {
                        interVoxels.Add(voxel);
                    }
                }
                // A floor that no voxel overlaps is passed through unchanged under its path.
                if (interVoxels.Count == 0)
                {
                    results.Add(floor, path);
                }
                else
                {
                    Brep[] splits = floor.Split(interVoxels, Tol());
                    // When splitting yields nothing, the whole floor is kept.
                    if (splits == null || splits.Length == 0)
                    {
                        results.Add(floor, path);
                    }
                    else
                    {
                        foreach (var frag in splits)
                        {
                            if (frag is null) continue;
                            Point3d testPt;
                            // A fragment with no test point cannot be classified and is kept.
                            if (!TryGetPointOnFace(frag, out testPt))
                            {
                                results.Add(frag, path);
                            }
                            else
                            {
                                bool isInside = false;
                                foreach (var v in interVoxels)
                                {
                                    // With strictlyIn true, a point within tolerance of the voxel
                                    // surface does not count as inside, so fragments lying against
                                    // a building stay.
                                    if (v is not null && v.IsPointInside(testPt, Tol(), true))
                                    {
                                        isInside = true;
                                        break;
                                    }
                                }
                                // Fragments are kept only when they are outside every overlapping
                                // voxel, so the result is the floor with building footprints
                                // removed.
                                if (!isInside)
                                {
                                    results.Add(frag, path);
                                }
                            }
                        }
                    }
                }
            }
            processedPaths++;
            if (totalFloorPaths > 0 && reportProgress != null)
            {
                // Progress is per floor branch: 3 of 4 branches done reports 75.
                reportProgress.Invoke(processedPaths * 100 / totalFloorPaths);
            }
        }
        return results;
    }

    /// <summary>在面域上取一点：优先取形心最近的内部点，否则取最近点。</summary>
    internal static bool TryGetPointOnFace(Brep brep, out Point3d pt)
    {
        pt = Point3d.Unset;
        // The area centroid serves as the probe point; when it cannot be computed, the
        // bounding-box center is used.
        var mass = AreaMassProperties.Compute(brep);
        Point3d center = mass != null ? mass.Centroid : brep.GetBoundingBox(false).Center;
        double bestDist = double.MaxValue;
        Point3d bestPt = Point3d.Unset;
        foreach (var face in brep.Faces)
        {
            double u, v;
            // The closest point is found on the face's underlying surface, and the trim test below
            // then decides whether it lies on the face itself.
            if (face.ClosestPoint(center, out u, out v))
            {
                Point3d cp = face.PointAt(u, v);
                // Returns at the first face whose closest point lies inside its trims, which need
                // not be the face nearest the center.
                if (face.IsPointOnFace(u, v) == PointFaceRelation.Interior)
                {
                    pt = cp;
                    return true;
                }
                double d = center.DistanceTo(cp);
                if (d < bestDist)
                {
                    bestDist = d;
                    bestPt = cp;
                }
            }
        }
        // The fallback point is the nearest surface point found and may lie outside its face's
        // trims; false comes only when no face yielded a closest point.
        if (bestPt.IsValid)
        {
            pt = bestPt;
            return true;
        }
        return false;
    }

    /// <summary>按板材尺寸（各减 40）用 X / Y 方向切割面拆分。</summary>
    internal static DataTree<Brep> SpliteUntilSizeIn(DataTree<Brep> input, double length, double width, Action<int> reportProgress = null)
    {
        // The union box of all input breps sets where the grid of cuts starts and ends.
        BoundingBox allBbox = BoundingBox.Empty;
        foreach (var path in input.Paths)
        {
            foreach (var brep in input.Branch(path))
            {
                if (brep is not null)
                {
                    allBbox.Union(brep.GetBoundingBox(false));
                }
            }
        }
        var diag = allBbox.Diagonal;
        // Each cutting surface spans plus and minus the box diagonal around its origin, sized from
        // the whole input.
        double planeHalfSize = diag.Length;
        List<Brep> cutters = new List<Brep>();
        // Each tile step is 40 units smaller than the sheet, giving a margin on every sheet; a
        // length or width of 40 or less gives a non-positive step, and no cut along that axis.
        double stepX = length - 40;
        double stepY = width - 40;
        // With Min.X 0, Max.X 2500 and length 1240 the step is 1200, giving cuts at X = 1200 and
        // 2400; the stepX > 0 condition keeps a non-positive step from looping.
        for (double x = allBbox.Min.X + stepX; stepX > 0 && x < allBbox.Max.X; x += stepX)
        {
            // A plane with an X-axis normal is a YZ plane, so it cuts across the X direction at
            // that x.
            Plane p = new Plane(new Point3d(x, 0, 0), Vector3d.XAxis);
            PlaneSurface ps = new PlaneSurface(
                p,
                new Interval(-planeHalfSize, planeHalfSize),
                new Interval(-planeHalfSize, planeHalfSize)
            );
            cutters.Add(ps.ToBrep());
        }

        for (double y = allBbox.Min.Y + stepY; stepY > 0 && y < allBbox.Max.Y; y += stepY)
        {
            Plane p = new Plane(new Point3d(0, y, 0), Vector3d.YAxis);
            PlaneSurface ps = new PlaneSurface(
                p,
                new Interval(-planeHalfSize, planeHalfSize),
                new Interval(-planeHalfSize, planeHalfSize)
            );
            cutters.Add(ps.ToBrep());
        }
        DataTree<Brep> results = new DataTree<Brep>();
        int totalTopLevel = input.Paths.Count;
        int processedTopLevel = 0;
        foreach (var path in input.Paths)
        {
            var breps = input.Branch(path);
            // Each piece of a split branch gets its own index, so pieces of different input
            // breps never share a path.
            int pieceIndex = 0;
            for (int i = 0; i < breps.Count; i++)
            {
                var inputBrep = breps[i];
                if (inputBrep is null) continue;
                // With no cutters, each brep is passed through under its path extended by its list
                // index i.
                if (cutters.Count == 0)
                {
                    var p = new GH_Path(path.Indices.Append(i).ToArray());
                    results.Add(inputBrep, p);
                    continue;
                }
                // All cutters are applied in one Split, so a brep crossing several grid lines
                // comes back as several pieces.
                var pieces = inputBrep.Split(cutters, Tol());
                if (pieces == null || pieces.Length == 0)
                {
                    // A brep that does not split keeps its shape but still takes the next piece
                    // index.
                    var p = new GH_Path(path.Indices.Append(pieceIndex++).ToArray());
                    results.Add(inputBrep, p);
                }
                else
                {
                    for (int j = 0; j < pieces.Length; j++)
                    {
                        var p = new GH_Path(path.Indices.Append(pieceIndex++).ToArray());
                        results.Add(pieces[j], p);
                    }
                }
            }
            processedTopLevel++;
            if (totalTopLevel > 0 && reportProgress != null)
            {
                // Progress is per input branch: 1 of 2 branches done reports 50.
                reportProgress.Invoke(processedTopLevel * 100 / totalTopLevel);
            }
        }
        return results;
    }

    /// <summary>与 <paramref name="spliteUntilSizeIn"/> 处于同一水平面（容差内）的轮廓投影。</summary>
    internal static DataTree<Curve> ProjectSameZcrv(DataTree<Brep> spliteUntilSizeIn, DataTree<Curve> contour)
    {
        DataTree<Curve> results = new DataTree<Curve>();
        Plane P = Plane.WorldXY;
        foreach (var path in spliteUntilSizeIn.Paths)
        {
            foreach (var brep in spliteUntilSizeIn.Branch(path))
            {
                var bb = brep.GetBoundingBox(true);
                // Both heights are rounded to three decimals before comparing, so 2.0004 and
                // 1.9996 both become 2.000 and match.
                double vCenZ = Math.Round(bb.Center.Z, 3);
                // Only P.Normal, the world Z axis, is used in the projection below; moving the
                // origin leaves it unchanged.
                P.Origin = new Point3d(0, 0, vCenZ);
                foreach (var cpath in contour.Paths)
                {
                    foreach (var curve in contour.Branch(cpath))
                    {
                        if (curve == null) continue;
                        // The curve's height is read at the middle of its parameter domain, which
                        // for a horizontal contour equals its Z everywhere.
                        double cCenZ = Math.Round(curve.PointAt(curve.Domain.Mid).Z, 3);
                        if (Math.Abs(vCenZ - cCenZ) <= Tol())
                        {
                            // Curves are projected along Z onto the piece and gathered under the
                            // piece's path, so one branch can collect curves from many contours.
                            var crvs = Curve.ProjectToBrep(curve, brep, P.Normal, Tol());
                            if (crvs != null)
                            {
                                results.AddRange(crvs, path);
                            }
                        }
                    }
                }
            }
        }
        return results;
    }

    /// <summary>建筑体底面轮廓向其下方最近一层切块的投影。</summary>
    internal static DataTree<Curve> ProjectBuildings(DataTree<Brep> spliteUntilSizeIn, DataTree<Brep> sc_building)
    {
        DataTree<Curve> results = new DataTree<Curve>();
        List<Curve> allBuildingEdgeCurves = new List<Curve>();
        var buildings = sc_building.AllData();
        foreach (var brep in buildings)
        {
            if (brep is null) continue;
            // The lowest vertex height marks the building's base.
            double minZ = brep.Vertices.Min(v => v.Location.Z);
            foreach (var face in brep.Faces)
            {
                var bbox = face.GetBoundingBox(false);
                double faceCenterZ = bbox.Center.Z;
                // Faces whose box center lies within tolerance of the base height are taken as
                // bottom faces; faces whose center sits higher are skipped.
                if (Math.Abs(faceCenterZ - minZ) <= Tol())
                {
                    // Every loop of a bottom face is used, outer boundary and holes alike.
                    foreach (var loop in face.Loops)
                    {
                        var crv = loop.To3dCurve();
                        allBuildingEdgeCurves.Add(crv);
                    }
                }
            }
        }
        var allCutterBreps = new List<(GH_Path Path, Brep Brep, double CenterZ)>();
        foreach (var path in spliteUntilSizeIn.Paths)
        {
            foreach (var brep in spliteUntilSizeIn.Branch(path))
            {
                if (brep == null) continue;
                // Each piece's height is the center of its bounding box, which the level search
                // below compares against.
                double cutterCenterZ = brep.GetBoundingBox(false).Center.Z;
                allCutterBreps.Add((path, brep, cutterCenterZ));
            }
        }

        foreach (var edgeCurve in allBuildingEdgeCurves)
        {
            double curveMidZ = edgeCurve.PointAt(edgeCurve.Domain.Mid).Z;
            // The target is the highest piece level at or below the curve's height plus tolerance:
            // with pieces at 0, 3 and 6 and a curve at 4.5, it is 3.
            double target = allCutterBreps
                    .Where(x => x.CenterZ <= curveMidZ + Tol())
                    .Select(x => x.CenterZ)
                    .DefaultIfEmpty(double.MinValue)
                    .Max();
            // A curve with no piece at or below it is skipped.
            if (target == double.MinValue) continue;
            var selectedBreps = allCutterBreps
                        .Where(x => Math.Abs(x.CenterZ - target) <= Tol());
            foreach (var (cutterPath, cutterBrep, cutterCZ) in selectedBreps)
            {
                var projectedLines = Curve.ProjectToBrep(
                    edgeCurve,
                    cutterBrep,
                    Vector3d.ZAxis,
                    Tol()
                );

                if (projectedLines != null)
                {
                    foreach (var line in projectedLines)
                    {
                        Point3d midPt = line.PointAt(line.Domain.Mid);
                        // Only the first face of the piece is checked; projected segments whose
                        // midpoint falls outside that face's trims are dropped.
                        var face = cutterBrep.Faces[0];
                        face.ClosestPoint(midPt, out double u, out double v);
                        if (face.IsPointOnFace(u, v) == PointFaceRelation.Interior)
                        {
                            results.Add(line, cutterPath);
                        }

                    }
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Returns the index of the longest edge; on ties the earlier index stays, and a brep with no
    /// edges gives 0.
    /// </summary>
    internal static int LongestEdgeIndex(Brep brep)
    {
        var edges = brep.Edges;
        int longestIdx = 0;
        double maxLen = -1.0;
        for (int i = 0; i < edges.Count; i++)
        {
            double len = edges[i].GetLength();
            if (len > maxLen)
            {
                maxLen = len;
                longestIdx = i;
            }
        }
        return longestIdx;
    }

    /// <summary>
    /// Reduces a slab to its outline corner points, their average as a center, and a unit
    /// horizontal direction taken from the longest straight side.
    /// </summary>
    internal static (Point3d Centroid, Vector3d DominantAxisXY, Point3d[] OutlinePts) SlabOutlineFeatures(Brep brep)
    {
        // Naked edges are joined, and the longest joined curve is taken as the outer outline.
        var allEdges = brep.DuplicateEdgeCurves(true);
        var connected = Curve.JoinCurves(allEdges, Tol());
        var outline = connected.OrderByDescending(c => c.GetLength()).FirstOrDefault();
        var pts = new List<Point3d>();
        Vector3d bestDir = Vector3d.XAxis;
        double bestLen = -1.0;

        if (outline != null && outline.TryGetPolyline(out var poly) && poly.Count > 1)
        {
            // The loop stops before the last vertex, which on a closed polyline repeats the first,
            // so each corner is counted once.
            for (int i = 0; i < poly.Count - 1; i++)
            {
                pts.Add(poly[i]);
                Vector3d dir = poly[i + 1] - poly[i];
                double len = dir.Length;
                if (len > bestLen)
                {
                    bestLen = len;
                    bestDir = dir;
                }
            }
        }
        else if (outline != null)
        {
            // For a non-polyline outline each segment adds its start point, and only straight
            // segments can set the direction.
            foreach (var seg in outline.DuplicateSegments())
            {
                pts.Add(seg.PointAtStart);
                if (seg.IsLinear(Tol()))
                {
                    double len = seg.GetLength();
                    if (len > bestLen)
                    {
                        bestLen = len;
                        bestDir = seg.PointAtEnd - seg.PointAtStart;
                    }
                }
            }
        }
        // The center is the plain average of the corner points, not an area centroid: corners
        // (0,0), (2,0), (2,2), (0,2) give (1,1).
        Point3d c = Point3d.Origin;
        foreach (var p in pts) c += p;
        if (pts.Count > 0) c /= pts.Count;
        // The vertical component is dropped; if nothing remains, Unitize fails and the X axis is
        // used.
        bestDir.Z = 0;
        if (!bestDir.Unitize()) bestDir = Vector3d.XAxis;
        return (c, bestDir, pts.ToArray());
    }

    internal static Transform RigidMatchBrep(Brep from, Brep to)
    {
        var (fCentroid, fAxis, fPts) = SlabOutlineFeatures(from);
        var (tCentroid, tAxis, tPts) = SlabOutlineFeatures(to);
        var translation = Transform.Translation(tCentroid - fCentroid);
        // The signed angle in the world XY plane turns the source's main direction onto the
        // target's.
        double baseAngle = Vector3d.VectorAngle(fAxis, tAxis, Plane.WorldXY);
        Transform bestXf = translation;
        double bestScore = double.MaxValue;
        // A side direction can point either way, so both the angle and the angle plus π are
        // scored, and the lower error wins.
        foreach (var angle in new[] { baseAngle, baseAngle + Math.PI })
        {
            // Applies the translation first, then rotates about the target center, so the two
            // centers already coincide.
            Transform rot = Transform.Rotation(angle, Vector3d.ZAxis, tCentroid) * translation;
            double score = OutlineRegistrationError(fPts, rot, tPts);
            // When both scores stay at double.MaxValue, as with empty point sets, only the
            // translation is returned.
            if (score < bestScore)
            {
                bestScore = score;
                bestXf = rot;
            }
        }
        return bestXf;
    }

    /// <summary>
    /// Sums, over the moved source points, each one's distance to its nearest target point, in one
    /// direction only; source points at distances 0, 1 and 2 score 3, and empty input scores
    /// double.MaxValue.
    /// </summary>
    private static double OutlineRegistrationError(Point3d[] fromPts, Transform xf, Point3d[] toPts)
    {
        if (fromPts.Length == 0 || toPts.Length == 0) return double.MaxValue;
        double total = 0.0;
        foreach (var p in fromPts)
        {
            var q = p;
            q.Transform(xf);
            double best = double.MaxValue;
            foreach (var t in toPts)
            {
                double d = q.DistanceTo(t);
                if (d < best) best = d;
            }
            total += best;
        }
        return total;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino;


namespace CyneDor
{
    static partial class SharedMethods
    {
        /// <summary>
        /// Unit-aware tolerance used as the length threshold for all geometric
        /// comparisons (point coincidence, planarity, rib visibility).
        /// The document's ModelAbsoluteTolerance is expressed in document units.
        /// When the document is not in millimeters the value is converted to
        /// millimeters and clamped to [0.001 mm, 0.01 mm]; otherwise the raw
        /// document tolerance is used.
        /// Call <see cref="ReadDocUnits"/> at the start of every operation.
        /// </summary>
        internal static double Tol()
        {
            // Work entirely in millimeters so the algorithm keeps consistent
            // behavior regardless of the document's unit system.
            double toleranceInDocUnits = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // For example, 0.001 m becomes 1 mm and is clamped to 0.01; 0.0001 cm becomes 0.001 mm
            // and is kept.
            if (NeedsUnitConversion()) return Math.Min(Math.Max(toleranceInDocUnits * UnitToMm, 0.001), 0.01);
            return toleranceInDocUnits;
        }

        /// <summary>
        /// Raw document tolerance in document units (kept for callers that have
        /// already converted particular values via <see cref="UnitToMm"/>).
        /// </summary>
        internal static double DocTol()
        {
            return RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        }

        /// <summary>
        /// Resolves the scale factor from the document's model unit system to
        /// millimeters (the internal working unit of the algorithm) and writes a
        /// single command-history notice when a conversion is applied.
        /// The factor is stored in <see cref="UnitToMm"/> and consumed by
        /// <see cref="Tol"/> so that results are calculated in millimetres and
        /// then converted back to the source document unit at output time.
        /// </summary>
        internal static double ReadDocUnits()
        {
            double scale = 1.0;
            var doc = RhinoDoc.ActiveDoc;
            if (doc != null)
            {
                scale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
            }

            // Checking !(scale > 0.0) also rejects NaN, zero and negative factors, falling back to
            // no conversion.
            if (!(scale > 0.0) || double.IsInfinity(scale)) scale = 1.0;
            UnitToMm = scale;

            // When doc is null, scale stays 1.0 and this branch is skipped, so doc is not read
            // while null.
            if (NeedsUnitConversion())
            {
                RhinoApp.WriteLine($"LaserFish: Model units are {doc.ModelUnitSystem} - converted to millimeters (x{scale:0.####}). Results are placed back in {doc.ModelUnitSystem}.");
            }

            return scale;
        }

        /// <summary>
        /// Resets the unit conversion state. Call at the end of each operation.
        /// </summary>
        internal static void ResetDocUnits()
        {
            UnitToMm = 1.0;
        }

        private static bool NeedsUnitConversion()
        {
            // An epsilon comparison keeps floating-point noise in the factor from triggering a
            // conversion.
            return Math.Abs(UnitToMm - 1.0) > 1e-9;
        }

        /// <summary>
        /// Transform that converts model geometry expressed in millimetres (=
        /// the internal working unit) back into the source document's unit
        /// system at output time.
        /// </summary>
        private static Transform ToDocUnits()
        {
            // With a document in metres UnitToMm is 1000, so 5000 mm maps back to 5 m.
            return Transform.Scale(Point3d.Origin, 1.0 / UnitToMm);
        }

        //Convert outline curves into planar breps
        internal static DataTree<Brep> LineToBrep(DataTree<Curve> input)
        {
            var result = new DataTree<Brep>();

            for (int i = 0; i < input.BranchCount; i++)
            {
                var path = input.Paths[i];

                // All curves of a branch go into one call, so an inner outline in the same branch
                // can end up as a hole in the outer surface. A null result leaves that path out of
                // the output.
                Brep[] breps = Brep.CreatePlanarBreps(input.Branches[i], Tol());

                if (breps != null) result.AddRange(breps, path);
            }

            return result;

        }


        //Split connected outline curve at their intersection
        internal static DataTree<Curve> SpliteOverlappedCrv(DataTree<Curve> input)
        {
            DataTree<Curve> result = new DataTree<Curve>();

            foreach (var path in input.Paths)
            {
                // The branch is copied so the inner loop iterates a stable list.
                var curves = new List<Curve>(input.Branch(path));

                foreach (var crv in curves)
                {
                    var splitT = new List<double>();

                    // Compare against each other curve in the same branch
                    foreach (var otherCrv in curves)
                    {
                        // Curves are compared by reference, so each curve is only tested against
                        // other curve objects.
                        if (crv == otherCrv) continue;

                        // Test the start and end points of the other curve against
                        // this curve to find overlaps/intersections.
                        foreach (var pt in new[] { otherCrv.PointAtStart, otherCrv.PointAtEnd })
                        {
                            
                            // With Tol as the maximum distance, ClosestPoint returns false for
                            // endpoints farther away than that.
                            if (crv.ClosestPoint(pt, out var t, Tol()))
                            {
                                //if the point is too near from the closet point on the curve, record the split location.
                                if (crv.PointAt(t).DistanceTo(pt) < Tol())
                                {
                                    splitT.Add(t);
                                }

                            }
                        }
                    }

                    if (splitT.Count > 0)
                    {
                        // Sort split locations so crv.Split returns segments in order
                        splitT.Sort();
                        // An empty or null split result keeps the whole curve.
                        var pieces = crv.Split(splitT);
                        // If no splitting happened (e.g., exact endpoint overlaps),
                        // keep the original curve.
                        if (pieces != null && pieces.Length > 0)
                        {
                            result.AddRange(pieces, path);
                        }
                        else
                        {
                            result.Add(crv, path);
                        }
                    }
                    else
                    {
                        // Curves that no other endpoint touches pass through unchanged.
                        result.Add(crv, path);
                    }
                }
            }

            return result;
        }


        //check whether "cutLine" overlaps any edge of the loop *away from* the
        //concave vertex (concaveIndex) and target vertex (targetIndex). An overlap
        //with a non-adjacent edge means the cut risks crossing the loop boundary.
        internal static bool IsCrvClear(Polyline pl, LineCurve cutLine, int concaveIndex, int targetIndex)
        {
            Line cut = new Line(cutLine.PointAtStart, cutLine.PointAtEnd);
            // A closed polyline repeats its first point at the end, so n is the edge count. For i
            // = n - 1 the modulo wraps j to 0.
            int n = pl.Count - 1;

            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;

                //skip the two edges that legitimately share the concave/target vertex
                if (i == concaveIndex || j == concaveIndex || i == targetIndex || j == targetIndex) continue;

                Line seg = new Line(pl[i], pl[j]);

                //only a true crossing (strictly inside both edges) counts as an overlap
                if (Rhino.Geometry.Intersect.Intersection.LineLine(cut, seg, out double tCut, out double tSeg, Tol(), false))
                {
                    // Both parameters are normalized to the finite lines, so touches at either end
                    // are ignored and only a crossing strictly inside both the cut and the edge
                    // makes this return false. No crossing at all returns true.
                    if (tCut > Tol() && tCut < 1 - Tol() && tSeg > Tol() && tSeg < 1 - Tol()) return false;
                }
            }

            return true;
        }


        //check whether cutline is outside the volume
        internal static bool IsCrvOutside(Brep srf, Curve cutLine)
        {
            // A missing surface or cut counts as outside, so the callers reject the cut.
            if (srf == null || cutLine == null) return true;

            //check whether the midpoint of the cutLine is inside the vol
            Point3d mid = cutLine.PointAtNormalizedLength(0.5);
            // Only the midpoint is tested. For a planar brep, a distance above Tol means the
            // midpoint falls in a hole or beyond the outline.
            Point3d cls = srf.ClosestPoint(mid);

            
            if (mid.DistanceTo(cls) > Tol()) return true;
            else return false;
        }


        //get all concave points
        internal static (DataTree<Point3d> pts, DataTree<(Point3d pt, int index,int count, Polyline pl)>info) Concave(DataTree<Curve> input) 
        {
            DataTree<Point3d> result = new DataTree<Point3d>();
            DataTree<(Point3d pt, int index, int count, Polyline pl)> info = new DataTree<(Point3d pt, int index, int count, Polyline pl)>();


            // Null input gives two empty trees.
            if (input == null) return (result, info); ;

            for (int i = 0; i < input.BranchCount; i++)
            {
                var path = input.Paths[i];
                // Curves that are not polylines are skipped silently.
                foreach (Curve crv in input.Branches[i])
                    if (crv.TryGetPolyline(out Polyline pl))
                    {
                        // The repeated closing point is excluded from the vertex count.
                        int count = pl.Count - 1;

                        for (int j = 0; j < count; j++)
                        {
                            // This wraps the neighbours: with count 4, j = 0 uses a = 3 and b = 1.
                            int a = j == 0 ? count - 1 : j - 1;
                            int b = j == count - 1 ? 0 : j + 1;

                            //ensure vectors build a left-turn
                            Vector3d v0 = pl[j] - pl[a];
                            Vector3d v1 = pl[b] - pl[j];
                            v0.Unitize(); v1.Unitize();

                            //get the cross product
                            if (Vector3d.CrossProduct(v0, v1).Z < 0)
                            {
                                result.Add(pl[j], path); //get pt
                                info.Add((pl[j], j, count, pl), path); //get info including: pos as the pt present, j as pos, count as the number of vertices in the curve, pl as the polyline


                            }

                        }
                    }
            }

            return (result, info);
        }

        //get all convex points
        internal static (DataTree<Point3d> pts, DataTree<(Point3d pt, int index, int count, Polyline pl)> info) Convex(DataTree<Curve> input)
        {

            DataTree<Point3d> convexPts = new DataTree<Point3d>();
            DataTree<(Point3d pt, int index, int count, Polyline pl)> convexInfo = new DataTree<(Point3d pt, int index, int count ,Polyline pl)>();

            if (input == null) return (convexPts, convexInfo);

            for (int i = 0; i < input.BranchCount; i++)
            {
                GH_Path currentBranch = input.Paths[i];

                foreach (Curve crv in input.Branches[i])
                {

                    if (crv != null && crv.TryGetPolyline(out Polyline pl))
                    {

                        int count = pl.Count - 1;

                        for (int j = 0; j < count; j++)
                        {

                            int a = j == 0 ? count - 1 : j - 1;
                            int b = j == count - 1 ? 0 : j + 1;

                            Vector3d v0 = pl[j] - pl[a];
                            Vector3d v1 = pl[b] - pl[j];
                            v0.Unitize(); v1.Unitize();


                            if (Vector3d.CrossProduct(v0, v1).Z > 0)
                            {
                                convexPts.Add(pl[j], currentBranch);
                                convexInfo.Add((pl[j], j, count, pl), currentBranch);
                            }
                        }


                    }

                }
            }

            return (convexPts, convexInfo);


        }


        //Collect every vertex of the loop curves and remember the loop.
        //Used for links/pins whose "target" is any rib point (not only concave pts).
        internal static (DataTree<Point3d> pts, List<(GH_Path branch, Point3d pt, int index, int count, Polyline pl)> info) EveryPt(DataTree<Curve> input)
        {
            var result = new DataTree<Point3d>();
            var info = new List<(GH_Path, Point3d, int, int, Polyline)>();

            foreach (var path in input.Paths)
            {
                foreach (Curve crv in input.Branch(path))
                {
                    // Non-polyline curves contribute no vertices.
                    if (!crv.TryGetPolyline(out Polyline pl)) continue;

                    int count = pl.Count - 1;

                    for (int j = 0; j < count; j++)
                    {
                        var pt = pl[j];
                        result.Add(pt, path);
                        // Each entry keeps its path and loop so cut targets can be filtered per
                        // branch and per loop.
                        info.Add((path, pt, j, count, pl));
                    }
                }
            }

            return (result, info);
        }


        //Convert Srf into curves
        internal static DataTree<Curve> BrepToLine(DataTree<Brep> input)
        {
            DataTree<Curve> result = new DataTree<Curve>();

            foreach (var path in input.Paths)
            {
                var breps = input.Branch(path);

                for (int i = 0; i < breps.Count; i++)
                {
                    // Joining the edges gives the outer loop and each hole as separate closed
                    // curves.
                    Curve[] outline = Curve.JoinCurves(breps[i].DuplicateEdgeCurves(), Tol()); //get all the curves, the tolerance might need to be adjusted


                    foreach (Curve crv in outline)
                    {
                        if (crv != null)
                        {
                            if (CleanOutlineCurve(crv, out Curve cleanedCrv))
                            {
                                result.Add(cleanedCrv, path);
                            }
                            else
                            {
                                // When cleaning fails, the joined curve is kept as it is.
                                result.Add(crv, path);
                            }
                        }
                    }
                }
            }

            return result;

        }


        /// <summary>
        /// Collects the concave points of the outer outlines and the convex points
        /// of the inner outlines, computes the first valid cut from each of them and
        /// returns the cut lines together with every outline vertex and the
        /// concave/convex start points.
        /// </summary>
        internal static (DataTree<Curve> firstCut, DataTree<Point3d> everyPts, DataTree<Point3d> startPts) MakeCutlines(DataTree<Curve> Out, DataTree<Curve> In)
        {
            DataTree<(Point3d pt, int index, int count, Polyline pl)> ptsInfos = new();
            var info = new List<(GH_Path branch, Point3d pt, int index, int count, Polyline crv)>();

            var everyPts = new DataTree<Point3d>();
            var concavePts = new DataTree<Point3d>();


            var concaveData = Concave(Out);
            var convexData = Convex(In);

            concavePts.MergeTree(concaveData.pts);
            // Inner outlines contribute their convex corners, because a corner that is convex on a
            // hole loop points into the material of the shape.
            concavePts.MergeTree(convexData.pts);


            ptsInfos.MergeTree(concaveData.info);
            ptsInfos.MergeTree(convexData.info);

            DataTree<Curve> originalCrvs = new DataTree<Curve>();
            // Outer and inner outlines share paths, so each path gives one surface with its holes
            // and one vertex pool.
            originalCrvs.MergeTree(Out);
            originalCrvs.MergeTree(In);



            var everyData = EveryPt(originalCrvs);
            everyPts.MergeTree(everyData.pts);

            info.AddRange(everyData.info);

            //Convert Outline curves to srfs
            DataTree<Brep> srf = LineToBrep(originalCrvs);

            //Compute all the cuts and return the first cut from concaves.
            var result = MadeCutWithPts_info(ptsInfos, info, srf);

            //Collect the cut curves into a plain curve tree with the same paths

            DataTree<Curve> firstCut = new DataTree<Curve>();


            foreach (var path in result.Paths)
            {
                foreach (var value in result.Branch(path))
                {
                    // The index stored with each cut is dropped; only the curves are kept under
                    // the same path.
                    firstCut.Add(value.Item2, path);
                }
            }

            // The second item holds every outline vertex and the third the concave/convex cut
            // start points.
            return (firstCut, everyPts, concavePts);

        }


        internal static DataTree<(int index, Curve crv)> MadeCutWithPts_info(
            DataTree<(Point3d pt, int index, int count, Polyline pl)> StartPt_info,
            List<(GH_Path branch, Point3d pt, int index, int count, Polyline crv)> everyPts_info,
            DataTree<Brep> Srf)
        {
            var result = new DataTree<(int, Curve)>();

            for (int i = 0; i < StartPt_info.BranchCount; i++)
            {
                var path = StartPt_info.Paths[i];
                var starts = StartPt_info.Branches[i];

                foreach (var start in starts)
                {
                    Point3d pt = start.pt;
                    int concaveIndex = start.index;

                    // gather all candidate targets across all curves (contour + holes)
                    var candidates = new List<(Point3d target, double distSq)>();

                    foreach (var every in everyPts_info)
                    {
                        var branch = every.branch;
                        var target = every.pt;
                        int targetIndex = every.index;
                        int count = every.count;
                        Polyline pl = every.crv;

                        // Targets are only taken from the start's own branch, that is, its own
                        // shape.
                        if (!branch.Equals(path)) continue;
                        // A target coinciding with the start would give a zero-length cut.
                        if (pt.DistanceTo(target) <= Tol()) continue;

                        int dirIndex = pl.IndexOf(pt);
                        // Only when the start lies on the target's own loop: targets within two
                        // vertices of it either way are skipped. With count 10, start index 1 and
                        // target 9, d is 8 and count - d is 2, so the target is dropped.
                        if (dirIndex >= 0)
                        {
                            int d = Math.Abs(dirIndex - targetIndex);

                            int sepIndex = Math.Min(d, count - d);
                            if (sepIndex <= 2) continue;
                        }

                        // Squared distance keeps the same order as true distance without a square
                        // root.
                        double distSq = pt.DistanceToSquared(target);


                        candidates.Add((target, distSq));
                    }

                    // sort by squared distance ascending (nearest first) so we only compute
                    // true distances for a handful of candidates instead of all of them
                    candidates.Sort((a, b) => a.distSq.CompareTo(b.distSq));

                    // walk candidates nearest -> farthest, grouping ties at the same
                    // (squared) distance. Every valid cut of the nearest group that
                    // yields at least one valid cut is kept.
                    bool foundFirstCut = false;
                    int idx = 0;
                    while (idx < candidates.Count && !foundFirstCut)
                    {
                        // current group = all candidates with the same (squared) distance
                        double currentDist = candidates[idx].distSq;
                        var group = new List<Point3d>();
                        // Candidates whose squared distance lies within Tol of the group's first
                        // entry are treated as ties.
                        while (idx < candidates.Count && Math.Abs(candidates[idx].distSq - currentDist) <= Tol())
                        {
                            group.Add(candidates[idx].target); idx++;
                        }

                        Curve acceptedCut = null;
                        foreach (var cand in group)
                        {
                            var cut = new LineCurve(pt, cand);

                            //validate against the breps of this branch: the cut must lie inside one of them
                            if (IsCrvClear(start.pl, cut, concaveIndex, start.count) &&
                                Srf.PathExists(path) && Srf.Branch(path).Any(b => !IsCrvOutside(b, cut)))
                            {
                                result.Add((concaveIndex, cut), path);
                                acceptedCut = cut;
                            }
                        }

                        // Every valid cut in the tied group is kept. The walk stops at the first
                        // group that yields at least one.
                        if (acceptedCut != null) foundFirstCut = true;
                    }
                }
            }
            return result;
        }


        //collect, for every start pt, the closest point on each segment of the outline of its branch
        internal static List<(GH_Path branch, Point3d startPt, Point3d targetPt)> ClosestPtOnPoly(DataTree<(Point3d pt, int index, int count, Polyline pl)> StartPt_info, DataTree<Curve> outline)
        {
            var result = new List<(GH_Path, Point3d, Point3d)>();

            foreach (var path in StartPt_info.Paths)
            {
                if (!outline.PathExists(path)) continue;

                var segments = new List<Curve>();
                foreach (Curve crv in outline.Branch(path))
                {
                    if (crv != null) segments.AddRange(crv.DuplicateSegments());
                }

                foreach (var start in StartPt_info.Branch(path))
                {
                    Point3d pt = start.pt;

                    foreach (var seg in segments)
                    {
                        if (seg.ClosestPoint(pt, out double t))
                        {
                            Point3d cls = seg.PointAt(t);

                            //skip the segments the start pt lies on
                            if (pt.DistanceTo(cls) > Tol()) result.Add((path, start.pt, cls));
                        }
                    }
                }
            }

            return result;
        }


        //generate cutline from pt to the next intersection of either cur or neighouring curve.
        internal static DataTree<(int index, List<Curve>)> Cutlines_new(DataTree<(Point3d pt, int index, int count, Polyline pl)> StartPt_info, List<(GH_Path branch, Point3d startPt, Point3d targetPt)> closetPts_info, DataTree<Brep> srf)
        {
            var result = new DataTree<(int, List<Curve>)>();

            for (int i = 0; i < StartPt_info.BranchCount; i++)
            {
                var path = StartPt_info.Paths[i];
                var starts = StartPt_info.Branches[i];

                foreach (var start in starts)
                {
                    var curr = start.pt;
                    var concaveIndex = start.index;
                    var count = start.count;
                    var crv = start.pl;
                    // compute closest only against closestPts belonging to this start (same branch and same pt)
                    var closest = closetPts_info
                        .Where(x => x.branch.Equals(path) && x.startPt.DistanceTo(curr) <= Tol())
                        .Select(x => x.targetPt)
                        .ToList();

                    // A start with no closest points produces no entry.
                    if (closest.Count == 0) continue;

                    //setup Linear sementation
                    var lines = new List<Line>();
                    // The four edges around the start vertex i run from i-2 to i+2. Adding count
                    // before the modulo keeps negative offsets valid: with count 6 and index 0,
                    // ptA is 4, 5, 0, 1 and ptB is 5, 0, 1, 2.
                    for (int j = -2; j <= 1; j++)
                    {
                        // normalize negative / wrapped indices before calling crv[index]
                        int ptA = (concaveIndex + j + count) % count;
                        int ptB = (concaveIndex + j + 1 + count) % count;
                        lines.Add(new Line(crv[ptA], crv[ptB]));
                    }

                    //sort the distance between curr and close pt
                    var sortList = new List<(Point3d pt, double dist)>();

                    foreach (var ptt in closest)
                    {
                        // consider all points, but skip any that lie exactly on a target line
                        bool onLine = false;
                        foreach (var l in lines)
                        {
                            // Passing true limits the test to the finite edge. Targets on the four
                            // neighbouring edges are dropped.
                            if (l.ClosestPoint(ptt, true).DistanceTo(ptt) <= Tol())
                            {
                                onLine = true;
                                break; // no need to check other lines
                            }
                        }

                        if (!onLine)
                            sortList.Add((ptt, curr.DistanceToSquared(ptt)));
                    }

                    sortList.Sort((a, b) => a.dist.CompareTo(b.dist));

                    // walk candidates nearest -> farthest, grouping ties at the same
                    // (squared) distance. While these is ambiguity, continue.
                    bool cutFound = false;
                    int idx = 0;
                    while (idx < sortList.Count && !cutFound)
                    {
                        double currentDist = sortList[idx].dist;
                        var group = new List<Point3d>();
                        while (idx < sortList.Count && Math.Abs(sortList[idx].dist - currentDist) <= Tol())
                        { group.Add(sortList[idx].pt); idx++; }

                        var acceptedCuts = new List<Curve>();
                        foreach (var pn in group)
                        {
                            var cut = new LineCurve(curr, pn);

                            //validate against every brep of this branch, NOT [0]
                            //both fragmented breps share this exact edge, so checking
                            //only [0] would wrongly keep the line of sight that lies on both
                            if (IsCrvClear(crv, cut, concaveIndex, count) &&
                                srf.PathExists(path))
                            {
                                bool inside = false;
                                // A cut is kept as soon as its midpoint lies on any brep of the
                                // branch.
                                foreach (var brep in srf.Branch(path))
                                {
                                    if (!IsCrvOutside(brep, cut))
                                    {
                                        inside = true;
                                        break;
                                    }
                                }
                                if (inside)
                                    acceptedCuts.Add(cut);
                            }
                        }

                        // Each start adds at most one entry, holding every accepted cut of the
                        // nearest valid tie group. A start with no valid group adds nothing.
                        if (acceptedCuts.Count > 0)
                        {
                            result.Add((concaveIndex, acceptedCuts), path);
                            cutFound = true;
                        }
                    }
                }
            }
            return result;
        }
    }
}

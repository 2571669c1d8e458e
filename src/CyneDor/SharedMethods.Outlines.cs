/*
 * Prepares Brep geometry for plan work. ScaleAndMove scales eleven Brep trees about the world
 * origin and shifts them together so that their joint bounding box starts at the origin.
 * BrepOutline turns a Brep tree into flat outline curves for each branch path, then lifts those
 * curves to the height of the first input brep on the same path. SpliteCurve builds straight lines
 * between nearby corner and end points of outline curves, and IsCurveSrf cuts surfaces with a
 * curve tree and sorts the pieces by whether any edge is curved. Branch paths link the steps:
 * results keep the paths of their sources, and later steps look up the matching path in other
 * trees, so those paths must agree.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;
using Grasshopper.Kernel.Geometry.Voronoi;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        // method used to scale a list of DataTree and move it to the origin
        public static (DataTree<Brep> boundary, DataTree<Brep> outline, 
            DataTree<Brep> stair, DataTree<Brep> balcony, DataTree<Brep> wall, DataTree<Brep> window, 
            DataTree<Brep> slab1, DataTree<Brep> slab2, DataTree<Brep> slab3, DataTree<Brep> roof, DataTree<Brep> accessory,
            BoundingBox bb, DataTree<BoundingBox> bb_boundary, DataTree<BoundingBox> bb_outline, 
            DataTree<BoundingBox> bb_stair, DataTree<BoundingBox> bb_balcony, DataTree<BoundingBox> bb_wall, DataTree<BoundingBox> bb_window) 
            ScaleAndMove(DataTree<Brep> input_1, DataTree<Brep> input_2, DataTree<Brep> input_3, DataTree<Brep> input_4,
            DataTree<Brep> input_5, DataTree<Brep> input_window, DataTree<Brep> input_slab_1, DataTree<Brep> input_slab_2, DataTree<Brep> input_slab_3,
            DataTree<Brep> input_roof, DataTree<Brep> input_stair, double scale)
        {
            // function to scale a DataTree<Brep> based on a scale transformations
            DataTree<Brep> ScaleTree(DataTree<Brep> input, Transform tf)
            {
                // A null tree or a tree with no items gives a fresh empty tree, so callers never
                // get null. Branches that hold no breps are dropped even in a non-empty tree,
                // because output paths are only created by Add.
                if (input == null || input.DataCount == 0)
                    return new DataTree<Brep>();
                var output = new DataTree<Brep>();
                foreach (var path in input.Paths)
                {
                    foreach (var brep in input.Branch(path))
                    {
                        // Each brep is duplicated before the transform, so the caller's input
                        // trees keep their geometry. MoveTree can then change these copies in
                        // place.
                        var dup = brep.DuplicateBrep();
                        dup.Transform(tf);
                        output.Add(dup, path);
                    }
                }
                return output;
            }

            // function to move a DataTree<Brep> based on a translation transformation
            DataTree<Brep> MoveTree(DataTree<Brep> input, Transform tf)
            {
                // MoveTree transforms the breps it receives in place and returns a tree that holds
                // the same objects. Here it only ever receives the scaled duplicates.
                if (input == null || input.DataCount == 0)
                    return new DataTree<Brep>();

                var output = new DataTree<Brep>();
                foreach (var path in input.Paths)
                {
                    foreach (var brep in input.Branch(path))
                    {
                        brep.Transform(tf);
                        output.Add(brep, path);
                    }
                }
                return output;
            }

            // create tranformation matrix and scale all breps
            Transform scaleTransform = Transform.Scale(Point3d.Origin, scale);
            // Scaling is about the world origin, so positions scale with the geometry. For
            // example, scale 0.01 maps the point (1000, 500, 0) to (10, 5, 0).
            DataTree<Brep> scaledBoundary = ScaleTree(input_1, scaleTransform);
            DataTree<Brep> scaledOutline = ScaleTree(input_2, scaleTransform);
            DataTree<Brep> scaledStair = ScaleTree(input_3, scaleTransform);
            DataTree<Brep> scaledBalcony = ScaleTree(input_4, scaleTransform);
            DataTree<Brep> scaledWall = ScaleTree(input_5, scaleTransform);
            DataTree<Brep> scaledWindow = ScaleTree(input_window, scaleTransform);
            DataTree<Brep> scaledSlab1 = ScaleTree(input_slab_1, scaleTransform);
            DataTree<Brep> scaledSlab2 = ScaleTree(input_slab_2, scaleTransform);
            DataTree<Brep> scaledSlab3 = ScaleTree(input_slab_3, scaleTransform);
            DataTree<Brep> scaledRoof = ScaleTree(input_roof, scaleTransform);
            // Note the pairing: input_stair feeds the accessory result, while input_3 feeds the
            // stair result.
            DataTree<Brep> scaledAccessory = ScaleTree(input_stair, scaleTransform);

            // create function to calculate overall bounding box
            BoundingBox CalcBoundingBox(List<DataTree<Brep>> trees)
            {
                // The box starts as BoundingBox.Empty, and a union with an empty box gives the
                // other box. If every tree is empty, the result stays empty.
                var bb = BoundingBox.Empty;
                foreach (var tree in trees)
                {
                    if (tree == null || tree.DataCount == 0) continue;

                    foreach (var path in tree.Paths)
                    {
                        foreach (var brep in tree.Branch(path))
                        {
                            // GetBoundingBox(true) computes the tight box of the brep rather than
                            // the faster estimated one.
                            bb = BoundingBox.Union(bb, brep.GetBoundingBox(true));
                        }
                    }
                }
                return bb;
            }

            // function to calculate individual bounding boxes
            DataTree<BoundingBox> CalcIndividualBB(DataTree<Brep> tree)
            {
                if (tree == null || tree.DataCount == 0)
                    return new DataTree<BoundingBox>();

                // Each path gets one box that encloses every brep on that branch, rather than one
                // box per brep.
                var bbTree = new DataTree<BoundingBox>();
                foreach (var path in tree.Paths)
                {
                    var bb = BoundingBox.Empty;
                    foreach (var brep in tree.Branch(path))
                    {
                        bb = BoundingBox.Union(bb, brep.GetBoundingBox(true));
                    }
                    bbTree.Add(bb, path);
                }
                return bbTree;
            }

            // Calculate geometry overall bounding box
            var allTrees = new List<DataTree<Brep>>
            {
                scaledBoundary, scaledOutline, scaledStair, scaledBalcony, scaledWall, scaledWindow,
                scaledSlab1, scaledSlab2, scaledSlab3, scaledRoof, scaledAccessory
            };
            // The overall box is measured after scaling, so the shift below is in scaled units.
            var overallBB = CalcBoundingBox(allTrees);

            // move geometries based on bbox
            Transform moveTransform = Transform.Translation(Point3d.Origin - overallBB.Min);
            // The vector is origin minus the box's minimum corner. A minimum of (10, 5, -2) gives
            // a move of (-10, -5, 2). All eleven trees get the same move, so their relative
            // positions are kept.
            DataTree<Brep> movedBoundary = MoveTree(scaledBoundary, moveTransform);
            DataTree<Brep> movedOutline = MoveTree(scaledOutline, moveTransform);
            DataTree<Brep> movedStair = MoveTree(scaledStair, moveTransform);
            DataTree<Brep> movedBalcony = MoveTree(scaledBalcony, moveTransform);
            DataTree<Brep> movedWall = MoveTree(scaledWall, moveTransform);
            DataTree<Brep> movedWindow = MoveTree(scaledWindow, moveTransform);
            DataTree<Brep> movedSlab1 = MoveTree(scaledSlab1, moveTransform);
            DataTree<Brep> movedSlab2 = MoveTree(scaledSlab2, moveTransform);
            DataTree<Brep> movedSlab3 = MoveTree(scaledSlab3, moveTransform);
            DataTree<Brep> movedRoof = MoveTree(scaledRoof, moveTransform);
            DataTree<Brep> movedAccessory = MoveTree(scaledAccessory, moveTransform);

            // recalculate bbox
            var allMovedTrees = new List<DataTree<Brep>>
            {
                movedBoundary, movedOutline, movedStair, movedBalcony, movedWall, movedWindow,
                movedSlab1, movedSlab2, movedSlab3, movedRoof, movedAccessory
            };
            // The box is recomputed from the moved geometry. When any geometry exists, its Min
            // sits at the origin.
            var newOverallBB = CalcBoundingBox(allMovedTrees);

            // recalculate individual bbox
            var bbBoundary = CalcIndividualBB(movedBoundary);
            var bbOutline = CalcIndividualBB(movedOutline);
            var bbStair = CalcIndividualBB(movedStair);
            var bbBalcony = CalcIndividualBB(movedBalcony);
            var bbWall = CalcIndividualBB(movedWall);
            // Per-branch boxes are returned only for the first six trees; the slabs, roof and
            // accessory trees get none.
            var bbWindow = CalcIndividualBB(movedWindow);

            // The tuple order matches the declared names: eleven moved trees, then the overall
            // box, then the six per-branch box trees.
            return (movedBoundary, movedOutline, movedStair, movedBalcony, movedWall, movedWindow,
                movedSlab1, movedSlab2, movedSlab3, movedRoof, movedAccessory,
                newOverallBB,
                bbBoundary, bbOutline,
                bbStair, bbBalcony, bbWall, bbWindow);            
        }

        /// <summary>
        /// Builds plan outlines from the breps that AngleCalculation finds. Branches holding
        /// exactly two breps give the projected face loops of their lower brep. Other branches go
        /// through projection, splitting, deduplication, joining and conversion back to curves.
        /// Every curve is then moved to the Min.Z of the first input brep on the same path, or to
        /// its Max.Z when useMaxZ is true.
        /// </summary>
        internal static DataTree<Curve> BrepOutline(DataTree<Brep> input, bool useMaxZ = false)
        {
            // create empty data trees
            DataTree<Curve> outline = new DataTree<Curve>();
            DataTree<Brep> breps = new DataTree<Brep>();
            // calculate the angle of the brep and find extrusion breps
            breps.MergeTree(AngleCalculation(input).Item1);
            // AngleCalculation runs once for each of Item1 and Item3. MergeTree combines both
            // results by path, so one path can hold breps from both.
            breps.MergeTree(AngleCalculation(input).Item3);
            // create empty data trees
            DataTree<Curve> extrusionOutline = new DataTree<Curve>();
            DataTree<Brep> flippedBreps = new DataTree<Brep>();

            foreach (var path in breps.Paths)
            {
                var branchBreps = breps.Branch(path);
                // Exactly two breps take the extrusion route; a count of 1, or of 3 or more, goes
                // to flippedBreps. The sort uses the fast estimated box and reorders the list
                // inside breps. With Min.Z values of 0 and 3, the brep at 0 becomes item 0, and
                // only its faces are used.
                if (branchBreps.Count == 2)
                {
                    // sort breps based on lowest Z
                    branchBreps.Sort((a, b) => a.GetBoundingBox(false).Min.Z.CompareTo(b.GetBoundingBox(false).Min.Z));
                    // extract extrusion breps base curve and project to world XY
                    foreach (var face in branchBreps[0].Faces)
                    {
                        // Every loop of every face is taken, inner loops included, and each is
                        // flattened onto world XY.
                        foreach (var loop in face.Loops)
                        {
                            var crv = loop.To3dCurve();
                            if (crv != null)
                            {
                                var projectedCurve = Curve.ProjectToPlane(crv, Plane.WorldXY);
                                // When CleanOutlineCurve returns false, the plain projected curve
                                // is kept instead.
                                if (CleanOutlineCurve(projectedCurve, out Curve cleanedCurve))
                                    extrusionOutline.Add(cleanedCurve, path);
                                else
                                    extrusionOutline.Add(projectedCurve, path);
                            }
                        }
                    }
                }
                else
                {
                    // export breps that have one brep count for later
                    flippedBreps.AddRange(branchBreps, path);
                }
            }

            // split tree into upper brep and offset based on Z-coordenate of the boundingbox
            DataTree<Brep> upperBreps = UpperBranch(flippedBreps);
            // create empty data tree
            DataTree<Curve> naked = new DataTree<Curve>();
            // create empty data trees and curve variables
            
            foreach (var path in upperBreps.Paths)
            {
                // For each upper brep, all face loops are projected first and then joined with
                // Tol(), so loop pieces that meet within tolerance become longer curves.
                foreach (var brep in upperBreps.Branch(path))
                {
                    if (brep != null)
                    {   
                        var nakedLoops = new List<Curve>();
                        foreach (var face in brep.Faces)
                        {
                            foreach (var loop in face.Loops)
                            {
                                var crv = loop.To3dCurve();
                                if (crv != null)
                                {
                                    var projectedCurve = Curve.ProjectToPlane(crv, Plane.WorldXY);
                                    nakedLoops.Add(projectedCurve);
                                }
                            }
                        }
                        // join curves of the polygon face
                        var joinedCurves = Curve.JoinCurves(nakedLoops, Tol());
                        // Null branches are guarded here; if JoinCurves returns null, that brep
                        // adds nothing to naked.
                        if (joinedCurves != null)
                            naked.AddRange(joinedCurves, path);
                    }
                }
            }

            // find the curves that are flat
            DataTree<Curve> curveTree = new DataTree<Curve>();
            foreach (var path in naked.Paths)
            {
                foreach (var crv in naked.Branch(path))
                {
                    // For polyline curves, the out curve of CleanOutlineCurve is added whatever
                    // the method returns; non-polyline curves are added unchanged.
                    if (crv.TryGetPolyline(out Polyline _))
                    {
                        CleanOutlineCurve(crv, out Curve cleaned);
                        curveTree.Add(cleaned, path);
                    }
                    else
                    {
                        curveTree.Add(crv, path);
                    }
                }
            }
            // LineToBrep is given naked, not curveTree, so the cleaned curves are only used below
            // as splitting curves.
            DataTree<Brep> lineToBrep = LineToBrep(naked);

            DataTree<Brep> finalBreps = new DataTree<Brep>();
            // filter the breps that have crv offset == 0
            DataTree<Brep> loweredBreps = LowerBranch(lineToBrep);
            DataTree<Curve> lowerCurves = LowerBranch(curveTree);
            foreach (var path in loweredBreps.Paths)
            {
                foreach (var brep in loweredBreps.Branch(path))
                {    
                    // trim the lowered breps
                    List<Curve> splittingCurves = lowerCurves.PathExists(path) ? lowerCurves.Branch(path) : new List<Curve>();
                    // Each brep is split by the curves of its own path, or by none when that path
                    // is missing. A brep that nothing splits is kept whole.
                    Brep[] splitBreps = brep.Split(splittingCurves, Tol());
                    if (splitBreps != null && splitBreps.Length > 0)
                        finalBreps.AddRange(splitBreps, path);
                    else
                        finalBreps.Add(brep, path);
                }
            }

            // The second pass works on the split pieces: the upper branch of finalBreps is traced
            // again by naked edges.
            DataTree<Brep> upperNew = UpperBranch(finalBreps);
            // create empty data tree
            DataTree<Curve> nakedNew = new DataTree<Curve>();
            // create empty data trees and curve variables

            foreach (var path in upperNew.Paths)
            {
                var upperBranchBreps = upperNew.Branch(path);
                for (int i = 0; i < upperBranchBreps.Count; i++)
                {
                    var brep = upperBranchBreps[i];
                    if (brep != null)
                    {
                        // Both outer and inner naked edges are duplicated, meaning edges that
                        // belong to a single face, which form the boundary of each piece.
                        var nakedEdges = brep.DuplicateNakedEdgeCurves(true, true);

                        // join curves of the polygon face
                        if (nakedEdges != null && nakedEdges.Length > 0)
                        {
                            var joinedCurves = Curve.JoinCurves(nakedEdges, Tol());
                            if (joinedCurves != null && joinedCurves.Length > 0)
                            {
                                foreach (var crv in joinedCurves)
                                {
                                    if (crv.TryGetPolyline(out Polyline _))
                                    {
                                        CleanOutlineCurve(crv, out Curve cleaned);
                                        nakedNew.Add(cleaned, path);
                                    }
                                    else
                                    {
                                        nakedNew.Add(crv, path);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            DataTree<Brep> lineToBreps = LineToBrep(nakedNew);

            DataTree<Brep> cleanedBrep = new();
            DataTree<Brep> lowerBrepTree = LowerBranch(lineToBreps);
            foreach (var path in lowerBrepTree.Paths)
            {
                var lowerBranchBreps = lowerBrepTree.Branch(path);
                // filter breps so that the ones with the same vertices are not duplicated
                List<Brep> filteredBreps = new();
                foreach (var brep in lowerBranchBreps)
                {
                    if (brep != null)
                    { 
                        // Two breps count as duplicates when they have the same number of vertices
                        // and each new vertex lies within 100 times Tol() of some vertex already
                        // kept. For example, two squares whose corners differ only slightly are
                        // reduced to one. The test runs only within one path, so equal breps on
                        // different paths both remain.
                        var verts = brep.Vertices.Select(v => v.Location).ToList();
                        bool duplicate = filteredBreps.Any(existing =>
                        {
                            var existingVerts = existing.Vertices.Select(v => v.Location).ToList();
                            if (existingVerts.Count != verts.Count) return false;
                            return verts.All(v => existingVerts.Any(ev => ev.DistanceTo(v) < Tol() * 100));
                        });
                        if (!duplicate)
                            filteredBreps.Add(brep);
                    }
                }
                foreach (var brep in filteredBreps)
                {
                    cleanedBrep.Add(brep, path);
                }
                
            }

            DataTree<Brep> unifiedCleanedBreps = new DataTree<Brep>();

            foreach (var path in cleanedBrep.Paths)
            {
                var cleanedBranchBreps = cleanedBrep.Branch(path);
                // The breps that remain on each path are joined with Tol(); a null result adds
                // nothing for that path.
                var joinedBreps = Brep.JoinBreps(cleanedBranchBreps, Tol());
                if (joinedBreps != null)
                {
                    foreach (var brep in joinedBreps)
                    {
                        if (brep != null)
                        {
                            // create a copy and merge coplanar faces
                            var unified = brep.DuplicateBrep();
                            // Coplanar faces are merged on a copy, so the joined brep from
                            // JoinBreps is not changed.
                            unified.MergeCoplanarFaces(Tol());
                            unifiedCleanedBreps.Add(unified, path);
                        }
                    }
                }
            }
            // convert breps back to lines
            DataTree<Curve> outlineCrvs = BrepToLine(unifiedCleanedBreps);
            // merge both data trees
            outlineCrvs.MergeTree(extrusionOutline);
            // calculate bounding boxes
            DataTree<BoundingBox> bboxes = new DataTree<BoundingBox>();
            // Boxes are stored in input order for each path, so item 0 below is the first input
            // brep on that path.
            foreach (var path in input.Paths)
            {
                for (int i = 0; i < input.Branch(path).Count; i++)
                {
                    BoundingBox bbox = input.Branch(path)[i].GetBoundingBox(true);
                    bboxes.Add(bbox, path);
                }
            }

            // set height of lines based on bounding boxes
            foreach (var path in outlineCrvs.Paths)
            {
                // The height comes from the first input brep on the same path, so every path in
                // outlineCrvs, including those merged from extrusionOutline, needs at least one
                // brep there. For example, a first brep spanning z 3 to 6 gives a shift of 3, or 6
                // with useMaxZ.
                var zHeight = useMaxZ ? bboxes.Branch(path)[0].Max.Z : bboxes.Branch(path)[0].Min.Z;
                var translationMatrix = Transform.Translation(new Vector3d(0, 0, zHeight));
                for (int i = 0; i < outlineCrvs.Branch(path).Count; i++)
                {
                    Curve crv = outlineCrvs.Branch(path)[i];
                    // The curves were projected to z = 0, so this shift sets their absolute
                    // height. It mutates the curves held in outlineCrvs.
                    crv.Transform(translationMatrix);
                    // The same curve objects are added, so outline and outlineCrvs share the moved
                    // curves.
                    outline.Add(crv, path);
                }   
            }

            return outline;
        }

        /// <summary>
        /// Proposes straight splitting lines. For each path it collects end points of open curves
        /// and sharp corners, then links each point to its nearest points on other curves of that
        /// path. Lines are dropped if they repeat a straight segment, cross an outline curve, or
        /// are judged outside every brep of the srf branch.
        /// </summary>
        internal static DataTree<Curve> SpliteCurve(DataTree<Curve> outline, DataTree<Brep> srf)
        {
            // create empty data trees
            DataTree<Curve> polyCurve = new DataTree<Curve>();
            DataTree<Curve> polyline = new DataTree<Curve>();
            
            // loop through data trees
            foreach (var path in outline.Paths)
            {
                var curveBranch = outline.Branch(path);
                for (int j = 0; j < curveBranch.Count; j++)
                {
                    // Each outline curve is broken into segments. Polyline segments go to
                    // polyline, which is used only for the IsEdgeMatched test. All other segments
                    // are joined by JoinCrv and searched for points.
                    var segments = curveBranch[j].DuplicateSegments();
                    foreach (var segment in segments)
                    {
                        if (!segment.TryGetPolyline(out Polyline _))
                            polyCurve.Add(segment, path);
                        else
                            polyline.Add(segment, path);
                    }
                }
            }


            // From here on, point searching uses only the joined non-polyline curves, but the
            // crossing test still checks against the full outline tree.
            DataTree<Curve> joinedCrv = JoinCrv(polyCurve);

            DataTree<Curve> spliterCrv = new DataTree<Curve>();

            foreach (var path in joinedCrv.Paths)
            {
                var curveList = joinedCrv.Branch(path);
                var allPoints = new List<Point3d>();
                var pointOwners = new List<int>();

                // One degree, about 0.01745 radians, is the smallest tangent turn that counts as a
                // corner.
                double angleTolRad = RhinoMath.ToRadians(1.0);

                for (int i = 0; i < curveList.Count; i++)
                {
                    var crv = curveList[i];
                    if (crv == null) continue;

                    // pointOwners runs parallel to allPoints and stores the index of the curve
                    // each point came from. Closed curves give no end points, only corners.
                    if (!crv.IsClosed)
                    {
                        allPoints.Add(crv.PointAtStart);
                        pointOwners.Add(i);
                        allPoints.Add(crv.PointAtEnd);
                        pointOwners.Add(i);
                    }

                    double startDomain = crv.Domain.Min;
                    double endDomain = crv.Domain.Max;
                    double t;
                    
                    // Each found t becomes the new search start, so the loop moves along the curve
                    // and ends when no further G2 discontinuity exists.
                    while (crv.GetNextDiscontinuity(Continuity.G2_continuous, startDomain, endDomain, out t))
                    {
                        startDomain = t;
                        // Calculate a small offset for tangent sampling (0.01% of domain length)
                        double epsilon = crv.Domain.Length * 0.0001;

                        // Sample tangent vectors immediately before and after the discontinuity
                        Vector3d tangentBefore = crv.TangentAt(t - epsilon);
                        // The sampling offset scales with the domain: a domain 10 long gives
                        // epsilon 0.001, so tangents are taken at t - 0.001 and t + 0.001.
                        Vector3d tangentAfter = crv.TangentAt(t + epsilon);

                        // Calculate the angle between the tangent vectors
                        double angle = Vector3d.VectorAngle(tangentBefore, tangentAfter);

                        // Only accept discontinuities with a tangent angle of at least our target threshold (1 degree)
                        if (!(angle < angleTolRad))
                        {
                            // A 90 degree corner is recorded here; a 0.5 degree kink is skipped.
                            allPoints.Add(crv.PointAt(t));
                            pointOwners.Add(i);
                        }
                    }
                }

                // --- FIND SHORTEST LINES ---
                for (int a = 0; a < allPoints.Count; a++)
                {
                    // Each point looks for its own nearest partner, so the search compares every
                    // point with every other point on the same path.
                    double minDistance = double.MaxValue;

                    // 1. Find the shortest distance to ANY other point globally (excluding its own curve)
                    for (int b = 0; b < allPoints.Count; b++)
                    {
                        if (a == b) continue; // Skip comparing a point to itself
                        // Points from the same curve are never linked, so a line always joins two
                        // different curves.
                        if (pointOwners[a] == pointOwners[b]) continue; // Skip points on the same pline/crv

                        double distance = allPoints[a].DistanceTo(allPoints[b]);

                        // Valid match must not be shorter than the tolerance
                        if (distance >= Tol() && distance < minDistance)
                        {
                            // Distances below Tol() are ignored, so points where two curves
                            // already touch do not count as nearest.
                            minDistance = distance;
                        }
                    }

                    // 2. Locate and create lines for all points that share the minimum found distance
                    if (minDistance != double.MaxValue)
                    {
                        // Every point whose distance is within Tol() of the minimum gets a line,
                        // so ties give a point several lines.
                        for (int b = 0; b < allPoints.Count; b++)
                        {
                            if (a == b) continue;
                            if (pointOwners[a] == pointOwners[b]) continue;

                            // Check for a floating-point match with a small tolerance
                            if (Math.Abs(allPoints[a].DistanceTo(allPoints[b]) - minDistance) <= Tol())
                            {
                                // Two points that are each other's nearest give the line once.
                                if (b < a && spliterCrv.PathExists(path) && spliterCrv.Branch(path).Any(c => c.PointAtStart.DistanceTo(allPoints[b]) < Tol() && c.PointAtEnd.DistanceTo(allPoints[a]) < Tol())) continue;
                                // Create the line as a nurbs curve
                                Curve linCrv = new Line(allPoints[a], allPoints[b]).ToNurbsCurve();
                                
                                // skip lines that match an existing straight segment
                                if (IsEdgeMatched(linCrv, polyline))
                                    continue;

                                //check that the line cuts one of the curve segments, 
                                bool crossesOutline = false;
                                // The crossing test covers outline curves on every path, not only
                                // the current one.
                                foreach(var pth in outline.Paths)
                                {
                                    foreach(var crvs in outline.Branch(pth))
                                    {
                                        var intersectionEvents = Intersection.CurveCurve(linCrv, crvs, Tol(), Tol());

                                        foreach (var ie in intersectionEvents)
                                        {
                                            // A hit within Tol() of either end point is just the
                                            // line meeting the curves it joins, so it does not
                                            // count as a crossing.
                                            Point3d intersectionPoint = ie.PointA;
                                            if (intersectionPoint.DistanceTo(allPoints[a]) >= Tol() && 
                                                intersectionPoint.DistanceTo(allPoints[b]) >= Tol())
                                            {
                                                crossesOutline = true;
                                                break;
                                            }
                                        }
                                        if (crossesOutline)
                                            break;
                                    }
                                    if (crossesOutline)
                                        break;
                                }

                                // A line is kept only if it crosses no outline curve away from its
                                // own ends and IsCrvOutside is false for a brep of the srf branch
                                // at this path. So srf needs that path.
                                if (!crossesOutline  && srf.Branch(path).Any(b => !IsCrvOutside(b, linCrv)))
                                    spliterCrv.Add(linCrv, path);
                            }
                        }
                    }
                }
            }

            // Paths where no line survives are absent from the result.
            return spliterCrv;
        }

        internal static (DataTree<Brep> mainBrep, DataTree<Brep> smallBrep) IsCurveSrf(
            DataTree<Brep> srf, DataTree<Curve> spliteCrv)
        {
            // cut horizontal and vertical lines
            var cutBreps = CutSurface(srf, spliteCrv);

            // Every piece from CutSurface goes to exactly one of these trees, under its original
            // path.
            DataTree<Brep> mainBrp = new DataTree<Brep>();
            DataTree<Brep> smallBrp = new DataTree<Brep>();

            // filter breps based on edges that are triangles or quads (curve check)
            foreach (var path in cutBreps.Paths)
            {
                foreach (var brep in cutBreps.Branch(path))
                {
                    bool hasCurvedEdge = false;
                    int curveCount = 0;

                    foreach (var edge in brep.Edges)
                    {
                        // One edge whose curve is not a polyline is enough to mark the piece. For
                        // example, a piece bounded by three lines and an arc goes to smallBrp,
                        // while a piece with only straight edges goes to mainBrp.
                        if (!edge.EdgeCurve.TryGetPolyline(out Polyline _))
                        {
                            hasCurvedEdge = true;
                            curveCount += 1;
                        }
                    }
                    if (hasCurvedEdge)
                        smallBrp.Add(brep, path);
                    else
                        mainBrp.Add(brep, path);
                }
            }

            // The first tuple item holds the pieces with only straight edges, and the second holds
            // the pieces with a curved edge.
            return (mainBrp, smallBrp);
        }  
    }
}

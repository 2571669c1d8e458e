/*
 * Derives wall-bottom outline curves for each slab level from extruded wall and window panels,
 * moves them onto layout positions, and trims angled panels where they meet neighbours.
 * Finalwall_bottom unions and merges the panel trees and takes each panel's lowest-face outline.
 * It sorts those outlines to slab branches by height and plan position, projects them onto the
 * slab, drops segments that lie along slab edges and joins the rest. Finalwall_bottom_final uses
 * the first path index of each result branch to pick a slab brep and a layout brep keyed by the
 * number on its label, then applies the rigid transform between them. OffsetLineBySrfAngle works
 * on its own brep tree: it pairs breps in a branch that share an edge and cuts each panel back by
 * a thickness-derived amount where a neighbour meets it from below.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino.Commands;
using Rhino.Geometry;


namespace CyneDor {
    internal static partial class SharedMethods {
        /// <summary>
        /// Returns joined bottom-outline curves grouped under slab_z paths. Any panel tree may be
        /// null; the six plain extrusion trees are unioned before merging, while the six _crv trees
        /// are merged as given.
        /// </summary>
        internal static DataTree<Curve> Finalwall_bottom(DataTree<Brep> slab_z, DataTree<Brep> extrudeSrf_1, DataTree<Brep> extrudeSrf_crv_1, DataTree<Brep> extrudeSrf_2, DataTree<Brep> extrudeSrf_crv_2, DataTree<Brep> extrudeSrf_3, DataTree<Brep> extrudeSrf_crv_3, DataTree<Brep> extrudeSrf_4, DataTree<Brep> extrudeSrf_crv_4, DataTree<Brep> extrudeSrf_5, DataTree<Brep> extrudeSrf_crv_5, DataTree<Brep> extrudeSrf_window, DataTree<Brep> extrudeSrf_crv_window) {
            // --- Create Faceplate from Windows ---
            DataTree<Brep> facePlate = new DataTree<Brep>();

            // Union is only called on a non-null, non-empty tree. MergeTree appends to matching
            // paths, so panels from different inputs that share a path end up in one branch.
            if (extrudeSrf_1 != null && extrudeSrf_1.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_1));
            if (extrudeSrf_2 != null && extrudeSrf_2.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_2));
            if (extrudeSrf_3 != null && extrudeSrf_3.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_3));
            if (extrudeSrf_4 != null && extrudeSrf_4.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_4));
            if (extrudeSrf_5 != null && extrudeSrf_5.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_5));
            if (extrudeSrf_window != null && extrudeSrf_window.DataCount > 0) facePlate.MergeTree(Union(extrudeSrf_window));

            if (extrudeSrf_crv_1 != null) facePlate.MergeTree(extrudeSrf_crv_1);
            if (extrudeSrf_crv_2 != null) facePlate.MergeTree(extrudeSrf_crv_2);
            if (extrudeSrf_crv_3 != null) facePlate.MergeTree(extrudeSrf_crv_3);
            if (extrudeSrf_crv_4 != null) facePlate.MergeTree(extrudeSrf_crv_4);
            if (extrudeSrf_crv_5 != null) facePlate.MergeTree(extrudeSrf_crv_5);
            if (extrudeSrf_crv_window != null) facePlate.MergeTree(extrudeSrf_crv_window);


            // Get the angles of each face
            DataTree<Brep> facePlatesBottom = AngleCalculation(facePlate).Item1;

            // Loop through each GH_Path and extract the curves at the bottom of the faceplate's bounding box
            List<Curve> curveCollector = new List<Curve>();

            // Choose current geometry
            // For each geometry branch in each leaf of the input
            foreach (var Path in facePlatesBottom.Paths) {
                foreach (var brep in facePlatesBottom.Branch(Path)) {

                    // Find lowest face
                    BrepFace lowestFace = null;
                    // The face whose bounding-box centre is lowest is taken as the panel's bottom.
                    double lowestZ = double.MaxValue;
                    // The comparison is strict, so on equal heights the earlier face in brep.Faces
                    // wins. A brep with no faces leaves lowestFace null and contributes nothing.
                    foreach (BrepFace face in brep.Faces) {
                        BoundingBox bounds = face.GetBoundingBox(false);
                        Point3d center = bounds.Center;
                        double z = center.Z;
                        if (z < lowestZ) {
                            lowestZ = z;
                            lowestFace = face;
                        }
                    }

                    if (lowestFace != null) {
                        // Only outer loops are kept, so holes in the bottom face add no curves.
                        foreach (BrepLoop loop in lowestFace.Loops) {
                            if (loop.LoopType == BrepLoopType.Outer) {
                                Curve crv = loop.To3dCurve();
                                if (crv != null) curveCollector.Add(crv);
                            }
                        }
                    }
                }
            }


            // Find the curve that is the outline of the region and match with each level
            DataTree<Curve> levelCurveCollector = new DataTree<Curve>();

            foreach (var path in slab_z.Paths) {
                // Only the first face of the first brep in each slab branch sets the level and
                // outline; an empty branch has none.
                if (slab_z.Branch(path).Count == 0) continue;
                BrepFace slabFace = slab_z.Branch(path)[0].Faces[0];
                Curve slabOutline = null;
                foreach (BrepLoop loop in slabFace.Loops) {
                    if (loop.LoopType == BrepLoopType.Outer) {
                        slabOutline = loop.To3dCurve();
                        break;
                    }
                }
                // A slab face with no outer loop gives that level no curves.
                if (ReferenceEquals(slabOutline, null)) {
                    continue;
                }

                foreach (Curve curve in curveCollector) {
                    BoundingBox bounds = curve.GetBoundingBox(false);
                    Point3d center = bounds.Center;
                    // The level height is the Z of the outline's start point. For example, with a
                    // start Z of 3.0, a curve whose box centre is at 3.0 + Tol()/2 passes, and one
                    // at 3.0 + 2·Tol() is skipped.
                    double levelZ = slabOutline.PointAtStart.Z;
                    if (Math.Abs(center.Z - levelZ) > Tol()) {
                        continue;
                    }

                    // Containment is tested at the level height in WorldXY, so only the plan
                    // position of the curve's centre decides the slab. A centre inside several
                    // outlines at that height adds the curve to each of those branches.
                    Point3d checkPoint = new Point3d(center.X, center.Y, levelZ);

                    if (slabOutline.Contains(checkPoint, Plane.WorldXY, Tol()) == PointContainment.Inside) {
                        levelCurveCollector.Add(curve, path);
                    }
                }
            }

            // Clean up
            DataTree<Curve> joinedCurveCollector = new DataTree<Curve>();
            foreach (var ePath in levelCurveCollector.Paths) {
                var branch = levelCurveCollector.Branch(ePath);
                if (!slab_z.PathExists(ePath)) {
                    continue;
                }
                var zBranch = slab_z.Branch(ePath);
                if (ReferenceEquals(zBranch, null) || zBranch.Count == 0) {
                    continue;
                }
                Brep zBrep = zBranch[0];
                foreach (var newCurve in branch) {
                    if (ReferenceEquals(newCurve, null)) {
                        continue;
                    }
                    // Projection runs along Z onto the first brep of the slab branch. One curve
                    // may come back as several pieces, all kept under the same path; a curve that
                    // misses the brep adds nothing.
                    var projected = Curve.ProjectToBrep(newCurve, zBrep, Vector3d.ZAxis, Tol());
                    if (ReferenceEquals(projected, null) || projected.Length == 0) {
                        continue;
                    }
                    joinedCurveCollector.AddRange(projected, ePath);
                }
            }
            // Remove segments whose ends both lie on the slab edges.
            DataTree<Curve> outlineCurveCollector = new DataTree<Curve>();
            foreach (var path in joinedCurveCollector.Paths) {
                var joinedBranch = joinedCurveCollector.Branch(path);
                if (!slab_z.PathExists(path)) {
                    continue;
                }
                var slabBranch = slab_z.Branch(path);
                if (ReferenceEquals(slabBranch, null) || slabBranch.Count == 0) {
                    continue;
                }
                // Exclude features from the joined curve(s)
                List<Curve> slabEdges = new List<Curve>();
                foreach (var brep in slabBranch) {
                    foreach (var edge in brep.Edges) {
                        slabEdges.Add(edge);
                    }
                }
                foreach (var joinedCurve in joinedBranch) {
                    if (ReferenceEquals(joinedCurve, null)) {
                        continue;
                    }
                    var temp_Curves = new List<Curve>();
                    Polyline polyline;
                    // Polylines are split into separate segments so each is judged on its own. Any
                    // other curve is judged as a whole by its two end points, so a closed
                    // non-polyline curve whose seam lies on a slab edge counts as both ends on
                    // edge.
                    if (joinedCurve.TryGetPolyline(out polyline)) {
                        for (int aa = 0; aa < polyline.SegmentCount; aa++) {
                            temp_Curves.Add(polyline.SegmentAt(aa).ToNurbsCurve());
                        }
                    } else {
                        temp_Curves.Add(joinedCurve);
                    }
                    temp_Curves.RemoveAll(s => s == null);
                    foreach (var temp_Curve in temp_Curves) {
                        var startP = temp_Curve.PointAtStart;
                        var endP = temp_Curve.PointAtEnd;
                        // Each end is tested against every edge of every brep in the slab branch,
                        // by its distance to that edge's closest point.
                        bool startOnEdge = slabEdges.Any(e => {
                            e.ClosestPoint(startP, out double t);
                            return e.PointAt(t).DistanceTo(startP) < Tol();
                        });
                        bool endOnEdge = slabEdges.Any(e => {
                            e.ClosestPoint(endP, out double t);
                            return e.PointAt(t).DistanceTo(endP) < Tol();
                        });
                        // A segment with only one end on a slab edge, such as a wall running
                        // inward from the slab edge, is kept. Only segments with both ends on
                        // edges are dropped.
                        if (!(startOnEdge && endOnEdge)) {
                            outlineCurveCollector.Add(temp_Curve, path);
                        }
                    }
                }
            }
            // The segments kept under each slab path are passed to JoinCrv to build the returned
            // tree.
            return JoinCrv(outlineCurveCollector);
        }

        /// <summary>
        /// Each input curve keeps its path in the result. Branches with no matching slab or layout
        /// brep are dropped.
        /// </summary>
        internal static DataTree<Curve> Finalwall_bottom_final(DataTree<Brep> slab_z, DataTree<Brep> slab_inRectangle, DataTree<TextEntity> slab_Labels, DataTree<Curve> finalwall_bottom) {
            DataTree<Brep> collectorBrep = new DataTree<Brep>();
            foreach (var path in slab_z.Paths) {
                List<Brep> zBranch = slab_z.Branch(path);
                if (zBranch == null || zBranch.Count == 0) {
                    continue;
                }
                // Only the first brep of each slab branch is kept, so each key has at most one
                // reference brep.
                collectorBrep.Add(zBranch[0], path);
            }

            DataTree<Brep> collectorLayoutBrep = new DataTree<Brep>();
            foreach (var path in slab_inRectangle.Paths) {
                List<Brep> breps = slab_inRectangle.Branch(path);
                // The label list must line up, index for index, with the breps under the same
                // path.
                List<TextEntity> texts = slab_Labels.Branch(path);
                for (int i = 0; i < breps.Count; i++) {
                    // The integer before the first '-' becomes the key, so a label "3-B" files its
                    // brep under path {3}; int.Parse throws if that prefix is not an integer.
                    // Labels with the same number append to one branch, and only the first of them
                    // is used later.
                    int placeValue = int.Parse(texts[i].PlainText.Split('-')[0]);
                    collectorLayoutBrep.Add(breps[i], new GH_Path(placeValue));
                }
            }

            DataTree<Curve> finalCollector = new DataTree<Curve>();
            foreach (var path in finalwall_bottom.Paths) {
                // Only the first path index selects the slab, so branches {2;0} and {2;1} both use
                // key {2}.
                var splitPath = new GH_Path(path.Indices[0]);

                if (!collectorBrep.PathExists(splitPath) || !collectorLayoutBrep.PathExists(splitPath)) {
                    continue;
                }

                Brep brep = collectorBrep.Branch(splitPath)[0];
                Brep layoutBrep = collectorLayoutBrep.Branch(splitPath)[0];
                // The transform from RigidMatchBrep is applied to every curve of this branch. It
                // is recomputed for each wall-bottom branch, even when the key repeats.
                var transformM = RigidMatchBrep(brep, layoutBrep);


                foreach (var curve in finalwall_bottom.Branch(path)) {
                    if (ReferenceEquals(curve, null)) {
                        continue;
                    }
                    // Duplicating the curve before transforming leaves finalwall_bottom unchanged.
                    var rigidedCurve = curve.DuplicateCurve();
                    rigidedCurve.Transform(transformM);
                    finalCollector.Add(rigidedCurve, path);
                }
            }
            return finalCollector;
        }

        /// <summary>
        /// Returns, in order: the neighbours touching each brep, the shared edges, the extended
        /// offset lines, and a tree of untouched breps plus trimmed touched breps. Output paths are
        /// the input path with the brep's index appended, so brep 2 of branch {0} lives at {0;2}.
        /// </summary>
        internal static (DataTree<Brep>, DataTree<Curve>, DataTree<Curve>, DataTree<Brep>) OffsetLineBySrfAngle(DataTree<Brep> input, double thickness) {
            DataTree<Brep> toOffsetBreps = new DataTree<Brep>();
            DataTree<Brep> touchingBreps = new DataTree<Brep>();
            DataTree<Curve> touchingCurves = new DataTree<Curve>();
            foreach (var path in input.Paths) {
                List<Brep> breps = input.Branch(path);

                for (int i = 0; i < breps.Count; i++) {
                    // Each ordered pair is visited, so an edge shared by breps 0 and 1 is recorded
                    // twice: at {..;0} with brep 1 and at {..;1} with brep 0. Only the first
                    // matching edge pair is kept for each ordered pair.
                    for (int j = 0; j < breps.Count; j++) {
                        if (i != j) {
                            Brep startBrep = breps[i];
                            Brep endBrep = breps[j];
                            Curve touchingCurve = null;
                            foreach (BrepEdge startEdge in startBrep.Edges) {
                                foreach (BrepEdge endEdge in endBrep.Edges) {
                                    Point3d startEdgeStart = startEdge.PointAtStart;
                                    Point3d startEdgeEnd = startEdge.PointAtEnd;


                                    Point3d endEdgeStart = endEdge.PointAtStart;
                                    Point3d endEdgeEnd = endEdge.PointAtEnd;
                                    // Edges match when their end points coincide within Tol() in
                                    // either direction. Interior shape is not compared, so
                                    // different edges with the same ends also count.
                                    if (startEdgeStart.DistanceTo(endEdgeStart) < Tol() && startEdgeEnd.DistanceTo(endEdgeEnd) < Tol() || (startEdgeStart.DistanceTo(endEdgeEnd) < Tol() && startEdgeEnd.DistanceTo(endEdgeStart) < Tol())) {
                                        touchingCurve = startEdge.DuplicateCurve();
                                        break;
                                    }
                                }
                                if (touchingCurve != null) {
                                    break;
                                }
                            }
                            if (touchingCurve != null) {
                                // The neighbour and the shared edge (copied from brep i) are added
                                // together, so their positions in the two branches line up. The
                                // offset loop relies on this.
                                GH_Path tbBranch = new GH_Path(path).AppendElement(i);
                                touchingBreps.Add(endBrep, tbBranch);
                                touchingCurves.Add(touchingCurve, tbBranch);
                            }
                        }
                    }
                }
            }
            // Generate Untouching Breps
            foreach (var path in input.Paths) {
                var inputBranch = input.Branch(path);
                for (int i = 0; i < inputBranch.Count; i++) {
                    GH_Path utBranch = new GH_Path(path).AppendElement(i);

                    // A brep that shares no edge with another brep in its branch goes straight to
                    // the returned tree unchanged.
                    if (touchingBreps.PathExists(utBranch)) {
                        continue;
                    }
                    toOffsetBreps.Add(inputBranch[i], utBranch);
                }
            }
            // Elevation Angle
            DataTree<GH_Number> angleDegreeTree = new DataTree<GH_Number>(); // All the angles
            DataTree<GH_Number> angleOffsetTree = new DataTree<GH_Number>(); // All the offset values
            foreach (var path in touchingBreps.Paths) {
                var branch = touchingBreps.Branch(path);
                // The last index of a touching path is the parent brep's index within its input
                // branch.
                int keyIndex = path.Indices[path.Indices.Length - 1];
                GH_Path parentPath = new GH_Path(path.Indices.Take(path.Indices.Length - 1).ToArray());
                Brep parentBrep = input.Branch(parentPath)[keyIndex]; // Get the parent brep
                BrepFace parentFace = parentBrep.Faces[0];

                // Each normal is taken on the first face, at its closest point to that face's
                // bounding-box centre.
                parentFace.ClosestPoint(parentFace.GetBoundingBox(false).Center, out double u, out double vv);
                Vector3d parentNormal = parentFace.NormalAt(u, vv);
                parentNormal.Unitize();


                foreach (var item in branch) {
                    // Get angle from two vectors, one is parent face normal and the other is the one from the DataTree
                    BrepFace itemFace = item.Faces[0];
                    itemFace.ClosestPoint(itemFace.GetBoundingBox(false).Center, out double uu, out double vv2);
                    Vector3d itemNormal = itemFace.NormalAt(uu, vv2);
                    itemNormal.Unitize();


                    Vector3d verticalCheck = parentNormal;
                    // The parent normal is flipped to point up, so "below" means lower in world Z
                    // whatever the face orientation.
                    if (verticalCheck.Z < 0.0) {
                        verticalCheck.Reverse();
                    }
                    Point3d parentPoint = parentBrep.GetBoundingBox(false).Center;
                    Point3d itemPoint = item.GetBoundingBox(false).Center;
                    bool isBelow = Vector3d.Multiply(verticalCheck, itemPoint - parentPoint) < 0.0;
                    // The angle is in radians: π minus the angle between the normals.
                    // Perpendicular normals give π/2 and tan(π/4) = 1, so the offset equals
                    // thickness. Normals 60° apart give 2π/3, so the offset is thickness/1.732 ≈
                    // 0.577·thickness. Neighbours that are not below get NaN and produce no line.
                    double angle = Math.PI - Vector3d.VectorAngle(parentNormal, itemNormal);
                    double offestValue = (isBelow) ? (thickness / Math.Tan(angle / 2)) : double.NaN;

                    angleDegreeTree.Add(new GH_Number(angle), path);
                    angleOffsetTree.Add(new GH_Number(offestValue), path);
                }
            }

            // Create Offseted Lines
            DataTree<Curve> touchingOffsetLines = new DataTree<Curve>();
            DataTree<Brep> nonIntersectionBrep = new DataTree<Brep>();
            foreach (var path in touchingCurves.Paths) {
                var curves = touchingCurves.Branch(path);
                // Offset values are read by the same index as the curves, matching the order in
                // which both were added.
                var offsetValues = angleOffsetTree.Branch(path);

                int keyIndex = path.Indices[path.Indices.Length - 1];
                GH_Path parentPath = new GH_Path(path.Indices.Take(path.Indices.Length - 1).ToArray());
                Brep parentBrep = input.Branch(parentPath)[keyIndex]; // Get the parent brep
                BrepFace parentFace = parentBrep.Faces[0];
                // The parent is queued even if every offset here is NaN; it then has no lines and
                // is kept whole below.
                nonIntersectionBrep.Add(parentBrep, path);
                for (int i = 0; i < curves.Count; i++) {
                    var curve = curves[i];
                    var offsetValue = offsetValues[i].Value;
                    if (double.IsNaN(offsetValue)) {
                        continue;
                    }
                    // Get normal at the middle of break edge (middle of the parent edge).
                    parentFace.ClosestPoint(curve.PointAtNormalizedLength(0.5), out double u, out double vv);
                    Vector3d faceNormal = parentFace.NormalAt(u, vv);
                    faceNormal.Unitize();
                    // Steal the tangent to the parent edge (along the break edge but offset direction will be adjusted).
                    Vector3d curveTangent = curve.TangentAtStart;
                    curveTangent.Unitize();
                    // The normal crossed with the edge tangent lies in the face and runs across
                    // the edge, which gives the direction in which to shift the edge line.
                    Vector3d offestD = Vector3d.CrossProduct(faceNormal, curveTangent);
                    offestD.Unitize();

                    // Normal Advanced
                    Point3d pp1 = curve.PointAtStart + offestD * offsetValue;
                    Point3d pp2 = curve.PointAtEnd + offestD * offsetValue;
                    Point3d pp3 = curve.PointAtStart - offestD * offsetValue;
                    Point3d pp4 = curve.PointAtEnd - offestD * offsetValue;

                    // Check on which side exactly
                    Point3d crossCheck = parentFace.GetBoundingBox(false).Center;
                    // Of the two shifted copies, the one whose midpoint is nearer the face's
                    // bounding-box centre lies inside the panel and is kept.
                    var check1 = crossCheck.DistanceTo((pp1 + pp2) / 2);
                    var check2 = crossCheck.DistanceTo((pp3 + pp4) / 2);
                    Curve finalCrv = (check1 < check2) ? new LineCurve(pp1, pp2) : new LineCurve(pp3, pp4);
                    // Extending by 10000 at both ends lets the line run fully across the face so
                    // it can split it.
                    finalCrv = finalCrv.Extend(CurveEnd.Both, 10000, CurveExtensionStyle.Line);
                    touchingOffsetLines.Add(finalCrv, path);
                }
            }
            // Trim break face with offset lines
            DataTree<Brep> brepStitched = new DataTree<Brep>();
            foreach (var path in nonIntersectionBrep.Paths) {
                var brep = nonIntersectionBrep.Branch(path)[0];
                var crvs = touchingOffsetLines.Branch(path);

                if (crvs == null || crvs.Count == 0) {
                    brepStitched.Add(brep, path);
                } else {
                    // If the split returns nothing, the whole brep is kept.
                    var splitBreps = brep.Split(crvs, Tol());
                    if (splitBreps == null || splitBreps.Length == 0) {
                        brepStitched.Add(brep, path);
                    } else {
                        // The piece whose area centroid is nearest the original brep's centroid is
                        // kept, so the strips cut off beyond the offset lines are dropped.
                        var center = AreaMassProperties.Compute(brep).Centroid;
                        var middle = splitBreps.OrderBy(p => AreaMassProperties.Compute(p).Centroid.DistanceTo(center)).First();
                        brepStitched.Add(middle, path);
                    }
                }
            }
            // Trimmed parents join the untouched breps without collision, since each path is
            // either touching or untouching.
            toOffsetBreps.MergeTree(brepStitched);

            return (touchingBreps, touchingCurves, touchingOffsetLines, toOffsetBreps);
        }
    }
}

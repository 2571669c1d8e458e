using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper;
using Rhino.Geometry;

namespace CyneDor
{
    /* this class stores a lot of general purpose geometry processing utility functions
     * almost all component scripts should use; it is about as foundational as it can get
     */
    internal static partial class SharedMethods
    {
        /// <summary>
        /// Gives each face thickness against its normal. Then, within each branch, solids that
        /// share a coincident face are unioned, and the rest pass through unchanged.
        /// </summary>
        internal static DataTree<Brep> ExtrudeWideSrf_wall(DataTree<Brep> wideSrf,
            double wall_material_thickness)
        {
            var extrudSrf_singleExtrusionCurve = new DataTree<Brep>();
            var extrudSrf_filteredIntersecting = new DataTree<Brep>();

            foreach (var path in wideSrf.Paths)
            {
                foreach (var srf in wideSrf.Branch(path))
                {
                    var face = srf.Faces[0];
                    // The bounding-box centre may lie off the face, so it is projected to get
                    // valid u,v for the normal.
                    face.ClosestPoint(face.GetBoundingBox(false).Center, out var u, out var v);

                    // extrude the surface
                    var normal = face.NormalAt(u, v);
                    normal.Unitize();
                    // The solid grows against the normal, so the original face stays as the outer
                    // skin. Example: normal (0,1,0) with thickness 3 gives (0,-3,0).
                    var extrusionVector = -normal * wall_material_thickness;
                    // The path curve starts at the origin because only its direction and length
                    // matter. Capped gives a closed solid. Null results are skipped, so a branch
                    // can come out shorter than its input.
                    var extruded = srf.Faces[0].CreateExtrusion(new LineCurve(Point3d.Origin, Point3d.Origin + extrusionVector), true);
                    if (extruded != null)
                    {
                        extrudSrf_singleExtrusionCurve.Add(extruded, path);
                    }
                }
            }

            // drop one of the two surfaces with direction vector pointing downwards/upwards
            // that doesn't extrude along the region's normal vector
            var extrudSrf_lower = LowerBranch(extrudSrf_singleExtrusionCurve);

            // With at most one solid per branch nothing can be merged, so the solids are copied
            // out as they are. An empty tree gives an empty result.
            if (!extrudSrf_lower.Paths.Any(p => extrudSrf_lower.Branch(p).Count >= 2))
            {
                foreach (var path in extrudSrf_lower.Paths)
                {
                    foreach (var srf in extrudSrf_lower.Branch(path))
                    {
                        extrudSrf_filteredIntersecting.Add(srf, path);
                    }
                }

                return extrudSrf_filteredIntersecting;
            }

            // make a copy of all srfs in the main branch and using a cross-checking method
            // to check if they're adjacent but perpendicular; mark the ones that pass this check
            // as true so that we can union with the rest later
            DataTree<Brep> adjacentSrfs = new DataTree<Brep>();
            DataTree<Brep> disconnectedSrfs = new DataTree<Brep>();
            foreach (var path in extrudSrf_lower.Paths)
            {
                var srfs = extrudSrf_lower.Branch(path);
                var shouldUnionCandidate = new List<bool>(new bool[srfs.Count]);

                for (int i = 0; i < srfs.Count; i++)
                {
                    for (int j = i + 1; j < srfs.Count; j++)
                    {
                        var overlapBbox = srfs[i].GetBoundingBox(false);
                        var overlapBbox2 = srfs[j].GetBoundingBox(false);

                        overlapBbox.Inflate(Tol());
                        // Cheap rejection before the face-by-face test. It skips the pair only
                        // when neither corner of j's box falls inside i's box, which is inflated
                        // by Tol() so touching boxes still pass.
                        if (!overlapBbox.Contains(overlapBbox2.Min) && !overlapBbox.Contains(overlapBbox2.Max)) continue;

                        bool done = false;
                        foreach (var faceI in srfs[i].Faces)
                        {
                            if (done) break;
                            foreach (var faceJ in srfs[j].Faces)
                            {
                                var si = faceI.DuplicateFace(false);
                                var sj = faceJ.DuplicateFace(false);

                                var vertsI = si.Vertices.Select(v => v.Location).ToList();
                                var vertsJ = sj.Vertices.Select(v => v.Location).ToList();

                                // Two faces count as the same when they have equal vertex counts
                                // and every vertex of one lies within Tol() of some vertex of the
                                // other. Vertex order and face orientation do not matter.
                                bool vertsI_InVertsJ = vertsI.Count == vertsJ.Count && vertsI.All(vi => vertsJ.Any(vj => vi.DistanceTo(vj) < Tol()));

                                if (vertsI_InVertsJ)
                                {
                                    shouldUnionCandidate[i] = true;
                                    shouldUnionCandidate[j] = true;
                                    // One shared face is enough to mark the pair, so both face
                                    // loops stop.
                                    done = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                for (int i = 0; i < srfs.Count; i++)
                {
                    if (shouldUnionCandidate[i])
                    {
                        adjacentSrfs.Add(srfs[i], path);
                    }
                    else
                    {
                        disconnectedSrfs.Add(srfs[i], path);
                    }
                }
            }

            var adjacentSrfs_union = new DataTree<Brep>();
            foreach (var path in adjacentSrfs.Paths)
            {
                // Boolean union is tried first. If it fails or returns nothing, the pieces are
                // only joined. If both return null, this branch's adjacent solids are not output.
                var group = Brep.CreateBooleanUnion(adjacentSrfs.Branch(path), Tol());
                if (group == null || group.Length == 0) group = Brep.JoinBreps(adjacentSrfs.Branch(path), Tol());
                if (group != null)
                {
                    foreach (var srf in group)
                    {
                        adjacentSrfs_union.Add(srf, path);
                    }
                }
            }

            // Unmatched solids are added back under their own paths, after the unioned ones in
            // each branch.
            adjacentSrfs_union.MergeTree(disconnectedSrfs);

            foreach (var path in adjacentSrfs_union.Paths)
            {
                foreach (var item in adjacentSrfs_union.Branch(path))
                {
                    // Changes the brep in place, removing seams left between coplanar faces by the
                    // union or join.
                    item.MergeCoplanarFaces(Tol());
                    extrudSrf_filteredIntersecting.Add(item, path);
                }
            }

            return extrudSrf_filteredIntersecting;
        }

        /// <summary>
        /// Same thickening as the wall version, without any merging of touching solids.
        /// </summary>
        internal static DataTree<Brep> ExtrudeSrf(DataTree<Brep> wideSrf, double wall_material_thickness)
        {
            var extrudSrf = new DataTree<Brep>();
            foreach (var path in wideSrf.Paths)
            {
                foreach (var srf in wideSrf.Branch(path))
                {
                    var face = srf.Faces[0];
                    face.ClosestPoint(face.GetBoundingBox(false).Center, out var u, out var v);

                    // extrude the surface
                    var normal = face.NormalAt(u, v);
                    normal.Unitize();
                    var extrusionVector = -normal * wall_material_thickness;
                    var extruded = srf.Faces[0].CreateExtrusion(new LineCurve(Point3d.Origin, Point3d.Origin + extrusionVector), true);
                    if (extruded != null)
                    {
                        extrudSrf.Add(extruded, path);
                    }
                }
            }

            return extrudSrf;
        }

        /// <summary>
        /// Lays each part on XY with its first face's normal on +Z, its longest edge along X and
        /// its lowest point at Z = 0. It works on a copy, so the input tree is unchanged.
        /// </summary>
        internal static DataTree<Brep> FlattenBreps(DataTree<Brep> wideSrf_final)
        {
            // Create a DataTree to store the flattened surfaces
            var flattenedSrf_final = new DataTree<Brep>();

            // Iterate through each path in the DataTree
            foreach (var path in wideSrf_final.Paths)
            {
                // Iterate through each surface in the branch
                foreach (var srf in wideSrf_final.Branch(path))
                {
                    // Duplicate the surface to work with a copy
                    var modifiedSrf = srf.DuplicateBrep();

                    var face = modifiedSrf.Faces[0];
                    Plane plane;
                    face.FrameAt(face.Domain(0).Mid, face.Domain(1).Mid, out plane);
                    Vector3d normal = plane.Normal;

                    // check whether it's normal vector parallel to the z axis
                    if (Math.Abs(normal * Vector3d.ZAxis) > 1 - Tol())
                    {
                        double minZ = modifiedSrf.GetBoundingBox(true).Min.Z;
                        modifiedSrf.Transform(Transform.Translation(new Vector3d(0, 0, -minZ)));

                        // get the longest edge
                        var longestEdge =
                            modifiedSrf.Edges.OrderByDescending(e => e.GetLength()).First();
                        var direction = longestEdge.PointAtEnd - longestEdge.PointAtStart;
                        direction.Unitize();
                        // Atan2 gives the longest edge's angle in XY, and rotating by its negative
                        // lays it on +X. Example: direction (0,1) gives π/2 and turns into (1,0).
                        double angleBetween = Math.Atan2(direction.Y, direction.X);
                        modifiedSrf.Transform(Transform.Rotation(-angleBetween, Vector3d.ZAxis, Point3d.Origin));
                    }
                    else
                    {
                        // Turns the face normal onto +Z about the origin. Only Z is reset
                        // afterwards, so parts keep their XY offsets.
                        var rotation = Transform.Rotation(normal, Vector3d.ZAxis, Point3d.Origin);
                        modifiedSrf.Transform(rotation);

                        // trigger rotation around z axis vector to make longest edge parallel (or perpendicular) to x axis
                        var longestEdge = modifiedSrf.Edges.OrderByDescending(e => e.GetLength()).First();
                        var direction = longestEdge.PointAtEnd - longestEdge.PointAtStart;
                        direction.Unitize();
                        var rotationZ = Transform.Rotation(-Math.Atan2(direction.Y, direction.X), Vector3d.ZAxis, Point3d.Origin);
                        modifiedSrf.Transform(rotationZ);
                        // Here the translation must come after the rotations, because rotating
                        // onto Z changes heights. In the horizontal branch the order does not
                        // matter, since rotation about Z keeps Z.
                        double minZ = modifiedSrf.GetBoundingBox(true).Min.Z;
                        modifiedSrf.Transform(Transform.Translation(new Vector3d(0, 0, -minZ)));
                    }

                    // Add the flattened plane to the output DataTree
                    flattenedSrf_final.Add(modifiedSrf, path);
                }
            }

            return flattenedSrf_final;
        }

        /// <summary>
        /// Keeps, per branch, the pieces that no other piece in that branch covers from straight
        /// above. Connected top pieces are then filtered out by their short shared edges.
        /// </summary>
        internal static DataTree<Brep> TopSurface(DataTree<Brep> input, double thickness)
        {
            var output = new DataTree<Brep>();
            Random random = new Random();

            foreach (var gh_path in input.Paths)
            {
                var wideSrf = input.Branch(gh_path);
                List<Brep> topsrf = new List<Brep>();

                foreach (var item in wideSrf)
                {
                    var face = item.Faces[0];
                    Interval uDomain = face.Domain(0);
                    Interval vDomain = face.Domain(1);

                    Point3d randomPoint = Point3d.Unset;
                    // get random point
                    for (int n = 0; n < 100; n++)
                    {
                        var u = uDomain.ParameterAt(random.NextDouble());
                        var v = vDomain.ParameterAt(random.NextDouble());
                        // Only Interior counts, so points in trimmed-away regions or on the
                        // boundary are rejected.
                        if (face.IsPointOnFace(u, v) == PointFaceRelation.Interior)
                        {
                            randomPoint = face.PointAt(u, v);
                            break;
                        }
                    }

                    // If 100 random tries find no interior point, the item is never tested and is
                    // left out. Because the Random is unseeded, such borderline cases can differ
                    // between runs.
                    if (randomPoint.IsValid)
                    {
                        var endPoint = randomPoint + new Vector3d(0, 0, 10000);
                        // The ray starts 0.001 above the sample so that pieces touching at the
                        // sample's height are not counted as covering it. Anything more than 10000
                        // units above is not seen.
                        var ray = new LineCurve(randomPoint + new Vector3d(0, 0, 0.001), endPoint);

                        bool hasIntersections = false;
                        /*
                         * check whether there are other srfs opened towards the rays towards z axis
                         * set aside the closed ones
                         */
                        foreach (var otherSrf in wideSrf)
                        {
                            // ReSharper disable once ReferenceEqualsWithValueType
                            if (otherSrf == item) continue;
                            if (Rhino.Geometry.Intersect.Intersection.CurveBrep(ray, otherSrf, Tol(), out _, out var points) && points.Length > 0)
                            {
                                hasIntersections = true;
                                break;
                            }
                        }

                        if (!hasIntersections)
                        {
                            topsrf.Add(item);
                        }
                    }
                }

                /*
                 * check whether there are adjacent top surfaces, if not, output and exit the loop
                 */
                if (topsrf.Count < 2)
                {
                    foreach (var srf in topsrf)
                    {
                        output.Add(srf, gh_path);
                    }

                    continue;
                }

                /*
                 * if there are multiple top surfaces detected, check whether they're connected
                 * faces:
                 *    + sharedEdges: stores shared edges between two surfaces
                 *    + edgeOverlaps: whether one surface has one of its edge being overlapped by the other's
                 */
                var sharedEdges = new List<Curve>();
                for (int i = 0; i < topsrf.Count; i++)
                {
                    for (int j = i + 1; j < topsrf.Count; j++)
                    {
                        /* check whether they have any overlapping edges */
                        var edgesA = topsrf[i].Edges.Where(e => e.Valence == EdgeAdjacency.Naked).Select(e => e.EdgeCurve);
                        var edgesB = topsrf[j].Edges.Where(e => e.Valence == EdgeAdjacency.Naked).Select(e => e.EdgeCurve);

                        foreach (var edgeA in edgesA)
                        {
                            foreach (var edgeB in edgesB)
                            {
                                var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(edgeA, edgeB, Tol(), Tol());
                                foreach (var intersection in intersections)
                                {
                                    if (intersection.IsOverlap)
                                    {
                                        // Keeps only the overlapping part of edgeA. Shared pieces
                                        // from every pair go into one list for the whole branch.
                                        sharedEdges.Add(edgeA.Trim(intersection.OverlapA));
                                    }
                                }
                            }
                        }
                    }
                }

                /*
                 * then we check whether shared edges cover the *short* edge of any one of the top surfaces
                 * this check will allow us to find out whether two top surfaces are connected
                 * if so, set the flags for both surfaces as true to filter them out later
                 * for duplicates checker
                 */
                var edgeOverlaps = new bool[topsrf.Count];
                for (int i = 0; i < topsrf.Count; i++)
                {
                    var naked_edges = topsrf[i].Edges.Where(e => e.Valence == EdgeAdjacency.Naked).Select(e => e.EdgeCurve).ToList();
                    var edgesOverlapped = naked_edges
                        .Where(ne => sharedEdges.Any(se =>
                        {
                            // Overlap is tested both ways: both endpoints of one curve must lie
                            // on the other. This way a shared edge that is shorter or longer than
                            // the naked edge still matches, while an edge that only touches it at
                            // a corner does not.
                            se.ClosestPoint(ne.PointAtStart, out var t); // to check whether the point is on the edge
                            bool startOn = se.PointAt(t).DistanceTo(ne.PointAtStart) < Tol();
                            se.ClosestPoint(ne.PointAtEnd, out t);
                            if (startOn && se.PointAt(t).DistanceTo(ne.PointAtEnd) < Tol()) return true;

                            ne.ClosestPoint(se.PointAtStart, out t);
                            startOn = ne.PointAt(t).DistanceTo(se.PointAtStart) < Tol();
                            ne.ClosestPoint(se.PointAtEnd, out t);
                            if (startOn && ne.PointAt(t).DistanceTo(se.PointAtEnd) < Tol()) return true;

                            return false;
                        }))
                        .ToList();

                    // A top piece is dropped when at least two of its naked edges shorter than the
                    // thickness lie along shared edges. Example: with thickness 4, a strip whose
                    // two 3-long ends both meet neighbours is flagged and left out below.
                    if (edgesOverlapped.Where(e => e.GetLength() < thickness).ToList().Count >= 2)
                    {
                        edgeOverlaps[i] = true;
                    }
                }

                /*
                 * for surface aren't overlapped, output them
                 */
                for (int i = 0; i < topsrf.Count; i++)
                {
                    if (edgeOverlaps[i]) continue;
                    output.Add(topsrf[i], gh_path);
                }
            }

            return output;
        }

        internal static DataTree<Brep> Vector_Z_transform(DataTree<Brep> surface)
        {
            var upwardSurfaces = new DataTree<Brep>();

            foreach (var path in surface.Paths)
            {
                foreach (var surface_face in surface.Branch(path))
                {
                    var Brep_face = surface_face.Faces[0];
                    Brep_face.ClosestPoint(Brep_face.GetBoundingBox(false).Center,
                        out var u, out var v);
                    var normal = Brep_face.NormalAt(u, v);

                    var flip_surface = surface_face;
                    // Only faces whose sampled normal points down are flipped, as copies. Others,
                    // including vertical ones with Z = 0, are passed on as the same instance held
                    // by the input tree.
                    if (normal.Z < 0)
                    {
                        flip_surface = surface_face.DuplicateBrep();
                        flip_surface.Flip();
                    }

                    upwardSurfaces.Add(flip_surface, path);
                }
            }

            return upwardSurfaces;
        }

        internal static DataTree<Brep> ExtrudeZ(DataTree<Brep> input, double thickness, bool downward)
        {
            var Extrusion = new DataTree<Brep>();

            foreach (var path in input.Paths)
            {
                var Original_surface = input.Branch(path);
                for (int i = 0; i < Original_surface.Count; i++)
                {
                    Brep face = Original_surface[i];

                    // Null items are skipped and produce no output entry.
                    if (face != null)
                    {
                        // Extrudes straight along Z by the thickness, whatever the face normal. A
                        // negative thickness reverses the direction chosen by downward.
                        Vector3d ExtrudeTo = downward ? new Vector3d(0, 0, -thickness) : new Vector3d(0, 0, thickness);

                        var extruded = face.Faces[0].CreateExtrusion(new Line(Point3d.Origin, ExtrudeTo).ToNurbsCurve(), true);
                        if (extruded != null)
                        {
                            Extrusion.Add(extruded, path);
                        }
                    }
                }
            }

            return Extrusion;
        }
    }
}

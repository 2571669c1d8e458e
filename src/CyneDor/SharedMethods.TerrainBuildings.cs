/*
 * Static helpers that turn Grasshopper data trees of slabs, meshes and faces into terrain and
 * building geometry, and then lay flat pieces out on cutting sheets. Each method walks the branch
 * paths of its input tree and writes results under the same path. Where a second tree is also
 * passed in (bounding boxes, heights, labels, frames), it is looked up by that same path. The
 * methods share no state; they are chained only through the trees passed between them. The last
 * method nests finished pieces onto numbered sheets and returns outlines, labels and moved frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        /// <summary>
        /// Moves each wall-bottom curve from its slab's position to a second placement of that
        /// slab, using the transform that RigidMatchBrep returns for the pair. A path produces
        /// output only if it has a source slab, a target slab and curves. Each curve is duplicated
        /// before it is moved, so the input curves stay unchanged.
        /// </summary>
        internal static Grasshopper.DataTree<Rhino.Geometry.Curve> Finalwall_bottom_terrain(
            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_z,
            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_inRectangle,
            Grasshopper.DataTree<string> slab_label_index,
            Grasshopper.DataTree<Rhino.Geometry.Curve> finalwall_bottom
        )
        {
            // Keeps only the first Brep of each slab_z branch, keyed by its path; later items in a
            // branch are ignored.
            Grasshopper.DataTree<Rhino.Geometry.Brep> floorBrepByPath = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in slab_z.Paths)
            {
                List<Rhino.Geometry.Brep> branch = slab_z.Branch(path);
                if (branch != null && branch.Count > 0) floorBrepByPath.Add(branch[0], path);
            }

            Grasshopper.DataTree<Rhino.Geometry.Brep> floorBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in slab_inRectangle.Paths)
            {
                List<Rhino.Geometry.Brep> breps = slab_inRectangle.Branch(path);
                // The label branch must sit at the same path and hold at least as many labels as
                // there are Breps. Otherwise indexing labels[i] throws.
                List<string> labels = slab_label_index.Branch(path);
                for (int i = 0; i < breps.Count; i++)
                {
                    // Rebuilds the target path from the label text before the first '-'. For
                    // example, "0;2-5" gives "0;2", which gives indices {0,2} and path {0;2}. A
                    // non-integer part makes int.Parse throw.
                    int[] indices = labels[i].Split('-')[0].Split(';').Select(int.Parse).ToArray();
                    // Several Breps can map to the same path; only the first one added is used as
                    // the target further down.
                    floorBreps.Add(breps[i], new Grasshopper.Kernel.Data.GH_Path(indices));
                }
            }

            Grasshopper.DataTree<Rhino.Geometry.Curve> output = new Grasshopper.DataTree<Rhino.Geometry.Curve>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in finalwall_bottom.Paths)
            {
                // Paths without both a source and a target slab are skipped silently, so their
                // curves produce no output.
                if (!floorBrepByPath.PathExists(path) || !floorBreps.PathExists(path)) continue;

                Rhino.Geometry.Brep sourceBrep = floorBrepByPath.Branch(path)[0];
                Rhino.Geometry.Brep targetBrep = floorBreps.Branch(path)[0];
                Rhino.Geometry.Transform xform = RigidMatchBrep(sourceBrep, targetBrep);

                foreach (Rhino.Geometry.Curve curve in finalwall_bottom.Branch(path))
                {
                    // Null curves are skipped, so the output branch can hold fewer curves than the
                    // input branch.
                    if (curve == null) continue;
                    Rhino.Geometry.Curve dup = curve.DuplicateCurve();
                    dup.Transform(xform);
                    output.Add(dup, path);
                }
            }
            return output;
        }

        /// <summary>
        /// Builds a vertical prism from the footprint of a closed mesh. The prism is as tall as the
        /// mesh's Z extent, and the footprint is taken from the faces lying on the mesh's lowest
        /// plane. Returns null if the mesh is missing or open, if it is flat, or if no usable
        /// footprint loop is found.
        /// </summary>
        internal static Rhino.Geometry.Brep MeshToPrism(Rhino.Geometry.Mesh mesh)
        {
            if (mesh == null || !mesh.IsClosed)
            {
                return null;
            }

            Rhino.Geometry.BoundingBox bbox = mesh.GetBoundingBox(true);
            double zMin = bbox.Min.Z;
            double height = bbox.Max.Z - zMin;
            // A height at or below the document tolerance means there is nothing to extrude.
            if (height <= DocTol())
            {
                return null;
            }

            // The tolerance grows with the mesh height. At height 20000 it is 0.2, unless DocTol()
            // is larger.
            double planeTol = Math.Max(DocTol(), height * 1e-5);

            List<Rhino.Geometry.Point3d> verts = new List<Rhino.Geometry.Point3d>(mesh.Vertices.Count);
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                verts.Add(mesh.Vertices.Point3dAt(i));
            }

            // The bottom mesh gets every vertex of the source mesh, so the source face indices can
            // be copied across unchanged.
            Rhino.Geometry.Mesh bottomMesh = new Rhino.Geometry.Mesh();
            bottomMesh.Vertices.AddVertices(verts);

            foreach (Rhino.Geometry.MeshFace face in mesh.Faces)
            {
                // A triangle face repeats its C index as D, so this four-corner test also works
                // for triangles.
                bool onBottom =
                    Math.Abs(verts[face.A].Z - zMin) < planeTol &&
                    Math.Abs(verts[face.B].Z - zMin) < planeTol &&
                    Math.Abs(verts[face.C].Z - zMin) < planeTol &&
                    Math.Abs(verts[face.D].Z - zMin) < planeTol;

                if (onBottom)
                {
                    bottomMesh.Faces.AddFace(face);
                }
            }

            if (bottomMesh.Faces.Count == 0)
            {
                return null;
            }

            // Drops the vertices that no bottom face uses, so the naked-edge search sees only the
            // footprint.
            bottomMesh.Compact();

            // The naked edges of the bottom patch are its outer boundary and the edges of any
            // holes.
            Rhino.Geometry.Polyline[] naked = bottomMesh.GetNakedEdges();
            if (naked == null)
            {
                return null;
            }

            List<Rhino.Geometry.Curve> loops = new List<Rhino.Geometry.Curve>();
            foreach (Rhino.Geometry.Polyline pl in naked)
            {
                if (pl == null || !pl.IsClosed) continue;

                for (int i = 0; i < pl.Count; i++)
                {
                    // Every loop point is snapped exactly to zMin, so the loops are coplanar for
                    // CreatePlanarBreps.
                    pl[i] = new Rhino.Geometry.Point3d(pl[i].X, pl[i].Y, zMin);
                }

                // Merges segments that meet within half a degree of straight, which removes the
                // extra vertices left by the mesh triangulation.
                pl.MergeColinearSegments(Rhino.RhinoMath.ToRadians(0.5), true);
                // A closed polyline repeats its start point, so four points is the smallest loop
                // with area: a triangle.
                if (pl.Count >= 4)
                {
                    loops.Add(pl.ToPolylineCurve());
                }
            }

            if (loops.Count == 0)
            {
                return null;
            }

            // Loops that lie inside other loops become holes in the planar caps.
            Rhino.Geometry.Brep[] capPlanar = Rhino.Geometry.Brep.CreatePlanarBreps(loops, DocTol());
            if (capPlanar == null || capPlanar.Length == 0)
            {
                return null;
            }

            Rhino.Geometry.Brep prism = null;

            foreach (Rhino.Geometry.Brep cap in capPlanar)
            {
                // The extrusion path starts at a vertex of the cap, so the extrusion goes straight
                // up by the full height from the cap plane.
                Rhino.Geometry.Point3d p = cap.Vertices[0].Location;

                Rhino.Geometry.Brep extruded = cap.Faces[0].CreateExtrusion(
                    new Rhino.Geometry.LineCurve(p, p + Rhino.Geometry.Vector3d.ZAxis * height), true);

                if (extruded == null) continue;

                // Flips any solid that points inward, so every appended solid faces outward.
                if (extruded.SolidOrientation == Rhino.Geometry.BrepSolidOrientation.Inward)
                {
                    extruded.Flip();
                }

                // Several disjoint caps are appended into one Brep object, not returned as
                // separate Breps.
                if (prism == null) prism = extruded;
                else prism.Append(extruded);
            }

            return prism;
        }

        /// <summary>
        /// Stacks copies of the lowest faces in each branch at steps of thickness, covering that
        /// path's building bounding box. The faces come from the first tree returned by
        /// AngleCalculation. The height of a face is read from its first vertex.
        /// </summary>
        internal static Grasshopper.DataTree<Rhino.Geometry.Brep> Contour_building(Grasshopper.DataTree<Rhino.Geometry.Brep> input, Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_building, double thickness)
        {
            Grasshopper.DataTree<Rhino.Geometry.Brep> horizontalFaces = AngleCalculation(input).Item1;
            Grasshopper.DataTree<Rhino.Geometry.Brep> lowestFaces = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in horizontalFaces.Paths)
            {
                List<Rhino.Geometry.Brep> breps = horizontalFaces.Branch(path);
                double minHeight = double.MaxValue;
                foreach (Rhino.Geometry.Brep brep in breps)
                    minHeight = Math.Min(minHeight, brep.Vertices[0].Location.Z);
                // Every face within Tol() of the branch minimum is kept, so ties at the lowest
                // level all get stacked.
                foreach (Rhino.Geometry.Brep brep in breps)
                    if (Math.Abs(brep.Vertices[0].Location.Z - minHeight) < Tol()) lowestFaces.Add(brep, path);
            }

            Grasshopper.DataTree<Rhino.Geometry.Brep> contourBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in lowestFaces.Paths)
            {
                List<Rhino.Geometry.Brep> breps = lowestFaces.Branch(path);
                for (int i = 0; i < breps.Count; i++)
                {
                    Rhino.Geometry.Brep b = breps[i];
                    if (b == null) continue;

                    // The bounding-box tree must hold at least one box at every path of the face
                    // tree.
                    Rhino.Geometry.BoundingBox bb = _boundingbox_building.Branch(path)[0];
                    double z_bottom = bb.Min.Z;
                    double z_up = bb.Max.Z;

                    int layerIndex = 0;
                    // For example, with Min.Z 0, Max.Z 10 and thickness 3, copies are placed at z
                    // 0, 3, 6 and 9. Max.Z itself is never reached. Thickness must be positive, or
                    // this loop does not end.
                    for (double z = z_bottom; z < z_up; z += thickness)
                    {
                        // The offset is measured from the face's first vertex, so that vertex
                        // lands exactly at z.
                        Rhino.Geometry.Vector3d offset = new Rhino.Geometry.Vector3d(0, 0, z - b.Vertices[0].Location.Z);
                        Rhino.Geometry.Brep bNew = b.DuplicateBrep();

                        bNew.Transform(Rhino.Geometry.Transform.Translation(offset));
                        contourBreps.Add(bNew, path);

                        layerIndex++;
                    }
                }
            }
            return contourBreps;
        }

        /// <summary>
        /// Takes the topmost horizontal faces per path and splits each one along an inward offset
        /// of its outer loop, one thickness in from the edge. Returns the outer rims first and
        /// the inner pieces second.
        /// </summary>
        internal static (Grasshopper.DataTree<Rhino.Geometry.Brep>,Grasshopper.DataTree<Rhino.Geometry.Brep>) OffsetThickness(Grasshopper.DataTree<Rhino.Geometry.Brep> input,double thickness)
        {
            // Only the first tree returned by AngleCalculation is used.
            Grasshopper.DataTree<Rhino.Geometry.Brep> horizontalFaces=AngleCalculation(input).Item1;
            Grasshopper.DataTree<Rhino.Geometry.Brep> topFaces=new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in horizontalFaces.Paths)
            {
                List<Rhino.Geometry.Brep> breps=horizontalFaces.Branch(path);

                // The highest Z of any vertex in the branch sets the top level.
                double maxHeight=double.MinValue;
                foreach (Rhino.Geometry.Brep brep in breps)
                {
                    foreach (Rhino.Geometry.BrepVertex vertex in brep.Vertices)
                        maxHeight=Math.Max(maxHeight,vertex.Location.Z);
                }

                foreach (Rhino.Geometry.Brep brep in breps)
                {
                    // A face counts as top only if every one of its vertices is within Tol() of
                    // that maximum. A face that is only partly at the top is excluded.
                    bool isMaxHeight=true;
                    foreach (Rhino.Geometry.BrepVertex refvertex in brep.Vertices)
                    {
                        if(Math.Abs(refvertex.Location.Z-maxHeight)>Tol())
                        {
                            isMaxHeight=false;
                            break;
                        }
                    }

                    if(isMaxHeight)
                        topFaces.Add(brep,path);
                }
            }

            Grasshopper.DataTree<Rhino.Geometry.Brep> rimBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            Grasshopper.DataTree<Rhino.Geometry.Brep> innerBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();

            foreach(Grasshopper.Kernel.Data.GH_Path path in topFaces.Paths)
            {
                var breps=topFaces.Branch(path);
                foreach (var brep in breps)
                {
                    foreach (var face in brep.Faces)
                    {
                        var outFace=face.OuterLoop;
                        var loop=outFace.To3dCurve();

                        // The loop is offset both ways in the world XY plane, because its
                        // direction decides which sign points inward.
                        Rhino.Geometry.Curve[] offset1=loop.Offset(Rhino.Geometry.Plane.WorldXY,thickness,Tol(),Rhino.Geometry.CurveOffsetCornerStyle.Sharp);
                        Rhino.Geometry.Curve[] offset2=loop.Offset(Rhino.Geometry.Plane.WorldXY,-thickness,Tol(),Rhino.Geometry.CurveOffsetCornerStyle.Sharp);
                    
                        if(offset1!=null && offset2!=null)
                        {
                            // For a closed outer loop, the inward offset is the shorter one, so it
                            // is chosen as the cutting curve.
                            Rhino.Geometry.Curve cutter = offset1[0].GetLength() < offset2[0].GetLength() ? offset1[0] : offset2[0];
                            Rhino.Geometry.Brep[] splitFace=face.DuplicateFace(false).Split(new[] {cutter},Tol());

                            // Faces whose split gives fewer than two pieces add nothing to either
                            // output. The same is true when either offset fails.
                            if(splitFace !=null && splitFace.Length>=2)
                            {
                                // The rim has both the outer loop and the cut loop as edges, so
                                // its total edge length is larger. For example, a 10 by 10 square
                                // cut 1 unit in gives a rim with 40 + 32 = 72 and an inner piece
                                // with 32.
                                double lenA = splitFace[0].Edges.Sum(e => e.GetLength());
                                double lenB = splitFace[1].Edges.Sum(e => e.GetLength());

                                if (lenA > lenB)
                                {
                                    rimBreps.Add(splitFace[0], path);
                                    innerBreps.Add(splitFace[1], path);
                                }
                                else
                                {
                                    rimBreps.Add(splitFace[1], path);
                                    innerBreps.Add(splitFace[0], path);
                                }
                            }
                        }
                    }
                }
            }

            return (rimBreps,innerBreps);
        }

        /// <summary>
        /// Extrudes the first face of each Brep straight down by the Z height of that path's
        /// building bounding box. The extrusion is capped into a solid.
        /// </summary>
        internal static Grasshopper.DataTree<Rhino.Geometry.Brep> ExtrudeByHeight(Grasshopper.DataTree<Rhino.Geometry.Brep> input, Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_building)
        {
            Grasshopper.DataTree<Rhino.Geometry.Brep> result = new Grasshopper.DataTree<Rhino.Geometry.Brep>();

            foreach (Grasshopper.Kernel.Data.GH_Path path in input.Paths)
            {
                Rhino.Geometry.BoundingBox bb = _boundingbox_building.Branch(path)[0];

                // Min.Z minus Max.Z is zero or negative, so the extrusion always points down or
                // has no length.
                Rhino.Geometry.Vector3d ray = new Rhino.Geometry.Vector3d(0, 0, bb.Min .Z - bb.Max .Z);

                foreach (Rhino.Geometry.Brep r in input.Branch(path))
                {
                    // Only Faces[0] is extruded; any other faces of a Brep are ignored. The path
                    // runs from the world origin because only its direction and length matter.
                    Rhino.Geometry.Brep brep_extruded = r.Faces[0].CreateExtrusion(new Rhino.Geometry.LineCurve(Rhino.Geometry.Point3d.Origin, Rhino.Geometry.Point3d.Origin + ray), true);
                    if (brep_extruded != null)
                    {
                        result.Add(brep_extruded, path);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each curve that can be read as a polyline, lists where its inner vertices lie along
        /// it. Each position is given as a fraction of the total arc length.
        /// </summary>
        internal static Grasshopper.DataTree<double> ExtractVertex(Grasshopper.DataTree<Rhino.Geometry.Curve> input)
        {
            Grasshopper.DataTree<double> result = new Grasshopper.DataTree<double>();

            if (input == null) return result;

            foreach (Grasshopper.Kernel.Data.GH_Path path in input.Paths)
            {
                foreach (Rhino.Geometry.Curve curve in input.Branch(path))
                {
                    // Curves that are null or are not polylines are skipped and add no values.
                    if (curve == null || !curve.TryGetPolyline(out var polyline)) continue;
                    double curveLength = curve.GetLength();
                    if (curveLength <= Tol()) continue;

                    foreach (var point in polyline)
                    {
                        if (!curve.ClosestPoint(point, out var param)) continue;

                        // For example, for segments of length 3 and 1, the corner lies at 3/4, so
                        // the value is 0.75.
                        double vertexRatio = curve.GetLength(new Rhino.Geometry.Interval(curve.Domain.Min, param)) / curveLength;
                        // Removes the start and end points, including the repeated end point of a
                        // closed polyline, which lands at 0 or 1.
                        if (vertexRatio <= Tol() || vertexRatio >= 1 - Tol()) continue;

                        result.Add(vertexRatio, path);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives the Z height of every bounding box, keeping the input paths and order. Abs keeps
        /// the value non-negative even if Min and Max are swapped.
        /// </summary>
        internal static Grasshopper.DataTree<double> BoundingBoxHeight(Grasshopper.DataTree<Rhino.Geometry.BoundingBox> input)
        {
            Grasshopper.DataTree<double> result = new Grasshopper.DataTree<double>();

            if (input == null) return result;

            foreach (Grasshopper.Kernel.Data.GH_Path path in input.Paths)
            {
                foreach (Rhino.Geometry.BoundingBox b in input.Branch(path))
                {
                    result.Add(Math.Abs(b.Max.Z - b.Min.Z), path);
                }
            }

            return result;
        }

        /// <summary>
        /// Extrudes the first face of each non-null Brep straight up, or straight down when
        /// downward is set. The distance is the first value in the heights branch at the same path,
        /// and the result is capped.
        /// </summary>
        internal static Grasshopper.DataTree<Rhino.Geometry.Brep> ExtrudeHeight(Grasshopper.DataTree<Rhino.Geometry.Brep> input, Grasshopper.DataTree<double> heights, bool downward)
        {
            Grasshopper.DataTree<Rhino.Geometry.Brep> result = new Grasshopper.DataTree<Rhino.Geometry.Brep>();

            if (input == null) return result;

            foreach (Grasshopper.Kernel.Data.GH_Path path in input.Paths)
            {
                // The heights tree must have a branch with at least one value at every input path,
                // or this lookup fails.
                double height = heights.Branch(path)[0];
                var breps = input.Branch(path);
                for (int i = 0; i < breps.Count; i++)
                {
                    Rhino.Geometry.Brep r = breps[i];
                    if (r == null) continue;

                    Rhino.Geometry.Vector3d ray = downward
                        ? new Rhino.Geometry.Vector3d(0, 0, -height)
                        : new Rhino.Geometry.Vector3d(0, 0, height);

                    Rhino.Geometry.Brep brep_extruded = r.Faces[0].CreateExtrusion(new Rhino.Geometry.Line(Rhino.Geometry.Point3d.Origin, ray).ToNurbsCurve(), true);
                    if (brep_extruded != null)
                    {
                        result.Add(brep_extruded, path);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one flat rectangle per path at the world origin. Its width is the length of the
        /// branch's first curve and its height is the first value in the heights branch. Returns
        /// the rectangles, the world XY plane each is drawn on, and the widths.
        /// </summary>
        internal static (Grasshopper.DataTree<Rhino.Geometry.Brep>, Grasshopper.DataTree<Rhino.Geometry.Plane>, Grasshopper.DataTree<double>) BuildWallRects(Grasshopper.DataTree<Rhino.Geometry.Curve> openCrv,Grasshopper.DataTree<double> heights)
        {
            var rect_brep=new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            var rect_plane=new Grasshopper.DataTree<Rhino.Geometry.Plane>();
            var rect_W=new Grasshopper.DataTree<double>();

            foreach (Grasshopper.Kernel.Data.GH_Path path in openCrv.Paths)
            {
                List<Rhino.Geometry.Curve> crvs=openCrv.Branch(path);
                // Empty branches, and branches whose first curve is null, produce nothing in any
                // of the three outputs. The outputs therefore stay aligned path by path.
                if (crvs.Count==0 || crvs[0]==null) continue;

                double W=crvs[0].GetLength();
                double H=heights.Branch(path)[0];

                var plane=Rhino.Geometry.Plane.WorldXY;

                // For example, a curve 5 long with height 3 gives corners (0,0), (5,0), (5,3) and
                // (0,3) in XY.
                var brep=Rhino.Geometry.Brep.CreateFromCornerPoints(
                    new Rhino.Geometry.Point3d(0.0,0.0,0.0),
                    new Rhino.Geometry.Point3d(W,0.0,0.0),
                    new Rhino.Geometry.Point3d(W,H,0.0),
                    new Rhino.Geometry.Point3d(0.0,H,0.0),
                    Tol());

                rect_brep.Add(brep,path);
                rect_plane.Add(plane,path);
                rect_W.Add(W,path);
            }

            return (rect_brep,rect_plane,rect_W);
        }

        /// <summary>
        /// Lays flattened pieces out on sheets that are length by width in size. The widSrf_final
        /// pieces are nested first without rotation, followed by the other pieces. The sheets are
        /// drawn in a row to the right, starting above the global bounding box. Returns the placed
        /// pieces, sheet outlines, labels, placed flattened pieces and moved frames.
        /// </summary>
        internal static (Grasshopper.DataTree<Rhino.Geometry.Brep>, Grasshopper.DataTree<Rhino.Geometry.Curve>, Grasshopper.DataTree<Rhino.Geometry.TextEntity>,Grasshopper.DataTree<Rhino.Geometry.Brep>,Grasshopper.DataTree<Rhino.Geometry.Plane>) NestBuilding(
                Grasshopper.DataTree<Rhino.Geometry.Brep> widSrf_final,
                Grasshopper.DataTree<Rhino.Geometry.Plane> frames,
                Grasshopper.DataTree<Rhino.Geometry.Brep> flattenBrep_crv,
                double length,
                double width,
                Rhino.Geometry.BoundingBox globalBB
            )
        {
            var Sheets_Brep = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            var Sheets_Rect = new Grasshopper.DataTree<Rhino.Geometry.Curve>();
            var Sheets_Label = new Grasshopper.DataTree<Rhino.Geometry.TextEntity>();
            var Sheets_BrepNest = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            var Sheets_FrameNest = new Grasshopper.DataTree<Rhino.Geometry.Plane>();

            if (widSrf_final == null || widSrf_final.DataCount == 0)
                return (Sheets_Brep, Sheets_Rect, Sheets_Label, Sheets_BrepNest, Sheets_FrameNest);

            var flatItems = new List<SheetItem>();
            var flatCount = new Dictionary<string,int>();

            if (flattenBrep_crv != null)
            {
                foreach (Grasshopper.Kernel.Data.GH_Path path in flattenBrep_crv.Paths)
                {
                    int localIndex=0;
                    foreach (Rhino.Geometry.Brep flat in flattenBrep_crv.Branch(path))
                    {
                        var bb=flat.GetBoundingBox(true);
                        double W=bb.Max.X-bb.Min.X;
                        double H=bb.Max.Y-bb.Min.Y;

                        flatItems.Add(new SheetItem
                        {
                            Brep=flat,W=W,H=H,
                            Path=path,Index=localIndex
                        });
                        localIndex++;
                    }
                    flatCount[path.ToString()]=localIndex;
                }
            }

            var widItems=new List<SheetItem>();
            foreach (Grasshopper.Kernel.Data.GH_Path path in widSrf_final.Paths)
            {
                // Piece numbers continue after the flattened count for the same path. A path with
                // 3 flattened pieces numbers its other pieces 3, 4 and so on, so their labels
                // never repeat.
                int startIndex=flatCount.TryGetValue(path.ToString(),out int found)?found:0;

                var breps=widSrf_final.Branch(path);
                var frameList=frames!=null?frames.Branch(path):null;

                for (int i=0;i<breps.Count;i++)
                {
                    var b=breps[i];
                    var bb=b.GetBoundingBox(true);
                    double W=bb.Max.X-bb.Min.X;
                    double H=bb.Max.Y-bb.Min.Y;

                    widItems.Add(new SheetItem
                    {
                        Brep=b,W=W,H=H,
                        Path=path,
                        Index=startIndex,
                        Frame=frameList!=null && i<frameList.Count?frameList[i]:Rhino.Geometry.Plane.WorldXY
                    });
                    startIndex++;
                }
            }

            double margin=30.0;
            double itemGap=20.0;

            // Both placements use the sheet size minus the margin on each side. For example, 1000
            // by 600 gives 940 by 540.
            var placedFlat=BL_Place_NoRotate(flatItems,length-margin*2,width-margin*2,itemGap,-1);

            // With no flattened pieces this is -1, so the shift below is zero.
            int flatMaxSheet=placedFlat.Count>0?placedFlat.Max(p => p.SheetIndex):-1;
            var placedWid=BL_Place(widItems,length-margin*2,width-margin*2,itemGap);

            // Shifts the other pieces' sheet numbers to follow the last sheet used by the
            // flattened pieces, so the two groups never share a sheet.
            foreach (var p in placedWid)
                p.SheetIndex+=(flatMaxSheet+1);

            var allPlaced = new List<PlacedItem>();
            allPlaced.AddRange(placedWid);
            allPlaced.AddRange(placedFlat);

            if (allPlaced.Count==0)
                return (Sheets_Brep, Sheets_Rect, Sheets_Label, Sheets_BrepNest, Sheets_FrameNest);

            int sheetCount=allPlaced.Max(p => p.SheetIndex)+1;
            for (int s = 0; s < sheetCount; s++)
            {
                var gp=new Grasshopper.Kernel.Data.GH_Path(s);

                // Sheets sit side by side along X, each one sheet length plus the item gap to the
                // right of the one before.
                double shiftX=s*(length+itemGap);

                var baseOrigin=new Rhino.Geometry.Point3d(globalBB.Min.X+shiftX,globalBB.Max.Y+itemGap,globalBB.Min.Z);
                var basePlane=new Rhino.Geometry.Plane(baseOrigin,Rhino.Geometry.Vector3d.XAxis,Rhino.Geometry.Vector3d.YAxis);
                var rect=new Rhino.Geometry.Rectangle3d(basePlane,length,width);

                Sheets_Rect.Add(rect.ToNurbsCurve(),gp);

                foreach (var placed in placedFlat.Where(p => p.SheetIndex==s))
                {
                    var item=placed.Item;
                    var b=item.Brep.DuplicateBrep();

                    var bb=b.GetBoundingBox(true);
                    // Moves the piece so that its bounding-box corner lands at the sheet origin,
                    // plus the margin, plus its placed position.
                    var move=new Rhino.Geometry.Vector3d(baseOrigin.X+margin+placed.X-bb.Min.X,baseOrigin.Y+margin+placed.Y-bb.Min.Y,0.0);
                    b.Transform(Rhino.Geometry.Transform.Translation(move));

                    Sheets_BrepNest.Add(b,gp);

                    var bb2=b.GetBoundingBox(true);
                    // Labels sit 12 units above the top of the piece. The text is the first path
                    // index and the piece number.
                    var labelOrigin=new Rhino.Geometry.Point3d(bb2.Min.X,bb2.Max.Y+12.0,bb2.Min.Z);
                    var te=new Rhino.Geometry.TextEntity();

                    te.Plane=new Rhino.Geometry.Plane(labelOrigin,Rhino.Geometry.Vector3d.ZAxis);
                    te.PlainText=$"{item.Path.Indices[0]}-{item.Index}";
                    te.TextHeight=7.0;
                    Sheets_Label.Add(te,gp);
                }

                foreach (var placed in placedWid.Where(p => p.SheetIndex==s))
                {
                    var item=placed.Item;
                    var b=item.Brep.DuplicateBrep();

                    // Plane is a struct, so transforming this local copy does not change the
                    // stored item's frame.
                    var frame=item.Frame;
                    
                    var bb = b.GetBoundingBox(true);

                    if (item.Rotated)
                    {
                        // A rotated piece is turned 90 degrees about its bounding-box corner, and
                        // its frame is turned with it. The box is then measured again so that the
                        // move below uses the rotated extent.
                        var pivot = new Rhino.Geometry.Point3d(bb.Min.X,bb.Min.Y,bb.Min.Z);
                        var rotate = Rhino.Geometry.Transform.Rotation(Math.PI/2.0,Rhino.Geometry.Vector3d.ZAxis,pivot);
                        b.Transform(rotate);
                        frame.Transform(rotate);

                        bb = b.GetBoundingBox(true);
                    }

                    var move=new Rhino.Geometry.Vector3d(baseOrigin.X+margin+placed.X-bb.Min.X,baseOrigin.Y+margin+placed.Y-bb.Min.Y,0.0);
                    var translation = Rhino.Geometry.Transform.Translation(move);
                    b.Transform(translation);
                    frame.Transform(translation);

                    Sheets_Brep.Add(b,gp);
                    // Frames are stored under the piece's own path, not the sheet path, so they
                    // can be matched back to their source branch.
                    Sheets_FrameNest.Add(frame,item.Path);

                    var bb2 = b.GetBoundingBox(true);
                    var labelOrigin=new Rhino.Geometry.Point3d(bb2.Min.X, bb2.Max.Y+12.0, bb2.Min.Z);
                    var te=new Rhino.Geometry.TextEntity();

                    te.Plane=new Rhino.Geometry.Plane(labelOrigin,Rhino.Geometry.Vector3d.ZAxis);
                    te.PlainText = $"{item.Path.Indices[0]}-{item.Index}";
                    te.TextHeight=7.0;
                    Sheets_Label.Add(te,gp);
                }
            }

            return (Sheets_Brep,Sheets_Rect,Sheets_Label,Sheets_BrepNest,Sheets_FrameNest);
        }
    }
}

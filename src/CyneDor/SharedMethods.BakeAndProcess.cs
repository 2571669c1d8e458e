/*
 * Adds geometry to the active Rhino document and runs the wall and slab pipelines built from this
 * class's other helpers. BakeObject, PaintCrv and PaintText each look up a parent layer and a
 * child layer by full path and create any that are missing. They then add the objects, converting
 * them to document units when NeedsUnitConversion is true, and redraw the views. ProcessWall and
 * ProcessSlab chain many helper calls in a fixed order, with each step's DataTree feeding the
 * next, and report progress through an optional callback. JoinSurface reduces each branch to the
 * single largest joined brep.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        // ══════════════════════════════════════════════════════════════
        //  Output
        // ══════════════════════════════════════════════════════════════

        /// <summary>
        /// Bakes a brep DataTree into the Rhino document with a structured layer hierarchy.
        /// </summary>
        internal static void BakeObject(DataTree<Brep> input, string layerName, string? upperLayer = null)
        {
            // A null or empty tree returns before any layer is created, so nothing is added and
            // the views are not redrawn.
            if (input == null || input.DataCount == 0) return;

            // Every layer lookup, layer creation and object add below goes to this one document,
            // so the caller must have an active document open.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            string actualLayerName;

            // Ensure the parent layer exists before we try to create sub-layers.
            if (string.IsNullOrEmpty(upperLayer))
            {
                actualLayerName = layerName;
                // FindByFullPath returns -1 when no layer has this path, and only then is a new
                // top-level layer added.
                int layerIdx = doc.Layers.FindByFullPath(actualLayerName, -1);
                if (layerIdx == -1) { Layer newLayer = new Layer(); newLayer.Name = layerName; layerIdx = doc.Layers.Add(newLayer); }
            }
            else
            {
                int upperLayerIdx = doc.Layers.FindByFullPath(upperLayer, -1);
                // A missing upper layer is created at the top level, and its index is kept so the
                // child layer can take its Id as parent.
                if (upperLayerIdx == -1) { Layer newLayer = new Layer(); newLayer.Name = upperLayer; upperLayerIdx = doc.Layers.Add(newLayer); }
                // With upperLayer "Wall" and layerName "A", the child's full path is "Wall::A",
                // and the brep sub-layers below hang under it.
                actualLayerName = upperLayer + "::" + layerName;
                int subLayerIdx = doc.Layers.FindByFullPath(actualLayerName, -1);
                // The child layer is created only if it is not already present. On later calls the
                // existing layer is reused, so repeated bakes add objects to the same layers.
                if (subLayerIdx == -1) { Layer newLayer = new Layer(); newLayer.Name = layerName; newLayer.ParentLayerId = doc.Layers[upperLayerIdx].Id; subLayerIdx = doc.Layers.Add(newLayer); }
            }

            // Walk the DataTree and bake each brep to its own sub-layer.
            foreach (var path in input.Paths)
            {
                var branch = input.Branch(path);
                // Only the first path index is used. Path {3;1} gives 3, so paths {3;0} and {3;1}
                // both map item 0 to a sub-layer named "3-0", and their breps share that layer.
                int chunkCounter = path.Indices[0];  // first-level index becomes the sub-layer number

                for (int i = 0; i < branch.Count; i++)
                {
                    // BakeObject handles doc-units bake from mm-based stored geometry
                    var brep = branch[i];
                    if (brep != null)
                    {
                        // For chunk 3 and item 2 the sub-layer is "3-2", under the full path built
                        // on the next line, such as "Wall::A::3-2".
                        string sub_subLayer = chunkCounter.ToString() + "-" + i.ToString();
                        string full = actualLayerName + "::" + sub_subLayer;
                        int subLayerIdx2 = doc.Layers.FindByFullPath(full, -1);
                        if (subLayerIdx2 == -1)
                        {
                            Layer newLayer = new Layer();
                            newLayer.Name = sub_subLayer;
                            // The parent index is looked up again by path. That path was ensured
                            // above, so the lookup finds either the layer just created or the one
                            // already there.
                            newLayer.ParentLayerId = doc.Layers[doc.Layers.FindByFullPath(actualLayerName, -1)].Id;
                            subLayerIdx2 = doc.Layers.Add(newLayer);
                        }

                        ObjectAttributes attributes = new ObjectAttributes();
                        attributes.LayerIndex = subLayerIdx2;

                        // When no conversion is needed, the caller's brep object is passed to
                        // AddBrep as it is.
                        Brep bakedBrep = brep;
                        if (NeedsUnitConversion())
                        {
                            // The brep is duplicated before Transform so the caller's geometry in
                            // the tree keeps its original units.
                            bakedBrep = brep.DuplicateBrep();
                            bakedBrep.Transform(ToDocUnits());
                        }

                        doc.Objects.AddBrep(bakedBrep, attributes);
                    }
                }
            }

            // The views are redrawn once, after all breps are added, rather than after each add.
            doc.Views.Redraw();
        }

        /// <summary>
        /// Returns true if the DataTree contains at least one non-null Brep.
        /// </summary>
        internal static bool HasPieces(DataTree<Brep>? pieces)
        {
            // AllData flattens every branch into one list. The tree counts as having pieces if any
            // item is non-null, so a tree holding only nulls returns false.
            if (pieces != null && pieces.AllData().Exists(b => b != null)) return true;
            // On false the message is written to the Rhino command line, so callers can simply
            // return without reporting anything themselves.
            Rhino.RhinoApp.WriteLine("LaserFish: No pieces were generated.");
            return false;
        }

        /// <summary>
        /// Sorts the loop curves of each brep face by loop type:
        /// outer loops into the first tree, inner loops into the second.
        /// </summary>
        internal static (DataTree<Curve> outerCurves, DataTree<Curve> innerCurves) Sort_InOrOut(DataTree<Brep> objectBreps)
        {
            // Both result trees use the input brep's path for each curve, so loops from one branch
            // stay grouped under the same path.
            var outerLines = new DataTree<Curve>();
            var innerLines = new DataTree<Curve>();

            foreach (GH_Path path in objectBreps.Paths)
            {
                var branch = objectBreps.Branch(path);
                foreach (var o in branch)
                {
                    if (o == null) continue;
                    foreach (var face in o.Faces)
                    {
                        foreach (var loop in face.Loops)
                        {
                            // To3dCurve can return null, and those loops are skipped.
                            var crv = loop.To3dCurve();
                            if (crv != null)
                            {
                                // Outer loops go to the first returned tree and inner loops to the
                                // second. Loops of other types are dropped.
                                if (loop.LoopType == BrepLoopType.Outer)
                                    outerLines.Add(crv, path);
                                else if (loop.LoopType == BrepLoopType.Inner)
                                    innerLines.Add(crv, path);
                            }
                        }
                    }
                }
            }

            return (outerLines, innerLines);
        }

        /// <summary>
        /// Bakes a Curve DataTree to the document on a colored sub-layer.
        /// Mirrors BakeObject's structure but uses Curve instead of Brep.
        /// </summary>
        internal static void PaintCrv(DataTree<Curve> input,
            string layerName_upper, string layerName_lower,
            (int red, int green, int blue) color)
        {
            // Unlike BakeObject there is no guard for an empty tree. Called with an empty tree,
            // the layers are still created and the views redrawn.
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            // A missing upper layer is created with default settings, and only the child layer
            // gets the requested color.
            int upperLayer = doc.Layers.FindByFullPath(layerName_upper, -1);
            if (upperLayer == -1)
            {
                Layer newLayer = new Layer();
                newLayer.Name = layerName_upper;
                upperLayer = doc.Layers.Add(newLayer);
            }

            string actualLayerName = layerName_upper + "::" + layerName_lower;
            int subLayer = doc.Layers.FindByFullPath(actualLayerName, -1);
            // The color is applied only when the child layer is created. If the layer exists
            // already, it keeps its current color and the color argument has no effect.
            if (subLayer == -1)
            {
                Layer newLayer = new Layer();
                newLayer.Name = layerName_lower;
                newLayer.ParentLayerId = doc.Layers[upperLayer].Id;
                newLayer.Color = Color.FromArgb(color.red, color.green, color.blue);
                subLayer = doc.Layers.Add(newLayer);
            }

            // One attributes object is shared by all curves. ColorFromLayer makes each curve
            // display the child layer's color instead of its own.
            ObjectAttributes attributes = new ObjectAttributes();
            attributes.LayerIndex = subLayer;
            attributes.ColorSource = ObjectColorSource.ColorFromLayer;

            foreach (var path in input.Paths)
            {
                var branch = input.Branch(path);
                foreach (var crv in branch)
                    if (crv != null) { var c = crv; if (NeedsUnitConversion()) { c = crv.DuplicateCurve(); c.Transform(ToDocUnits()); } doc.Objects.AddCurve(c, attributes); }
            }

            doc.Views.Redraw();
        }

        /// <summary>
        /// Bakes a TextEntity DataTree to the document on a colored sub-layer.
        /// Mirrors BakeObject's structure but uses TextEntity instead of Brep.
        /// </summary>
        internal static void PaintText(DataTree<TextEntity> input,
            string layerName_upper, string layerName_lower,
            (int red, int green, int blue) color)
        {
            // Works like PaintCrv, including the layer color being set only on creation, but takes
            // text entities and also corrects the text height.
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            int upperLayer = doc.Layers.FindByFullPath(layerName_upper, -1);
            if (upperLayer == -1)
            {
                Layer newLayer = new Layer();
                newLayer.Name = layerName_upper;
                upperLayer = doc.Layers.Add(newLayer);
            }

            string actualLayerName = layerName_upper + "::" + layerName_lower;
            int subLayer = doc.Layers.FindByFullPath(actualLayerName, -1);
            if (subLayer == -1)
            {
                Layer newLayer = new Layer();
                newLayer.Name = layerName_lower;
                newLayer.ParentLayerId = doc.Layers[upperLayer].Id;
                newLayer.Color = Color.FromArgb(color.red, color.green, color.blue);
                subLayer = doc.Layers.Add(newLayer);
            }

            ObjectAttributes attributes = new ObjectAttributes();
            attributes.LayerIndex = subLayer;
            attributes.ColorSource = ObjectColorSource.ColorFromLayer;

            foreach (var path in input.Paths)
            {
                var branch = input.Branch(path);
                foreach (var text in branch)
                {
                    if (text != null)
                    {
                        var t = text;
                        if (NeedsUnitConversion())
                        {
                            // The height is read before the transform, because the new height is
                            // computed from the original value rather than from the transformed
                            // entity.
                            double originalHeight = text.TextHeight;
                            // Duplicate returns a GeometryBase, so the result is cast back to
                            // TextEntity before its text properties are set.
                            t = text.Duplicate() as TextEntity;
                            t.Transform(ToDocUnits());
                            // The height is set explicitly from the saved value. With a UnitToMm
                            // of 10, a stored height of 5 becomes 0.5.
                            t.TextHeight = originalHeight / UnitToMm;
                        }
                        // When no conversion is needed, the caller's own entity is passed to
                        // AddText.
                        doc.Objects.AddText(t, attributes);
                    }
                }
            }

            doc.Views.Redraw();
        }

        /// <summary>
        /// Builds wall pieces from the input breps: derives base lines, thickens and joins
        /// the walls, computes the corner cuts and returns extruded and flattened results.
        /// </summary>
        internal static (DataTree<Brep> browse, DataTree<Brep> curve, DataTree<Brep> flatten, DataTree<Brep> clean, DataTree<Brep> flattenClean, DataTree<Brep> clash) ProcessWall(
            DataTree<Brep> inputTree, double material_length, double material_width, double material_thickness, double curve_distance,
            DataTree<Rhino.Geometry.BoundingBox> boundingBox,
            Action<int>? reportProgress = null)
        {
            // An empty or null input returns six nulls rather than empty trees, unlike
            // ProcessSlab, so callers must null-check each result.
            if (inputTree == null || inputTree.DataCount == 0)
                return (null, null, null, null, null, null);

            // The input outline is turned into breps and then back into curves. Both forms are
            // used later: brepOutlineCrv is passed to every ConnectLine and ConnectLine_crv call.
            DataTree<Brep> brepOutline = LineToBrep(BrepOutline(inputTree, false));
            DataTree<Curve> brepOutlineCrv = BrepToLine(brepOutline);
            // Progress is reported only at fixed points: 10, 60, 78, 90 and 100.
            if (reportProgress != null) reportProgress(10);


            DataTree<Curve> outlineLines = LowerBranch(SpliteCurve(UpperBranch(brepOutlineCrv), UpperBranch(brepOutline)));
            (DataTree<Brep> isCurveOut, DataTree<Brep> notCurveOut) = IsCurveSrf(brepOutline, outlineLines);
            DataTree<Brep> curveSurface = UpperBranch(isCurveOut);
            DataTree<Brep> unvalidCurveSurface = UpperBranch(notCurveOut);
            DataTree<Curve> notCurveBrepToLine = BrepToLine(curveSurface);

            (DataTree<Curve> vaildlines, DataTree<Curve> unvaildlines) curveInBreps = LineLookLikeCrv(unvalidCurveSurface);
            DataTree<Curve> convertLines = curveInBreps.vaildlines;
            DataTree<Curve> unvalidCrv = curveInBreps.unvaildlines;

            (DataTree<Brep> Breps, DataTree<Curve> drawLine, DataTree<Curve> unvalidLine, DataTree<Curve> filterDrawLine) cleanCurveOut = CleanedCrv(unvalidCurveSurface, convertLines, unvalidCrv);
            // Only drawLine and filterDrawLine are used from CleanedCrv. drawLine yields the
            // middle lines, and filterDrawLine (vocEdge) is merged into the base lines later.
            DataTree<Curve> drawLine = cleanCurveOut.drawLine;
            DataTree<Curve> vocEdge = cleanCurveOut.filterDrawLine;
            // These middle lines seed the connection tree, are passed to every ConnectLine pass,
            // and are passed again to ConnectLine_crv.
            DataTree<Curve> middleLineForE_out_wall = LowerBranch(MiddleCrv(drawLine));

            (DataTree<Curve> flatLine, DataTree<Curve> vertLine, DataTree<Curve> rotateLine) seperateCurve = SeperateCrv(notCurveBrepToLine);
            DataTree<Curve> flatLines = seperateCurve.flatLine;
            DataTree<Curve> flatVertLines = seperateCurve.vertLine;
            DataTree<Curve> rotateLines = seperateCurve.rotateLine;

            (DataTree<Point3d> smallLines, DataTree<Point3d> biggerLines, DataTree<Curve> longstLine) flatLinesGroup = Divide1Crv(flatLines);
            // Only the longest lines are used from Divide1Crv and DivideMultiCrv, and their point
            // trees are discarded.
            DataTree<Curve> longstLineForE_d_wallEdgeLines = flatLinesGroup.longstLine;
            (DataTree<Point3d> smallLines, DataTree<Point3d> biggerLines, DataTree<Curve> longstLine) smallLinesGroup = DivideMultiCrv(flatVertLines, rotateLines);
            DataTree<Curve> longstLineForEWallEdgeLines = smallLinesGroup.longstLine;

            (DataTree<Curve> brepslongstLines, DataTree<Brep> breps) srfWithLongLines = DivideSrf(curveSurface, longstLineForE_d_wallEdgeLines, longstLineForEWallEdgeLines);
            DataTree<Curve> srfWithLongstLines = srfWithLongLines.brepslongstLines;
            (DataTree<Curve> vaildSmallLines, DataTree<Curve> squareLines, DataTree<Curve> unvaildSmallLines) smallLinesAndSrf = Piece(srfWithLongLines.breps, srfWithLongstLines);
            DataTree<Curve> vaildSmallLines = smallLinesAndSrf.vaildSmallLines;
            DataTree<Curve> squareLines = smallLinesAndSrf.squareLines;
            DataTree<Curve> unvaildSmallLines = smallLinesAndSrf.unvaildSmallLines;
            DataTree<Curve> vaildNearlySuqareLines = SquareLine(squareLines, srfWithLongstLines);
            (DataTree<Curve> notTouchedCrv, DataTree<Curve> touchedCrv, DataTree<Point3d> touchedPt, DataTree<Curve> touchedTrgCrv) notTouchedCrvs = Divide_elseCrv(unvaildSmallLines, srfWithLongstLines);
            DataTree<Curve> notTouchedCrv = notTouchedCrvs.notTouchedCrv;
            DataTree<Curve> touchedCrv = notTouchedCrvs.touchedCrv;
            DataTree<Point3d> touchedPt = notTouchedCrvs.touchedPt;
            DataTree<Curve> touchedTrgCrv = notTouchedCrvs.touchedTrgCrv;

            (DataTree<Curve> notDumpedCrv, DataTree<Curve> hasDumpedCrv, DataTree<Curve> dumpedCrv, DataTree<Curve> otherCrv) DumpCrvs = Splite_elsCrv(unvaildSmallLines, notTouchedCrv, srfWithLongstLines, touchedCrv);
            DataTree<Curve> dumpedCrv = DumpCrvs.dumpedCrv;

            // extendCrv gathers the near-square lines, both kinds of dump lines and the touched
            // lines. Touched_line uses it to extend lines, and only its third result is kept.
            DataTree<Curve> extendCrv = new DataTree<Curve>();
            extendCrv.MergeTree(vaildNearlySuqareLines);
            extendCrv.MergeTree(DumpCrvs.notDumpedCrv);
            extendCrv.MergeTree(DumpCrvs.hasDumpedCrv);
            extendCrv.MergeTree(touchedTrgCrv);
            DataTree<Curve> lines2EXT = Touched_line(dumpedCrv, touchedCrv, touchedPt, extendCrv, srfWithLongstLines).Item3;
            DataTree<Curve> linesALL1 = new DataTree<Curve>();
            linesALL1.MergeTree(lines2EXT);
            linesALL1.MergeTree(extendCrv);
            // Duplicates are removed once the extended lines and their sources are combined.
            DataTree<Curve> unQCrv = DelDupCrv(linesALL1);

            DataTree<Curve> uSrflongestEdgelines = Surround_line(vaildSmallLines, unQCrv);
            DataTree<Curve> LineAfterConnect = new DataTree<Curve>();
            int ltCon = 0;

            // LineAfterConnect is still empty when it is merged here, so this tree starts with the
            // unconnected lines and the middle lines; the loop below adds each pass's lines.
            DataTree<Curve> extendUnion2NotConvert = new DataTree<Curve>();
            extendUnion2NotConvert.MergeTree(LowerBranch(unQCrv));
            extendUnion2NotConvert.MergeTree(LowerBranch(uSrflongestEdgelines));
            extendUnion2NotConvert.MergeTree(LowerBranch(LineAfterConnect));
            extendUnion2NotConvert.MergeTree(middleLineForE_out_wall);
            // ConnectLine is called at most seven times: ltCon is tested from 0 through 6. Each
            // pass's lines join the next pass's input, so only ends still free are extended. It
            // stops early once a call returns nothing.
            do
            {
                // Each pass gets the outline curves, the growing line tree and the same middle
                // lines. Its output is recorded in LineAfterConnect and also fed back as input.
                DataTree<Curve> connectedLines = ConnectLine(brepOutlineCrv, extendUnion2NotConvert, middleLineForE_out_wall);
                if (connectedLines == null || connectedLines.DataCount == 0) break;
                LineAfterConnect.MergeTree(connectedLines);
                extendUnion2NotConvert.MergeTree(connectedLines);
            } while (ltCon++ <= 5);
            // This tree is rebuilt without the middle lines, and the lines collected over all
            // passes are deduplicated before being merged in.
            DataTree<Curve> extendUnion2 = new DataTree<Curve>();
            extendUnion2.MergeTree(LowerBranch(unQCrv));
            extendUnion2.MergeTree(LowerBranch(uSrflongestEdgelines));
            extendUnion2.MergeTree(LowerBranch(DelDupCrv(LineAfterConnect)));

            // The vocEdge lines are added after CleanCrv, so they are not cleaned by it.
            DataTree<Curve> baseLine = CleanCrv(FinalLine(extendUnion2));
            baseLine.MergeTree(LowerBranch(vocEdge));

            // The connected base line is derived from baseLine including the vocEdge lines. It
            // drives a second chain that runs alongside the first and yields the cut plate base at
            // the end.
            DataTree<Curve> connectedBaseLine = ConnectLine_crv(brepOutlineCrv, baseLine, middleLineForE_out_wall);

            // First chain: the base lines are extruded within the bounding boxes and bounded
            // against the input breps to make the hooked wall surfaces.
            DataTree<Surface> baseSurface = ExtrudeCrv(baseLine, boundingBox);
            DataTree<Curve> baseEdge = Border_1(baseSurface, inputTree);
            DataTree<Curve> verticLines = IntersectVertic(VerticLine(baseSurface), inputTree);
            DataTree<Curve> plus_in_out_bd = Border_2(baseEdge, verticLines);
            DataTree<Brep> plus_hook = WallSurface(plus_in_out_bd);
            // The wall surfaces are thickened by the material thickness before being unioned.
            DataTree<Brep> thickBase = LowerBranch(Union(ThickWall(UpperBranch(plus_hook), material_thickness)));
            (DataTree<Brep> surface, DataTree<int> wallsrf_idxs) baseBtwnSrf = ConerBrep(BaseVerticPt(verticLines, plus_hook), plus_hook, material_thickness);
            DataTree<Brep> wallSlita = baseBtwnSrf.surface;
            DataTree<int> wallSlitIdx = baseBtwnSrf.wallsrf_idxs;
            DataTree<Brep> obtuseHooksWall = UnionOneByOne(thickBase, wallSlita, wallSlitIdx);
            if (reportProgress != null) reportProgress(60);

            // Second chain: it uses the same steps as the first chain up to the border step, but
            // starts from the connected base lines.
            DataTree<Surface> connectedBaseSurface = ExtrudeCrv(connectedBaseLine, boundingBox);
            DataTree<Curve> connectedBaseEdge = Border_1(connectedBaseSurface, inputTree);
            DataTree<Curve> connectedBaseVericPt = IntersectVertic(VerticLine(connectedBaseSurface), inputTree);
            DataTree<Curve> connectedBasePlusBd = Border_2(connectedBaseEdge, connectedBaseVericPt);

            DataTree<Brep> connectedBaseBrep = new DataTree<Brep>();
            // ExtrudeCrv yields surfaces, so each one is converted to a brep under its own path
            // before being passed to CutSurface.
            foreach (GH_Path cPath in connectedBaseSurface.Paths)
                foreach (var cSurf in connectedBaseSurface.Branch(cPath))
                    connectedBaseBrep.Add(cSurf.ToBrep(), cPath);

            DataTree<Brep> connectedBaseThickness = LowerBranch(Union(
                ThickWall(UpperBranch(DivideCrvConcaveConvex(
                    SelectVaildSrf(CutSurface(connectedBaseBrep, connectedBasePlusBd), connectedBasePlusBd), connectedBaseLine)), material_thickness)));

            // The intersections between the thickened connected walls are used as split lines on
            // the next line.
            DataTree<Curve> wall_Intersect = ConnectIntersection(connectedBaseThickness);
            DataTree<Brep> cutted_cpPlateBase = LowerBranch(SplitByLines(UpperBranch(connectedBaseThickness), wall_Intersect));

            // The outline of the finished hook walls drives all corner cut classification below.
            // Its brep form, prodBrep, is used to test the cuts.
            DataTree<Curve> product = BrepOutline(obtuseHooksWall, false);
            DataTree<Brep> prodBrep = LineToBrep(product);
            (DataTree<Curve> concCrvs, DataTree<Curve> convCrvs, DataTree<Curve> botnCrvs) classifiedEdges = SeperateCrv(product);
            DataTree<Curve> concCrvs = classifiedEdges.concCrvs;
            DataTree<Curve> convCrvs = classifiedEdges.convCrvs;
            DataTree<Curve> botnCrvs = classifiedEdges.botnCrvs;
            DataTree<Point3d> fullPtView = new DataTree<Point3d>();
            // Concave and Convex are called once for their points and again for their linked
            // edges, so each computation runs twice per edge set.
            fullPtView.MergeTree(Concave(concCrvs).Item1);
            fullPtView.MergeTree(Concave(convCrvs).Item1);
            fullPtView.MergeTree(Convex(botnCrvs).Item1);
            DataTree<(Point3d, int, int, Polyline)> ptLinked2SegmEdge = new DataTree<(Point3d, int, int, Polyline)>();
            ptLinked2SegmEdge.MergeTree(Concave(concCrvs).Item2);
            ptLinked2SegmEdge.MergeTree(Concave(convCrvs).Item2);
            ptLinked2SegmEdge.MergeTree(Convex(botnCrvs).Item2);
            (DataTree<Point3d> rightPts, DataTree<Point3d> acutePts, DataTree<Point3d> obtusePts, DataTree<(Point3d, int, int, Polyline polyline)> rightEdges, DataTree<(Point3d, int, int, Polyline polyline)> acuteEdges, DataTree<(Point3d, int, int, Polyline polyline)> obtuseEdges) rA3EdgesGroup = IsRightAngle(ptLinked2SegmEdge);
            DataTree<Point3d> acutePts = rA3EdgesGroup.acutePts;
            DataTree<Point3d> obtusePts = rA3EdgesGroup.obtusePts;
            DataTree<Point3d> rightPts = rA3EdgesGroup.rightPts;
            DataTree<(Point3d, int, int, Polyline)> acutePtswithEdge = rA3EdgesGroup.acuteEdges;
            DataTree<(Point3d, int, int, Polyline)> obtusePtswithEdge = rA3EdgesGroup.obtuseEdges;
            DataTree<(Point3d, int, int, Polyline)> rightPtswithEdge = rA3EdgesGroup.rightEdges;
            (DataTree<Point3d> obtaintedRightPts, DataTree<Curve> extRightPart) cutRightPrt = CutLines_right(rightPtswithEdge, product, prodBrep, rightPts, material_thickness);
            DataTree<Curve> extRightPart = cutRightPrt.extRightPart;
            (DataTree<(int, Curve)> cutCrvs, DataTree<Point3d> startPts, DataTree<Point3d> endPts) acuteBaseEdgeGroup = BaseCut_acute(concCrvs, null, acutePts, acutePtswithEdge);
            DataTree<(int, Curve)> concCrvs4acute_base = acuteBaseEdgeGroup.cutCrvs;
            (DataTree<(int, Curve)> cutCrvs, DataTree<Point3d> startPts, DataTree<Point3d> endPts) acuteEdgeGroup = BaseCut_acute(convCrvs, botnCrvs, acutePts, acutePtswithEdge);
            DataTree<(int, Curve)> convCrvs4acute = acuteEdgeGroup.cutCrvs;
            DataTree<(int, Curve)> concAndConvCrvs4acuteOneside = new DataTree<(int, Curve)>();
            concAndConvCrvs4acuteOneside.MergeTree(concCrvs4acute_base);
            concAndConvCrvs4acuteOneside.MergeTree(convCrvs4acute);

            (DataTree<(int, Curve)> cutCrvs, DataTree<Point3d> startPts, DataTree<Point3d> endPts) ovtuseBaseEdgeGroup = BaseCut_obtuse(concCrvs, null, obtusePts, obtusePtswithEdge);
            DataTree<(int, Curve)> concCrvs4obtuse_base = ovtuseBaseEdgeGroup.cutCrvs;
            (DataTree<(int, Curve)> cutCrvs, DataTree<Point3d> startPts, DataTree<Point3d> endPts) obtuseEdgeGroup = BaseCut_obtuse(convCrvs, botnCrvs, obtusePts, obtusePtswithEdge);
            DataTree<(int, Curve)> convCrvs4obtuse = obtuseEdgeGroup.cutCrvs;
            DataTree<(int, Curve)> concAndConvCrvs4obtuseOneside = new DataTree<(int, Curve)>();
            concAndConvCrvs4obtuseOneside.MergeTree(concCrvs4obtuse_base);
            concAndConvCrvs4obtuseOneside.MergeTree(convCrvs4obtuse);

            // Only the second result of each cut routine, the extended cut lines, is kept.
            DataTree<Curve> extAcutePart = CutLines_acute(acutePtswithEdge, product, prodBrep, acutePts, concAndConvCrvs4acuteOneside).Item2;
            DataTree<Curve> extObtusePart = CutLines_obtuse(obtusePtswithEdge, product, prodBrep, obtusePts, concAndConvCrvs4obtuseOneside).Item2;

            // The right-angle cuts are passed only through CleanRightCut, which also sees the
            // acute and obtuse cuts. Its output takes their place in the merge below.
            DataTree<Curve> unvalidCuts = CleanRightCut(rightPts, extRightPart, extAcutePart, extObtusePart);
            DataTree<Curve> mildAllCut = new DataTree<Curve>();
            mildAllCut.MergeTree(unvalidCuts);
            mildAllCut.MergeTree(extAcutePart);
            mildAllCut.MergeTree(extObtusePart);
            DataTree<Curve> finalCut_unfiltered = DelDupCrv(mildAllCut);

            if (reportProgress != null) reportProgress(78);
            // The product breps are cut by all candidate cuts, and IsElseBrep picks curves from
            // the pieces for the else-brep checks.
            DataTree<Curve> elseBrepCrvs = IsElseBrep(CutSurface(prodBrep, finalCut_unfiltered));
            (DataTree<Curve> concCrvs, DataTree<int> slitCount) elseBrepUnvaildCutsGroup = ElseBrepCut(elseBrepCrvs, finalCut_unfiltered);
            DataTree<Curve> elseBrepUnvaildCuts = elseBrepUnvaildCutsGroup.concCrvs;
            DataTree<int> slitCount = elseBrepUnvaildCutsGroup.slitCount;
            DataTree<Curve> replacedElseBrepCrvs = ReplaceDumpCrv(elseBrepCrvs, elseBrepUnvaildCuts);

            DataTree<Curve> fincal_before_squareLine = FinalCut_beforeSquare(finalCut_unfiltered, replacedElseBrepCrvs, slitCount);
            DataTree<Curve> replaceSquareEdges = ReplaceSquareCut(fincal_before_squareLine, prodBrep, material_thickness);
            // allCuts holds both the pre-square cuts and their square-edge replacements. It is
            // tested against prodBrep by UnvalidCrv and passed to Cut_flattenWall.
            DataTree<Curve> allCuts = new DataTree<Curve>();
            allCuts.MergeTree(fincal_before_squareLine);
            allCuts.MergeTree(replaceSquareEdges);

            DataTree<Curve> validRectLines = UnvalidCrv(allCuts, prodBrep, material_thickness);

            (DataTree<Point3d> pos1, DataTree<Point3d> pos2, DataTree<Brep> wall_clash) flatten_test_w = Cut_flattenWall(obtuseHooksWall, allCuts, validRectLines);
            DataTree<Brep> wall_clash = flatten_test_w.wall_clash;
            if (reportProgress != null) reportProgress(90);

            (DataTree<Brep> wall, DataTree<Brep> wallMerged) cut4Ext_wall1 = ConnectIntersection_TwoTrees(ExtrudeWideSrf_wall(WideSrf(ClosedOpenBrep(CapBrep(wall_clash)), material_thickness).Item1, material_thickness), cutted_cpPlateBase);
            DataTree<Brep> wall_cutWallExt_base = cut4Ext_wall1.wall;
            DataTree<Brep> wallMerged1 = cut4Ext_wall1.wallMerged;
            // This uses WideSrf's second result, while the nested call above uses its first.
            DataTree<Brep> cutWallExt_base = WideSrf(wallMerged1, material_thickness).Item2;

            DataTree<Brep> WallOutside = ExtrudeWideSrf_crv(cutWallExt_base, material_thickness);
            (DataTree<Brep> wideSrfs2, DataTree<Curve> reverseEdgeOfconnectedBase) ex_wall4outLengthOutside = FlattenBreps_crv(cutWallExt_base);
            DataTree<Brep> WallOutsideFlatten = ex_wall4outLengthOutside.wideSrfs2;
            DataTree<Brep> cutWallExt_base2 = WideSrf(wall_cutWallExt_base, material_thickness).Item2;
            DataTree<Brep> wallMerged2 = ExtrudeWideSrf_wall(cutWallExt_base2, material_thickness);
            // The flat output is made from the widened walls, not from the extruded wallMerged2.
            DataTree<Brep> closedWallClash = FlattenBreps(cutWallExt_base2);

            if (reportProgress != null) reportProgress(100);
            // Result mapping: browse is wallMerged2, curve is WallOutside, flatten is
            // closedWallClash, clean is WallOutsideFlatten, flattenClean is cutWallExt_base2 and
            // clash is cutWallExt_base.
            return (wallMerged2, WallOutside, closedWallClash, WallOutsideFlatten, cutWallExt_base2, cutWallExt_base);
        }

        /// <summary>
        /// Processes slab Brep data by computing rotation angles, extruding surfaces,
        /// and flattening the result.
        /// </summary>
        internal static (DataTree<Brep> browse, DataTree<Brep> clean, DataTree<Brep> flat) ProcessSlab(
            DataTree<Brep> sc_slab, double slab_material_thickness,
            Action<int>? reportProgress = null)
        {
            // Empty input returns three empty trees, so callers can merge or iterate the results
            // without a null check.
            if (sc_slab == null || sc_slab.DataCount == 0)
                return (new DataTree<Brep>(), new DataTree<Brep>(), new DataTree<Brep>());

            if (reportProgress != null) reportProgress(10);

            DataTree<Brep> concaveSurface = new DataTree<Brep>();
            // AngleCalculation is called twice on the same input, and its first and third results
            // are merged. Its second result is not used.
            concaveSurface.MergeTree(AngleCalculation(sc_slab).Item1);
            concaveSurface.MergeTree(AngleCalculation(sc_slab).Item3);
            if (reportProgress != null) reportProgress(30);

            // The top surfaces are taken from the merged slab surfaces using the slab material
            // thickness.
            DataTree<Brep> topSurf = TopSurface(concaveSurface, slab_material_thickness);
            if (reportProgress != null) reportProgress(50);

            DataTree<Brep> sz_slab = Vector_Z_transform(topSurf);
            if (reportProgress != null) reportProgress(70);

            // The Z-transformed surfaces are extruded by the slab thickness, and the true flag is
            // passed through to ExtrudeZ.
            DataTree<Brep> ccSum_slab = ExtrudeZ(sz_slab, slab_material_thickness, true);
            if (reportProgress != null) reportProgress(90);

            // The flat result is made from the transformed surfaces before extrusion, not from the
            // extruded solids.
            DataTree<Brep> cc_slab = FlattenBreps(sz_slab);
            if (reportProgress != null) reportProgress(100);

            // Result mapping: browse is the extruded slabs, clean is the transformed surfaces and
            // flat is their flattened form.
            return (ccSum_slab, sz_slab, cc_slab);
        }


        /// <summary>
        /// Joins each branch with the shared tolerance and keeps one brep per path. Paths where
        /// JoinBreps returns null get no output.
        /// </summary>
        internal static DataTree<Brep> JoinSurface(DataTree<Brep> input)
        {
            var output = new DataTree<Brep>();
            foreach (GH_Path path in input.Paths)
            {
                var result = Brep.JoinBreps(input.Branch(path), Tol());
                if (result != null)
                    output.Add(result.OrderByDescending(b => b.GetBoundingBox(false).Volume).First(), path);
            }
            return output;
        }


    }
}

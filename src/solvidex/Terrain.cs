/*
 * Turns terrain and building Breps into laser-cut sheet layouts and a matching 3D model, then
 * bakes both into the active Rhino document. Run scales both trees once, builds terrain slices if
 * terrain is present, and builds building parts in one of three string-selected modes. It nests
 * the flat pieces onto sheets, merges curves and labels from both branches, and sorts cut curves
 * into outer and inner sets. All geometry work runs on the calling thread. Only the bake, paint,
 * zoom and redraw steps are sent to the UI thread, with progress reported as rising integer
 * percentages.
 */
using Rhino;
using Grasshopper;
using Rhino.Geometry;
using System;
using CyneDor;
using System.Threading;

namespace solvidex
{
    /// <summary>
    /// Holds no state; every intermediate tree is a local of Run, so separate calls share nothing
    /// through this class.
    /// </summary>
    public class Terrain
    {
        /// <summary>
        /// Material length, width and thickness are given separately for terrain and buildings and
        /// feed only their own branch. mode is compared with exact, case-sensitive strings, so any
        /// other value builds no building parts. token is accepted but is not read anywhere in this
        /// method.
        /// </summary>
        public void Run(DataTree<Brep> terrainTree, DataTree<Brep> buildingsTree, double scale, double laser_tolerance, double terrain_material_length, double terrain_material_width, double terrain_material_thickness, double buildings_material_length, double buildings_material_width, double buildings_material_thickness, bool hasTerrain, bool hasBuildings, string mode, bool engraveBuilding, bool engraveTerrain, IProgress<int>? progress = null, CancellationToken token = default)
        {
            // When the check fails, Run returns before any progress report and leaves the document
            // untouched.
            if (!Gate.Recheck()) return;
            progress?.Report(10);
            // The unit value read here scales the geometry below and is undone by ResetDocUnits as
            // the last step of the UI callback.
            double currentDocUnit = SharedMethods.ReadDocUnits();

            // Only the two scaled trees, the environment box and the per-building bounding boxes
            // are kept. The effective factor is the user scale times the document unit value, so a
            // scale of 0.002 and a unit value of 1000 give 2.
            var (terrainScaled, buildingsScaled, _, _, _, _, _, _, _, _, _, envBox, _, buildingBoundingBoxList, _, _, _, _) = SharedMethods.ScaleAndMove(
                terrainTree, buildingsTree, null, null, null, null, null, null, null, null, null, scale: scale * currentDocUnit);
            progress?.Report(30);

            // These four trees start empty so the terrain-free path can still merge and bake them
            // without special cases.
            var contour_extrude = new DataTree<Brep>();
            var lasercut_terrainMaterialUsage = new DataTree<Brep>();
            var engrave_terrain = new DataTree<Curve>();
            var engrave_projectedBuildings = new DataTree<Curve>();
            if (hasTerrain)
            {
                var terrainScaledJoined = SharedMethods.JoinSurface(terrainScaled);
                progress?.Report(35);
                // The result feeds the contour slicing below.
                var contourBrep = SharedMethods.OutLoft(terrainScaledJoined, envBox, terrain_material_thickness);
                progress?.Report(40);
                // Sub-progress is squeezed into the 40–46 band with integer math: a callback value
                // of 50 gives 40 + 300 / 100 = 43, and 100 gives 46.
                var contourBreps = SharedMethods.Contour_Entire(terrainScaledJoined, contourBrep, envBox, terrain_material_thickness, pct => progress?.Report(40 + pct * 6 / 100));
                // Building footprints are taken out of the slices here, so every later terrain
                // step, including nesting and engraving, works on slices that already have the
                // building areas removed.
                var contourBrepsWithoutBuildings = SharedMethods.Contour_SpliteByBuildings(contourBreps, buildingsScaled, pct => progress?.Report(46 + pct * 4 / 100));
                var wallCurves = SharedMethods.Contour(terrainScaledJoined, envBox, terrain_material_thickness);
                var shredContours = SharedMethods.UpperBranch(contourBrepsWithoutBuildings);
                // Pieces are split against the terrain sheet length and width. This tree then
                // feeds three consumers: the projected engravings, the 3D extrusion, and the
                // flattening and nesting further down.
                lasercut_terrainMaterialUsage = SharedMethods.SpliteUntilSizeIn(shredContours, terrain_material_length, terrain_material_width, pct => progress?.Report(50 + pct * 8 / 100));
                if (engraveTerrain)
                {
                    // The wall curves are lowered by one material thickness before projection, so
                    // they line up in z with the slice pieces they are projected onto.
                    var thicknessOffsetWallCurves = SharedMethods.MoveObject(wallCurves, "z", - terrain_material_thickness);
                    engrave_terrain = SharedMethods.ProjectSameZcrv(lasercut_terrainMaterialUsage, thicknessOffsetWallCurves);
                }
                progress?.Report(58);

                if (engraveBuilding)
                {
                    engrave_projectedBuildings = SharedMethods.ProjectBuildings(lasercut_terrainMaterialUsage, buildingsScaled);
                }
                progress?.Report(60);

                // The 3D terrain model is extruded from the split slices, not from the nested
                // copies, so it stays in model position.
                contour_extrude = SharedMethods.ExtrudeZ(lasercut_terrainMaterialUsage, terrain_material_thickness, true);
            }

            DataTree<Brep> building_extrude = new DataTree<Brep>();
            DataTree<Brep> lasercut_buildingMaterialUsage = new DataTree<Brep>();
            // These three stay null until a building mode assigns them.
            DataTree<Curve> material_borderCrv_bld = null;
            DataTree<TextEntity> panelName_bld = null;
            DataTree<TextEntity> sheetLabels_bld = null;
            // Building sheets are shifted along y by this gap so they sit beyond the terrain
            // sheets. For example, a terrain sheet width of 600 gives a shift of 700.
            double rectangle_gap = terrain_material_width + 100;
            var engrave_buildings = new DataTree<Curve>();
            progress?.Report(62);
            if (hasBuildings)
            {
                if (mode == "stacking")
                {
                    // Stacking cuts each building into horizontal layers one building-material
                    // thickness apart. Those layers are used twice: extruded for the 3D model, and
                    // flattened, offset by laser_tolerance and nested for cutting.
                    var contourCurves = SharedMethods.Contour_building(buildingsScaled, buildingBoundingBoxList, buildings_material_thickness);
                    progress?.Report(65);
                    building_extrude = SharedMethods.ExtrudeZ(contourCurves, buildings_material_thickness, false);

                    (var lasercut_buildingMaterialUsage_unbaked, var material_borderCrv_bld_unbaked, var panelName_bld_unbaked, _, _) = SharedMethods.NestBreps(SharedMethods.OffsetFlatBreps(SharedMethods.FlattenBreps(contourCurves), laser_tolerance), null, buildings_material_length, buildings_material_width, envBox);
                    // The pieces, the sheet borders and the panel names all get the same y shift,
                    // so labels stay aligned with their sheets.
                    lasercut_buildingMaterialUsage = SharedMethods.MoveObject(lasercut_buildingMaterialUsage_unbaked, "y", rectangle_gap);
                    material_borderCrv_bld = SharedMethods.MoveObject(material_borderCrv_bld_unbaked, "y", rectangle_gap);
                    panelName_bld = SharedMethods.MoveObject(panelName_bld_unbaked, "y", rectangle_gap);
                    sheetLabels_bld = SharedMethods.CreateSheetLabels(material_borderCrv_bld, "Buildings", 50);
                    progress?.Report(69);
                }
                else if (mode == "folding")
                {
                    (var acuteBrep, var obtuseBrep) = SharedMethods.OffsetThickness(buildingsScaled, buildings_material_thickness);
                    progress?.Report(64);
                    var extrudedObtuseBrep_down = SharedMethods.ExtrudeZ(obtuseBrep, buildings_material_thickness, true);
                    // The extruded base plate is lowered by 500 times the user scale. The document
                    // unit factor is not included here.
                    var extrudedObtuseBrep_down_translated = SharedMethods.MoveObject(extrudedObtuseBrep_down, "z", -500 * scale);
                    var heightOfOriginalBuilding = SharedMethods.BoundingBoxHeight(buildingBoundingBoxList);
                    var extrudedAcuteBrep = SharedMethods.ExtrudeHeight(acuteBrep, heightOfOriginalBuilding, true);
                    building_extrude.MergeTree(extrudedObtuseBrep_down_translated);
                    building_extrude.MergeTree(extrudedAcuteBrep);
                    var obtuseLines = SharedMethods.BrepToLine(obtuseBrep);
                    var vertexBreaks = SharedMethods.ExtractVertex(obtuseLines);
                    (var wallRects, var intersectionPlanes, var wallLengths) = SharedMethods.BuildWallRects(obtuseLines, heightOfOriginalBuilding);
                    var flattenObtuseBreps = SharedMethods.FlattenBreps(obtuseBrep);
                    (var lasercut_buildingMaterialUsage_unbaked, var material_borderCrv_bld_unbaked, var panelName_bld_unbaked, var obtuseNestedPolylines, var planesOnTheNestedPolylines) = SharedMethods.NestBuilding(wallRects, intersectionPlanes, flattenObtuseBreps, buildings_material_length, buildings_material_width, envBox);
                    progress?.Report(66);
                    var laserOffsettedWallFullpieces = SharedMethods.OffsetFlatBreps(obtuseNestedPolylines, laser_tolerance);
                    var translatedLaserOffsettedWallFullpieces = SharedMethods.MoveObject(laserOffsettedWallFullpieces, "y", rectangle_gap);
                    (var curvesToDrawOnWall, var validWallFullpiecesWithDoorOpenings) = SharedMethods.BuildWallEngraveAndCut(planesOnTheNestedPolylines, wallLengths, vertexBreaks, heightOfOriginalBuilding, laser_tolerance);
                    progress?.Report(69);
                    var translatedValidWallFullpiecesWithDoorOpenings = SharedMethods.MoveObject(validWallFullpiecesWithDoorOpenings, "y", rectangle_gap);
                    // Both the cut wall pieces and the offset nested pieces go into the building
                    // cut tree, each already shifted by the same gap.
                    lasercut_buildingMaterialUsage.MergeTree(translatedValidWallFullpiecesWithDoorOpenings);
                    lasercut_buildingMaterialUsage.MergeTree(translatedLaserOffsettedWallFullpieces);
                    material_borderCrv_bld = SharedMethods.MoveObject(material_borderCrv_bld_unbaked, "y", rectangle_gap);
                    panelName_bld = SharedMethods.MoveObject(panelName_bld_unbaked, "y", rectangle_gap);
                    sheetLabels_bld = SharedMethods.CreateSheetLabels(material_borderCrv_bld, "Buildings", 50);
                    // This mode alone fills engrave_buildings, which is painted on the same
                    // engrave sublayer as the terrain engravings.
                    engrave_buildings = SharedMethods.MoveObject(curvesToDrawOnWall, "y", rectangle_gap);
                }
                else if (mode == "assembly")
                {
                    (var acuteBrep, var obtuseBrep) = SharedMethods.OffsetThickness(buildingsScaled, buildings_material_thickness);
                    progress?.Report(64);
                    var extrudedObtuseBrep_down = SharedMethods.MoveObject(SharedMethods.ExtrudeZ(obtuseBrep, buildings_material_thickness, true), "z", -500 * scale);
                    // Unlike folding, the walls are extruded using each building's own bounding
                    // box rather than one computed height.
                    var extrudedAcuteBrep = SharedMethods.ExtrudeByHeight(acuteBrep, buildingBoundingBoxList);
                    var outFaceCrvs = SharedMethods.BrepOutline(extrudedAcuteBrep, false);
                    var breps_of_outFaceCrvs = SharedMethods.LineToBrep(outFaceCrvs);
                    (var outFaceCrvs_base_building, var outFaceCrvs_base_ladder, var outFaceCrvs_base_roof) = SharedMethods.SeperateCrv(outFaceCrvs);
                    var concave_pts = new DataTree<Point3d>();
                    concave_pts.MergeTree(SharedMethods.Concave(outFaceCrvs_base_building).Item1);
                    concave_pts.MergeTree(SharedMethods.Concave(outFaceCrvs_base_ladder).Item1);
                    concave_pts.MergeTree(SharedMethods.Convex(outFaceCrvs_base_roof).Item1);
                    var cutLines = new DataTree<(Point3d, int, int, Polyline)>();
                    cutLines.MergeTree(SharedMethods.Concave(outFaceCrvs_base_building).Item2);
                    cutLines.MergeTree(SharedMethods.Concave(outFaceCrvs_base_ladder).Item2);
                    cutLines.MergeTree(SharedMethods.Convex(outFaceCrvs_base_roof).Item2);
                    (var pt_building, var pt_ladder, var pt_roof, var cutLines_building, var cutLines_ladder, var cutLines_roof) = SharedMethods.IsRightAngle(cutLines);
                    progress?.Report(66);
                    (_, var cut_right_lines_when_concave_narrow) = SharedMethods.CutLines_right(cutLines_building, outFaceCrvs, breps_of_outFaceCrvs, pt_building, buildings_material_thickness);
                    (var cutLines_acute_base_building, _, _) = SharedMethods.BaseCut_acute(outFaceCrvs_base_building, null, pt_ladder, cutLines_ladder);
                    (var cutLines_acute_base_ladder, _, _) = SharedMethods.BaseCut_acute(outFaceCrvs_base_ladder, outFaceCrvs_base_roof, pt_ladder, cutLines_ladder);
                    // The acute base cuts from the building and ladder groups are combined into
                    // one tree, because CutLines_acute needs them all together to widen the ladder
                    // cuts. The obtuse tree below does the same for the roof cuts.
                    var cutLines_perpendicular = new DataTree<(int, Curve)>();
                    cutLines_perpendicular.MergeTree(cutLines_acute_base_building);
                    cutLines_perpendicular.MergeTree(cutLines_acute_base_ladder);
                    (var cutLines_obtuse_base_building, _, _) = SharedMethods.BaseCut_obtuse(outFaceCrvs_base_building, null, pt_roof, cutLines_roof);
                    (var cutLines_obtuse_base_ladder, _, _) = SharedMethods.BaseCut_obtuse(outFaceCrvs_base_ladder, outFaceCrvs_base_roof, pt_roof, cutLines_roof);
                    var cutLines_obtuse_perpendicular = new DataTree<(int, Curve)>();
                    cutLines_obtuse_perpendicular.MergeTree(cutLines_obtuse_base_building);
                    cutLines_obtuse_perpendicular.MergeTree(cutLines_obtuse_base_ladder);
                    var cut_widen_lines_of_ladder_when_concave_narrow = SharedMethods.CutLines_acute(cutLines_ladder, outFaceCrvs, breps_of_outFaceCrvs, pt_ladder, cutLines_perpendicular).Item2;
                    var cut_widen_lines_of_roof_when_concave_narrow = SharedMethods.CutLines_obtuse(cutLines_roof, outFaceCrvs, breps_of_outFaceCrvs, pt_roof, cutLines_obtuse_perpendicular).Item2;
                    // The right-angle cuts are cleaned against the widened ladder and roof cuts.
                    // All three sets are then merged, and duplicates are removed before cutting
                    // the surfaces.
                    var cutCurves = SharedMethods.CleanRightCut(pt_building, cut_right_lines_when_concave_narrow, cut_widen_lines_of_ladder_when_concave_narrow, cut_widen_lines_of_roof_when_concave_narrow);
                    var cutCurves_read_to_throw_into_flatten = new DataTree<Curve>();
                    cutCurves_read_to_throw_into_flatten.MergeTree(cutCurves);
                    cutCurves_read_to_throw_into_flatten.MergeTree(cut_widen_lines_of_ladder_when_concave_narrow);
                    cutCurves_read_to_throw_into_flatten.MergeTree(cut_widen_lines_of_roof_when_concave_narrow);
                    var cutCurves_to_throw_into_flatten = SharedMethods.DelDupCrv(cutCurves_read_to_throw_into_flatten);
                    progress?.Report(67);
                    // Cut results are sorted, and the leftover pieces are recut and swapped back
                    // in. index_record_crvs tells FinalCut_beforeSquare where each replacement
                    // curve belongs.
                    var dump_cut_rls = SharedMethods.IsElseBrep(SharedMethods.CutSurface(breps_of_outFaceCrvs, cutCurves_to_throw_into_flatten));
                    (var cut_else_crv, var index_record_crvs) = SharedMethods.ElseBrepCut(dump_cut_rls, cutCurves_to_throw_into_flatten);
                    var replace_dump_crv = SharedMethods.ReplaceDumpCrv(dump_cut_rls, cut_else_crv);
                    var dump_cutCurves = SharedMethods.FinalCut_beforeSquare(cutCurves_to_throw_into_flatten, replace_dump_crv, index_record_crvs);
                    var out_cutCurves = SharedMethods.ReplaceSquareCut(dump_cutCurves, breps_of_outFaceCrvs, buildings_material_thickness);
                    var merged_cutCurves = new DataTree<Curve>();
                    merged_cutCurves.MergeTree(dump_cutCurves);
                    merged_cutCurves.MergeTree(out_cutCurves);
                    // The curves found here are passed to Cut_flattenWall alongside the merged
                    // cuts, which produces the flattened wall Breps.
                    var unCutCrv = SharedMethods.UnvalidCrv(merged_cutCurves, breps_of_outFaceCrvs, buildings_material_thickness);
                    progress?.Report(68);
                    (_, _, var result_flattenWallBreps) = SharedMethods.Cut_flattenWall(extrudedAcuteBrep, merged_cutCurves, unCutCrv);
                    // Only the second result of WideSrf is kept. That copy is both extruded to
                    // thickness for the 3D model and flattened and nested for cutting.
                    var out_breps_wide_copy = SharedMethods.WideSrf(SharedMethods.ClosedOpenBrep(SharedMethods.CapBrep(result_flattenWallBreps)), buildings_material_thickness).Item2;
                    var out_flattenWallBreps_add_width = SharedMethods.ExtrudeWideSrf_wall(out_breps_wide_copy, buildings_material_thickness);
                    building_extrude.MergeTree(extrudedObtuseBrep_down);
                    building_extrude.MergeTree(out_flattenWallBreps_add_width);
                    (var lasercut_buildingMaterialUsage_unbaked, var material_borderCrv_bld_unbaked, var panelName_bld_unbaked, _, _) = SharedMethods.NestBreps(SharedMethods.OffsetFlatBreps(SharedMethods.FlattenBreps(out_breps_wide_copy), laser_tolerance), null, buildings_material_length, buildings_material_width, envBox);
                    lasercut_buildingMaterialUsage = SharedMethods.MoveObject(lasercut_buildingMaterialUsage_unbaked, "y", rectangle_gap);
                    material_borderCrv_bld = SharedMethods.MoveObject(material_borderCrv_bld_unbaked, "y", rectangle_gap);
                    panelName_bld = SharedMethods.MoveObject(panelName_bld_unbaked, "y", rectangle_gap);
                    sheetLabels_bld = SharedMethods.CreateSheetLabels(material_borderCrv_bld, "Buildings", 50);
                    progress?.Report(69);
                }
            }

            progress?.Report(70);
            var lasercutTerrain = new DataTree<Brep>();
            var material_borderCrv_ter = new DataTree<Curve>();
            var panelName_ter = new DataTree<TextEntity>();
            var terrain_brep_and_path = new DataTree<string>();
            var sheetLabels_ter = new DataTree<TextEntity>();
            var engrave_final = new DataTree<Curve>();
            if (hasTerrain)
            {
                // Terrain is nested without the y gap, so it takes the base position that the
                // building sheets are shifted away from.
                var flattenTerrainContours = SharedMethods.FlattenBreps(lasercut_terrainMaterialUsage);
                progress?.Report(73);
                var nested_terrain_result = SharedMethods.NestBreps(flattenTerrainContours, null, terrain_material_length, terrain_material_width, envBox);
                lasercutTerrain = nested_terrain_result.Item1;
                material_borderCrv_ter = nested_terrain_result.Item2;
                panelName_ter = nested_terrain_result.Item3;
                // The fifth result maps each nested piece back to its source path.
                // Finalwall_bottom_terrain needs it to move the engraving curves from model
                // position onto the nested pieces.
                terrain_brep_and_path = nested_terrain_result.Item5;
                sheetLabels_ter = SharedMethods.CreateSheetLabels(material_borderCrv_ter, "Terrain", 50);
                progress?.Report(78);
                var combinedEngrave = new DataTree<Curve>();
                combinedEngrave.MergeTree(engrave_terrain);
                combinedEngrave.MergeTree(engrave_projectedBuildings);
                engrave_final = SharedMethods.Finalwall_bottom_terrain(lasercut_terrainMaterialUsage, lasercutTerrain, terrain_brep_and_path, combinedEngrave);
            }
            progress?.Report(82);

            // The vertical labels come from the 3D building model, not the flat pieces, and are
            // merged with the sheet and panel labels below.
            var verticalLabels = SharedMethods.CreateVerticalLabels(building_extrude);
            var objectBreps = new DataTree<Brep>();
            objectBreps.MergeTree(lasercutTerrain);
            objectBreps.MergeTree(lasercut_buildingMaterialUsage);
            var material_rectangle = new DataTree<Curve>();
            material_rectangle.MergeTree(material_borderCrv_ter);
            material_rectangle.MergeTree(material_borderCrv_bld);
            var labels = new DataTree<TextEntity>();
            labels.MergeTree(panelName_ter);
            labels.MergeTree(sheetLabels_ter);
            labels.MergeTree(panelName_bld);
            labels.MergeTree(sheetLabels_bld);
            labels.MergeTree(verticalLabels);
            progress?.Report(85);

            (var object_outterCrv, var object_innerCrv) = SharedMethods.Sort_InOrOut(objectBreps);
            progress?.Report(90);
            // Baking and painting change the document, so they run inside a UI-thread callback.
            // Everything above runs on the calling thread.
            RhinoApp.InvokeOnUiThread(new Action(() =>
            {
                SharedMethods.BakeObject(contour_extrude, "Terrain", "LaserCuttingDrawings_3D modeling");
                progress?.Report(93);
                SharedMethods.BakeObject(building_extrude, "Buildings", "LaserCuttingDrawings_3D modeling");
                progress?.Report(96);
                // The cut drawings, sheet rectangles and labels are painted only when there are
                // nested pieces. The 3D model above is baked either way.
                if (SharedMethods.HasPieces(objectBreps))
                {
                    string layerName = "LaserCuttingDrawings";
                    SharedMethods.PaintCrv(object_outterCrv, layerName, "OutterCrv", (255, 0, 255));
                    SharedMethods.PaintCrv(object_innerCrv, layerName, "InnerCrv", (255, 0, 0));
                    SharedMethods.PaintCrv(engrave_final, layerName, "EngraveCrv", (0, 0, 255));
                    SharedMethods.PaintCrv(engrave_buildings, layerName, "EngraveCrv", (0, 0, 255));
                    SharedMethods.PaintCrv(material_rectangle, layerName, "Rectangle", (0, 0, 0));
                    SharedMethods.PaintText(labels, layerName, "Text", (0, 0, 0));
                }
                progress?.Report(99);
                SharedMethods.ZoomToBrep(contour_extrude, building_extrude);
                RhinoDoc.ActiveDoc?.Views.Redraw();
                // This is the last step inside the callback and pairs with the unit read at the
                // start of Run.
                SharedMethods.ResetDocUnits();
            }));
            // This final report is made on the calling thread after the callback is posted.
            progress?.Report(100);
        }
    }
}

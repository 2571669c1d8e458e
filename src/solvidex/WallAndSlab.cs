/*
 * Turns up to eleven groups of building-model Breps (five wall groups, a window group, three slab
 * groups, a roof and a stair) into laser-cutting sheets and a matching 3D model. Run scales
 * everything once, then handles each enabled group in a fixed order. Walls and the window go
 * through ProcessWall and NestBreps. Slabs and the stair go through ProcessSlab, and the roof
 * through its own angle-based chain. Each group's nested sheet is shifted along y by a gap built
 * from the widths of earlier enabled groups, and bounding boxes are kept in fields between steps.
 * All results are collected into combined trees and baked to the Rhino document in one UI-thread
 * callback.
 */
using System;
using Rhino.Geometry;
using static CyneDor.SharedMethods;

namespace solvidex
{
    /// <summary>
    /// Holds per-element bounding boxes between the scaling step and the per-element processing, so
    /// the same instance carries state from one Run call into the next until the next Run
    /// overwrites it.
    /// </summary>
    public class WallAndSlab
    {
        /// <summary>
        /// Bounding box returned by ScaleAndMove for the whole scaled model; every NestBreps call
        /// in Run receives it.
        /// </summary>
        private Rhino.Geometry.BoundingBox _globalBoundingbox;
        /// <summary>
        /// Per-branch bounding boxes of the first wall group after scaling, handed to ProcessWall
        /// for that group. Replaced on every Run.
        /// </summary>
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_wall_1 = new();
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_wall_2 = new();
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_wall_3 = new();
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_wall_4 = new();
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_wall_5 = new();
        /// <summary>
        /// Window boxes go through the same ProcessWall path as the walls, so they are stored the
        /// same way.
        /// </summary>
        private Grasshopper.DataTree<Rhino.Geometry.BoundingBox> _boundingbox_window = new();

        /// <summary>
        /// Runs the whole pipeline, with each element gated by its has-flag. Disabled elements
        /// leave their result trees null or empty, and those are still merged into the combined
        /// outputs. Progress reported here moves from 40 to 100, and the token is checked only
        /// between element stages. A cancellation therefore returns before the UI-thread block, and
        /// nothing is baked.
        /// </summary>
        public void Run(
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_1_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_2_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_3_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_4_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_5_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> window_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_1_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_2_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_3_Tree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> roofTree,
            Grasshopper.DataTree<Rhino.Geometry.Brep> stairTree,

            double scale, double curve_distance, double laser_tolerance,
            double wall_1_material_length, double wall_1_material_width, double wall_1_material_thickness,
            double wall_2_material_length, double wall_2_material_width, double wall_2_material_thickness,
            double wall_3_material_length, double wall_3_material_width, double wall_3_material_thickness,
            double wall_4_material_length, double wall_4_material_width, double wall_4_material_thickness,
            double wall_5_material_length, double wall_5_material_width, double wall_5_material_thickness,
            double window_material_length, double window_material_width, double window_material_thickness,
            double slab_1_material_length, double slab_1_material_width, double slab_1_material_thickness,
            double slab_2_material_length, double slab_2_material_width, double slab_2_material_thickness,
            double slab_3_material_length, double slab_3_material_width, double slab_3_material_thickness,
            double roof_material_length, double roof_material_width, double roof_material_thickness,
            double stair_material_length, double stair_material_width, double stair_material_thickness,
            
            bool hasWall1, bool hasWall2, bool hasWall3, bool hasWall4, bool hasWall5, bool hasWindow,
            bool hasSlab1, bool hasSlab2, bool hasSlab3, bool hasRoof, bool hasStair,

            string name_wall_1, string name_wall_2, string name_wall_3, string name_wall_4, string name_wall_5, string name_window,
            string name_slab_1, string name_slab_2, string name_slab_3, string name_roof, string name_stair,
            IProgress<int>? progress = null,
            System.Threading.CancellationToken token = default)
        {
            // If Gate.Recheck returns false, Run ends before scaling, reports no progress and
            // touches neither the fields nor the document.
            if (!Gate.Recheck())
            {
                return;
            }

            // The first progress value reported by this method is 40; the later values count up
            // from here in stage-sized steps.
            progress?.Report(40);

            // The document-unit factor is multiplied into scale, so ScaleAndMove receives one
            // combined factor. For example, scale 0.01 with a factor of 1000 gives 10.
            // ResetDocUnits inside the UI-thread block is the matching call at the end.
            double docUnits = ReadDocUnits();
            // ScaleAndMove returns every scaled input tree plus the global and per-wall/window
            // bounding boxes in one tuple, so all elements share one transform.
            var (scaledWall1, scaledWall2, scaledWall3, scaledWall4, scaledWall5,
                scaledWindow, scaledSlab1, scaledSlab2, scaledSlab3,
                scaledRoof, scaledStair, globalBoundingbox,
                boundingbox_wall_1, boundingbox_wall_2, boundingbox_wall_3,
                boundingbox_wall_4, boundingbox_wall_5, boundingbox_window) =
                ScaleAndMove(wall_1_Tree, wall_2_Tree, wall_3_Tree, wall_4_Tree, wall_5_Tree,
                             window_Tree, slab_1_Tree, slab_2_Tree, slab_3_Tree,
                             roofTree, stairTree, scale * docUnits);

            // The boxes are copied into fields before any wall is processed, because each
            // ProcessWall call reads its group's field.
            _boundingbox_wall_1 = boundingbox_wall_1; _boundingbox_wall_2 = boundingbox_wall_2;
            _boundingbox_wall_3 = boundingbox_wall_3; _boundingbox_wall_4 = boundingbox_wall_4;
            _boundingbox_wall_5 = boundingbox_wall_5; _boundingbox_window = boundingbox_window;
            _globalBoundingbox = globalBoundingbox;

            // Cancellation is checked between element stages only, and a return here leaves the
            // document untouched.
            if (token.IsCancellationRequested)
                return;

            progress?.Report(45);

            // These start as null so that, when the wall is disabled, the later merges and the
            // Finalwall_bottom calls receive null for this wall.
            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_1_final = null, extrude_1_wall_1 = null, finalBreps_wall_1 = null, extrude_2_wall_1 = null, extrude_1b_wall_1 = null, extrude_2b_wall_1 = null, wall_1_nested = null, wall_1_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1 = null;
            Grasshopper.DataTree<TextEntity> sheetText_1 = null, sheetText_2 = null;
            // Starts as an empty tree rather than null, so the merge into wall_drawCrvLines has a
            // tree even when this wall is skipped.
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines = new();
            // Wall 1 is the first sheet group and is nested at y offset zero. Every later group's
            // gap is measured past it.
            if (hasWall1)
            {
                (wall_1_final, extrude_1_wall_1, finalBreps_wall_1, extrude_2_wall_1, extrude_1b_wall_1, extrude_2b_wall_1) = ProcessWall(
                    scaledWall1, wall_1_material_length, wall_1_material_width, wall_1_material_thickness,
                    curve_distance, _boundingbox_wall_1,
                    pct => progress?.Report(45 + pct * 4 / 100));

                // The laser tolerance offset is applied to the flat pieces and to the second
                // extrusion set before nesting, so the nested layout already includes it.
                var offsetBreps_wall_1 = OffsetFlatBreps(finalBreps_wall_1, laser_tolerance);
                var wall_1_extrude_drew = OffsetFlatBreps(extrude_2_wall_1, laser_tolerance);

                (wall_1_nested, sheetCrv_1, sheetText_1, wall_1_extrude_nested, _) = NestBreps(offsetBreps_wall_1, wall_1_extrude_drew, wall_1_material_length, wall_1_material_width, _globalBoundingbox);

                // Adds a name label to every sheet outline. The later wall groups call this only
                // after shifting their outlines, so each label lands on its moved sheet.
                sheetText_2 = CreateSheetLabels(sheetCrv_1, name_wall_1, 50);
                // Engraving lines are drawn from the nested extrusion pieces, so they follow the
                // sheet layout rather than the 3D model.
                drawCrvLines = DrawCurveLines(wall_1_extrude_nested, curve_distance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(50);

            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_2_final = null, extrude_1_wall_2 = null, finalBreps_wall_2 = null, extrude_2_wall_2 = null, extrude_1b_wall_2 = null, extrude_2b_wall_2 = null, wall_2_nested = null, wall_2_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1b = null;
            Grasshopper.DataTree<TextEntity> sheetText_1b = null, sheetText_2b = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines_2 = new();
            if (hasWall2)
            {
                (wall_2_final, extrude_1_wall_2, finalBreps_wall_2, extrude_2_wall_2, extrude_1b_wall_2, extrude_2b_wall_2)
                    = ProcessWall(scaledWall2, wall_2_material_length, wall_2_material_width, wall_2_material_thickness,
                        curve_distance, _boundingbox_wall_2,
                        pct => progress?.Report(50 + pct * 4 / 100));

                var offsetBreps_wall_2 = OffsetFlatBreps(finalBreps_wall_2, laser_tolerance);
                var wall_2_extrude_drew = OffsetFlatBreps(extrude_2_wall_2, laser_tolerance);
                // The gap counts wall 1's material width only when wall 1 is enabled, plus a fixed
                // 100. With wall 1 at width 600 this gives 700, and with wall 1 off it gives 100.
                double gap = (hasWall1 ? wall_1_material_width : 0) + 100;
                // The nest tuple is kept whole so that each of its parts can be shifted by the
                // same gap below.
                var nest = NestBreps(offsetBreps_wall_2, wall_2_extrude_drew, wall_2_material_length, wall_2_material_width, _globalBoundingbox);
                // Every nested output (pieces, extrusions, outlines and texts) is moved by the
                // same gap with axis "y", keeping labels and outlines aligned with their pieces.
                wall_2_nested = MoveObject(nest.Item1, "y", gap);
                wall_2_extrude_nested = MoveObject(nest.Item4, "y", gap);
                sheetCrv_1b = MoveObject(nest.Item2, "y", gap);
                sheetText_1b = MoveObject(nest.Item3, "y", gap);
                sheetText_2b = CreateSheetLabels(sheetCrv_1b, name_wall_2, 50);
                drawCrvLines_2 = DrawCurveLines(wall_2_extrude_nested, curve_distance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(55);

            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_3_final = null, extrude_1_wall_3 = null, finalBreps_wall_3 = null, extrude_2_wall_3 = null, extrude_1b_wall_3 = null, extrude_2b_wall_3 = null, wall_3_nested = null, wall_3_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1c = null;
            Grasshopper.DataTree<TextEntity> sheetText_1c = null, sheetText_2c = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines_3 = new();
            if (hasWall3)
            {
                (wall_3_final, extrude_1_wall_3, finalBreps_wall_3, extrude_2_wall_3, extrude_1b_wall_3, extrude_2b_wall_3)
                    = ProcessWall(scaledWall3, wall_3_material_length, wall_3_material_width, wall_3_material_thickness,
                        curve_distance, _boundingbox_wall_3,
                        pct => progress?.Report(55 + pct * 4 / 100));

                var offsetBreps_wall_3 = OffsetFlatBreps(finalBreps_wall_3, laser_tolerance);
                var wall_3_extrude_drew = OffsetFlatBreps(extrude_2_wall_3, laser_tolerance);
                // The fixed term grows by 100 per slot (200 here) whether or not the earlier
                // groups exist. With wall 1 at 600 and wall 2 disabled, the gap is 600 + 0 + 200 =
                // 800.
                double gap = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + 200;
                var nest = NestBreps(offsetBreps_wall_3, wall_3_extrude_drew, wall_3_material_length, wall_3_material_width, _globalBoundingbox);
                wall_3_nested = MoveObject(nest.Item1, "y", gap);
                wall_3_extrude_nested = MoveObject(nest.Item4, "y", gap);
                sheetCrv_1c = MoveObject(nest.Item2, "y", gap);
                sheetText_1c = MoveObject(nest.Item3, "y", gap);
                sheetText_2c = CreateSheetLabels(sheetCrv_1c, name_wall_3, 50);
                drawCrvLines_3 = DrawCurveLines(wall_3_extrude_nested, curve_distance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(60);

            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_4_final = null, extrude_1_wall_4 = null, finalBreps_wall_4 = null, extrude_2_wall_4 = null, extrude_1b_wall_4 = null, extrude_2b_wall_4 = null, wall_4_nested = null, wall_4_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1d = null;
            Grasshopper.DataTree<TextEntity> sheetText_1d = null, sheetText_2d = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines_4 = new();
            if (hasWall4)
            {
                (wall_4_final, extrude_1_wall_4, finalBreps_wall_4, extrude_2_wall_4, extrude_1b_wall_4, extrude_2b_wall_4)
                    = ProcessWall(scaledWall4, wall_4_material_length, wall_4_material_width, wall_4_material_thickness,
                        curve_distance, _boundingbox_wall_4,
                        pct => progress?.Report(60 + pct * 4 / 100));

                var offsetBreps_wall_4 = OffsetFlatBreps(finalBreps_wall_4, laser_tolerance);
                var wall_4_extrude_drew = OffsetFlatBreps(extrude_2_wall_4, laser_tolerance);
                // Same pattern, adding wall 3's width and a base of 300.
                double gap = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + (hasWall3 ? wall_3_material_width : 0) + 300;
                var nest = NestBreps(offsetBreps_wall_4, wall_4_extrude_drew, wall_4_material_length, wall_4_material_width, _globalBoundingbox);
                wall_4_nested = MoveObject(nest.Item1, "y", gap);
                wall_4_extrude_nested = MoveObject(nest.Item4, "y", gap);
                sheetCrv_1d = MoveObject(nest.Item2, "y", gap);
                sheetText_1d = MoveObject(nest.Item3, "y", gap);
                sheetText_2d = CreateSheetLabels(sheetCrv_1d, name_wall_4, 50);
                drawCrvLines_4 = DrawCurveLines(wall_4_extrude_nested, curve_distance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(65);

            Grasshopper.DataTree<Rhino.Geometry.Brep> wall_5_final = null, extrude_1_wall_5 = null, finalBreps_wall_5 = null, extrude_2_wall_5 = null, extrude_1b_wall_5 = null, extrude_2b_wall_5 = null, wall_5_nested = null, wall_5_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1e = null;
            Grasshopper.DataTree<TextEntity> sheetText_1e = null, sheetText_2e = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines_5 = new();
            if (hasWall5)
            {
                (wall_5_final, extrude_1_wall_5, finalBreps_wall_5, extrude_2_wall_5, extrude_1b_wall_5, extrude_2b_wall_5)
                    = ProcessWall(scaledWall5, wall_5_material_length, wall_5_material_width, wall_5_material_thickness,
                        curve_distance, _boundingbox_wall_5,
                        pct => progress?.Report(65 + pct * 4 / 100));

                var offsetBreps_wall_5 = OffsetFlatBreps(finalBreps_wall_5, laser_tolerance);
                var wall_5_extrude_drew = OffsetFlatBreps(extrude_2_wall_5, laser_tolerance);
                // Same pattern for the fifth wall group, summing the four earlier enabled wall
                // widths plus 400.
                double gap = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + (hasWall3 ? wall_3_material_width : 0) + (hasWall4 ? wall_4_material_width : 0) + 400;
                var nest = NestBreps(offsetBreps_wall_5, wall_5_extrude_drew, wall_5_material_length, wall_5_material_width, _globalBoundingbox);
                wall_5_nested = MoveObject(nest.Item1, "y", gap);
                wall_5_extrude_nested = MoveObject(nest.Item4, "y", gap);
                sheetCrv_1e = MoveObject(nest.Item2, "y", gap);
                sheetText_1e = MoveObject(nest.Item3, "y", gap);
                sheetText_2e = CreateSheetLabels(sheetCrv_1e, name_wall_5, 50);
                drawCrvLines_5 = DrawCurveLines(wall_5_extrude_nested, curve_distance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(70);

            Grasshopper.DataTree<Rhino.Geometry.Brep> window_final = null, extrude_1_window = null, finalBreps_window = null, extrude_2_window = null, extrude_1b_window = null, extrude_2b_window = null, window_nested = null, window_extrude_nested = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1f = null;
            Grasshopper.DataTree<TextEntity> sheetText_1f = null, sheetText_2f = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> drawCrvLines_6 = new();
            // The window reuses ProcessWall and the wall nesting steps. It is stacked after the
            // five wall groups with a base of 500.
            if (hasWindow)
            {
                (window_final, extrude_1_window, finalBreps_window, extrude_2_window, extrude_1b_window, extrude_2b_window)
                    = ProcessWall(scaledWindow, window_material_length, window_material_width, window_material_thickness,
                        curve_distance, _boundingbox_window,
                        pct => progress?.Report(70 + pct * 4 / 100));

                var offsetBreps_window = OffsetFlatBreps(finalBreps_window, laser_tolerance);
                var window_extrude_drew = OffsetFlatBreps(extrude_2_window, laser_tolerance);
                double gap = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + (hasWall3 ? wall_3_material_width : 0) + (hasWall4 ? wall_4_material_width : 0) + (hasWall5 ? wall_5_material_width : 0) + 500;
                var nest = NestBreps(offsetBreps_window, window_extrude_drew, window_material_length, window_material_width, _globalBoundingbox);
                window_nested = MoveObject(nest.Item1, "y", gap);
                window_extrude_nested = MoveObject(nest.Item4, "y", gap);
                sheetCrv_1f = MoveObject(nest.Item2, "y", gap);
                sheetText_1f = MoveObject(nest.Item3, "y", gap);
                sheetText_2f = CreateSheetLabels(sheetCrv_1f, name_window, 50);
                drawCrvLines_6 = DrawCurveLines(window_extrude_nested, curve_distance);
            }

            progress?.Report(75);

            // Total width of every enabled wall and window sheet row. The slab, roof and stair
            // gaps start from this sum.
            double wall_width = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + (hasWall3 ? wall_3_material_width : 0) + (hasWall4 ? wall_4_material_width : 0) + (hasWall5 ? wall_5_material_width : 0) + (hasWindow ? window_material_width : 0);

            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_1_extrude = new();
            Grasshopper.DataTree<Rhino.Geometry.Brep> extrude_1_slab_1 = null, slab_1_final_offset = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1g = null;
            Grasshopper.DataTree<TextEntity> sheetText_1g = null, sheetText_2g = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> finalwall_bottom_final = new();
            // Slab 1's extrusion is passed to Finalwall_bottom together with every wall's final
            // and first-extrusion trees. Disabled walls arrive there as null.
            if (hasSlab1)
            {
                (slab_1_extrude, extrude_1_slab_1, var finalBreps_slab_1) =
                    ProcessSlab(scaledSlab1, slab_1_material_thickness,
                                pct => progress?.Report(75 + pct / 100));

                var wallBottom = Finalwall_bottom(extrude_1_slab_1, wall_1_final, extrude_1_wall_1, wall_2_final, extrude_1_wall_2, wall_3_final, extrude_1_wall_3, wall_4_final, extrude_1_wall_4, wall_5_final, extrude_1_wall_5, window_final, extrude_1_window);

                // Slabs continue the y stacking after all wall and window rows, with base 600.
                double gap = wall_width + 600;
                // Slabs pass null as the extrusion input, and their fourth nest output is not
                // used.
                var nest = NestBreps(finalBreps_slab_1, null, slab_1_material_length, slab_1_material_width, _globalBoundingbox);
                var slab_1_final = MoveObject(nest.Item1, "y", gap);
                sheetCrv_1g = MoveObject(nest.Item2, "y", gap);
                sheetText_1g = MoveObject(nest.Item3, "y", gap);
                sheetText_2g = CreateSheetLabels(sheetCrv_1g, name_slab_1, 50);
                // Wall-bottom engraving curves from each slab and the stair accumulate into this
                // one tree. They are painted later as engraving curves.
                finalwall_bottom_final.MergeTree(Finalwall_bottom_final(extrude_1_slab_1, slab_1_final, sheetText_1g, wallBottom));
                // Unlike the walls, the slab offset is applied after nesting and moving. The
                // nested layout therefore does not include the tolerance.
                slab_1_final_offset = OffsetFlatBreps(slab_1_final, laser_tolerance);
            }

            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_2_extrude = new();
            Grasshopper.DataTree<Rhino.Geometry.Brep> extrude_1_slab_2 = null, slab_2_final_offset = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1h = null;
            Grasshopper.DataTree<TextEntity> sheetText_1h = null, sheetText_2h = null;
            if (hasSlab2)
            {
                (slab_2_extrude, extrude_1_slab_2, var finalBreps_slab_2) =
                    ProcessSlab(scaledSlab2, slab_2_material_thickness,
                                pct => progress?.Report(76 + pct / 100));

                var wallBottom = Finalwall_bottom(extrude_1_slab_2, wall_1_final, extrude_1_wall_1, wall_2_final, extrude_1_wall_2, wall_3_final, extrude_1_wall_3, wall_4_final, extrude_1_wall_4, wall_5_final, extrude_1_wall_5, window_final, extrude_1_window);

                // Adds slab 1's width, when enabled, to the wall rows, with base 700.
                double gap = wall_width + (hasSlab1 ? slab_1_material_width : 0) + 700;
                var nest = NestBreps(finalBreps_slab_2, null, slab_2_material_length, slab_2_material_width, _globalBoundingbox);
                var slab_2_final = MoveObject(nest.Item1, "y", gap);
                sheetCrv_1h = MoveObject(nest.Item2, "y", gap);
                sheetText_1h = MoveObject(nest.Item3, "y", gap);
                sheetText_2h = CreateSheetLabels(sheetCrv_1h, name_slab_2, 50);
                finalwall_bottom_final.MergeTree(Finalwall_bottom_final(extrude_1_slab_2, slab_2_final, sheetText_1h, wallBottom));
                slab_2_final_offset = OffsetFlatBreps(slab_2_final, laser_tolerance);
            }

            Grasshopper.DataTree<Rhino.Geometry.Brep> slab_3_extrude = new();
            Grasshopper.DataTree<Rhino.Geometry.Brep> extrude_1_slab_3 = null, slab_3_final_offset = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_1i = null;
            Grasshopper.DataTree<TextEntity> sheetText_1i = null, sheetText_2i = null;
            if (hasSlab3)
            {
                (slab_3_extrude, extrude_1_slab_3, var finalBreps_slab_3) =
                    ProcessSlab(scaledSlab3, slab_3_material_thickness,
                                pct => progress?.Report(77 + pct / 100));

                var wallBottom = Finalwall_bottom(extrude_1_slab_3, wall_1_final, extrude_1_wall_1, wall_2_final, extrude_1_wall_2, wall_3_final, extrude_1_wall_3, wall_4_final, extrude_1_wall_4, wall_5_final, extrude_1_wall_5, window_final, extrude_1_window);

                // Adds the widths of the enabled first two slabs to the wall rows, with base 800.
                double gap = wall_width + (hasSlab1 ? slab_1_material_width : 0) + (hasSlab2 ? slab_2_material_width : 0) + 800;
                var nest = NestBreps(finalBreps_slab_3, null, slab_3_material_length, slab_3_material_width, _globalBoundingbox);
                var slab_3_final = MoveObject(nest.Item1, "y", gap);
                sheetCrv_1i = MoveObject(nest.Item2, "y", gap);
                sheetText_1i = MoveObject(nest.Item3, "y", gap);
                sheetText_2i = CreateSheetLabels(sheetCrv_1i, name_slab_3, 50);
                finalwall_bottom_final.MergeTree(Finalwall_bottom_final(extrude_1_slab_3, slab_3_final, sheetText_1i, wallBottom));
                slab_3_final_offset = OffsetFlatBreps(slab_3_final, laser_tolerance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(78);

            Grasshopper.DataTree<Rhino.Geometry.Brep> roofs_extrude = new();
            Grasshopper.DataTree<Rhino.Geometry.Brep> roof_offset = null, roof_1_extrude_offset = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_roof = null;
            Grasshopper.DataTree<TextEntity> sheetText_roof = null, sheetText_roof_2 = null;
            if (hasRoof)
            {
                // The first and third outputs of AngleCalculation on the scaled roof are combined
                // into one tree. AngleCalculation is evaluated separately for each.
                var lastBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
                lastBreps.MergeTree(AngleCalculation(scaledRoof).Item1);
                lastBreps.MergeTree(AngleCalculation(scaledRoof).Item3);

                // Takes the thickness of the first enabled slab in the order 1, 2, 3, or 0 when
                // none is enabled. With slab 1 off and slab 2 at 3, this gives 3.
                double slabUnder = hasSlab1 ? slab_1_material_thickness : hasSlab2 ? slab_2_material_thickness : hasSlab3 ? slab_3_material_thickness : 0;

                // TopSurface receives the combined roof Breps and that slab thickness, and
                // Vector_Z_transform is applied to its result.
                Grasshopper.DataTree<Rhino.Geometry.Brep> top_surface = Vector_Z_transform(TopSurface(lastBreps, slabUnder));
                // The fourth output of OffsetLineBySrfAngle, offset by the roof thickness, goes
                // through LowerBranch and Vector_Z_transform again. The result is the roof pieces
                // used for both extrusion and cutting.
                roof_offset = Vector_Z_transform(LowerBranch(OffsetLineBySrfAngle(top_surface, roof_material_thickness).Item4));
                // The extruded roof is what gets baked to the 3D layer and included in the zoom.
                roofs_extrude = ExtrudeSrf(roof_offset, roof_material_thickness);

                // The cut pieces are flattened from roof_offset, not from the extrusion.
                var finalBreps_roof = FlattenBreps(roof_offset);
                // Sums every enabled wall, window and slab width, plus 900. This equals wall_width
                // plus the slab widths.
                double gap = (hasWall1 ? wall_1_material_width : 0) + (hasWall2 ? wall_2_material_width : 0) + (hasWall3 ? wall_3_material_width : 0) + (hasWall4 ? wall_4_material_width : 0) + (hasWall5 ? wall_5_material_width : 0) + (hasWindow ? window_material_width : 0) + (hasSlab1 ? slab_1_material_width : 0) + (hasSlab2 ? slab_2_material_width : 0) + (hasSlab3 ? slab_3_material_width : 0) + 900;
                var nest = NestBreps(finalBreps_roof, null, roof_material_length, roof_material_width, _globalBoundingbox);
                var roofs_final = MoveObject(nest.Item1, "y", gap);
                sheetCrv_roof = MoveObject(nest.Item2, "y", gap);
                sheetText_roof = MoveObject(nest.Item3, "y", gap);
                sheetText_roof_2 = CreateSheetLabels(sheetCrv_roof, name_roof, 50);
                // As with the slabs, the tolerance offset is applied after nesting and moving.
                roof_1_extrude_offset = OffsetFlatBreps(roofs_final, laser_tolerance);
            }

            if (token.IsCancellationRequested)
                return;

            progress?.Report(80);

            Grasshopper.DataTree<Rhino.Geometry.Brep> stair_extrude = new();
            Grasshopper.DataTree<Rhino.Geometry.Brep> extrude_1_stair = null, stair_final_offset = null;
            Grasshopper.DataTree<Rhino.Geometry.Curve> sheetCrv_stair = null;
            Grasshopper.DataTree<TextEntity> sheetText_stair = null, sheetText_stair_2 = null;
            // The stair uses ProcessSlab and adds its wall-bottom curves to the same engraving
            // tree as the slabs.
            if (hasStair)
            {
                (stair_extrude, extrude_1_stair, var finalBreps_stair) =
                    ProcessSlab(scaledStair, stair_material_thickness,
                                pct => progress?.Report(80 + pct / 100));

                var wallBottom = Finalwall_bottom(extrude_1_stair, wall_1_final, extrude_1_wall_1, wall_2_final, extrude_1_wall_2, wall_3_final, extrude_1_wall_3, wall_4_final, extrude_1_wall_4, wall_5_final, extrude_1_wall_5, window_final, extrude_1_window);

                // The stair row comes last, counting the roof width when the roof is enabled, plus
                // 1000.
                double gap = wall_width + (hasSlab1 ? slab_1_material_width : 0) + (hasSlab2 ? slab_2_material_width : 0) + (hasSlab3 ? slab_3_material_width : 0) + (hasRoof ? roof_material_width : 0) + 1000;
                var nest = NestBreps(finalBreps_stair, null, stair_material_length, stair_material_width, _globalBoundingbox);
                var stair_final = MoveObject(nest.Item1, "y", gap);
                sheetCrv_stair = MoveObject(nest.Item2, "y", gap);
                sheetText_stair = MoveObject(nest.Item3, "y", gap);
                sheetText_stair_2 = CreateSheetLabels(sheetCrv_stair, name_stair, 50);
                finalwall_bottom_final.MergeTree(Finalwall_bottom_final(extrude_1_stair, stair_final, sheetText_stair, wallBottom));
                stair_final_offset = OffsetFlatBreps(stair_final, laser_tolerance);
            }

            // Collects the 3D-side pieces that get vertical labels. These are both label extrusion
            // sets of each wall and the window, plus the slab and stair first extrusions and the
            // roof offset pieces.
            var labelBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            labelBreps.MergeTree(extrude_1b_wall_1);
            labelBreps.MergeTree(extrude_2b_wall_1);
            labelBreps.MergeTree(extrude_1b_wall_2);
            labelBreps.MergeTree(extrude_2b_wall_2);
            labelBreps.MergeTree(extrude_1b_wall_3);
            labelBreps.MergeTree(extrude_2b_wall_3);
            labelBreps.MergeTree(extrude_1b_wall_4);
            labelBreps.MergeTree(extrude_2b_wall_4);
            labelBreps.MergeTree(extrude_1b_wall_5);
            labelBreps.MergeTree(extrude_2b_wall_5);
            labelBreps.MergeTree(extrude_1b_window);
            labelBreps.MergeTree(extrude_2b_window);
            // Slab and stair extrusions stay null when their element is disabled, so they are
            // merged only when set.
            if (extrude_1_slab_1 != null) labelBreps.MergeTree(extrude_1_slab_1);
            if (extrude_1_slab_2 != null) labelBreps.MergeTree(extrude_1_slab_2);
            if (extrude_1_slab_3 != null) labelBreps.MergeTree(extrude_1_slab_3);
            labelBreps.MergeTree(roof_offset);
            if (extrude_1_stair != null) labelBreps.MergeTree(extrude_1_stair);
            // The vertical labels become part of material_text, so they are painted with the sheet
            // texts.
            var verticalLabels = CreateVerticalLabels(labelBreps);

            progress?.Report(85);

            // Gathers every cut piece in its final sheet position. Wall pieces were offset before
            // nesting, while slab, roof and stair pieces were offset after moving.
            var objectBreps = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            objectBreps.MergeTree(wall_1_nested);
            objectBreps.MergeTree(wall_1_extrude_nested);
            objectBreps.MergeTree(wall_2_nested);
            objectBreps.MergeTree(wall_2_extrude_nested);
            objectBreps.MergeTree(wall_3_nested);
            objectBreps.MergeTree(wall_3_extrude_nested);
            objectBreps.MergeTree(wall_4_nested);
            objectBreps.MergeTree(wall_4_extrude_nested);
            objectBreps.MergeTree(wall_5_nested);
            objectBreps.MergeTree(wall_5_extrude_nested);
            objectBreps.MergeTree(window_nested);
            objectBreps.MergeTree(window_extrude_nested);
            objectBreps.MergeTree(slab_1_final_offset);
            objectBreps.MergeTree(slab_2_final_offset);
            objectBreps.MergeTree(slab_3_final_offset);
            objectBreps.MergeTree(roof_1_extrude_offset);
            objectBreps.MergeTree(stair_final_offset);

            // Sheet outline curves for every group, later painted as the "Rectangle" category.
            var material_rectangle_crv = new Grasshopper.DataTree<Rhino.Geometry.Curve>();
            material_rectangle_crv.MergeTree(sheetCrv_1);
            material_rectangle_crv.MergeTree(sheetCrv_1b);
            material_rectangle_crv.MergeTree(sheetCrv_1c);
            material_rectangle_crv.MergeTree(sheetCrv_1d);
            material_rectangle_crv.MergeTree(sheetCrv_1e);
            material_rectangle_crv.MergeTree(sheetCrv_1f);
            material_rectangle_crv.MergeTree(sheetCrv_1g);
            material_rectangle_crv.MergeTree(sheetCrv_1h);
            material_rectangle_crv.MergeTree(sheetCrv_1i);
            material_rectangle_crv.MergeTree(sheetCrv_roof);
            material_rectangle_crv.MergeTree(sheetCrv_stair);

            // Combines both texts of each sheet with the vertical labels into one text tree.
            var material_text = new Grasshopper.DataTree<TextEntity>();
            material_text.MergeTree(sheetText_1);
            material_text.MergeTree(sheetText_2);
            material_text.MergeTree(sheetText_1b);
            material_text.MergeTree(sheetText_2b);
            material_text.MergeTree(sheetText_1c);
            material_text.MergeTree(sheetText_2c);
            material_text.MergeTree(sheetText_1d);
            material_text.MergeTree(sheetText_2d);
            material_text.MergeTree(sheetText_1e);
            material_text.MergeTree(sheetText_2e);
            material_text.MergeTree(sheetText_1f);
            material_text.MergeTree(sheetText_2f);
            material_text.MergeTree(sheetText_1g);
            material_text.MergeTree(sheetText_2g);
            material_text.MergeTree(sheetText_1h);
            material_text.MergeTree(sheetText_2h);
            material_text.MergeTree(sheetText_1i);
            material_text.MergeTree(sheetText_2i);
            material_text.MergeTree(sheetText_roof);
            material_text.MergeTree(sheetText_roof_2);
            material_text.MergeTree(sheetText_stair);
            material_text.MergeTree(sheetText_stair_2);
            material_text.MergeTree(verticalLabels);

            // Each wall's 3D output is its final Breps plus its first extrusion set.
            var wall_1_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            wall_1_show.MergeTree(wall_1_final);
            wall_1_show.MergeTree(extrude_1_wall_1);

            var wall_2_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            wall_2_show.MergeTree(wall_2_final);
            wall_2_show.MergeTree(extrude_1_wall_2);

            var wall_3_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            wall_3_show.MergeTree(wall_3_final);
            wall_3_show.MergeTree(extrude_1_wall_3);

            var wall_4_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            wall_4_show.MergeTree(wall_4_final);
            wall_4_show.MergeTree(extrude_1_wall_4);

            var wall_5_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            wall_5_show.MergeTree(wall_5_final);
            wall_5_show.MergeTree(extrude_1_wall_5);

            var window_show = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            window_show.MergeTree(window_final);
            window_show.MergeTree(extrude_1_window);

            var wall_drawCrvLines = new Grasshopper.DataTree<Rhino.Geometry.Curve>();
            wall_drawCrvLines.MergeTree(drawCrvLines);
            wall_drawCrvLines.MergeTree(drawCrvLines_2);
            wall_drawCrvLines.MergeTree(drawCrvLines_3);
            wall_drawCrvLines.MergeTree(drawCrvLines_4);
            wall_drawCrvLines.MergeTree(drawCrvLines_5);
            wall_drawCrvLines.MergeTree(drawCrvLines_6);

            // Splits the combined cut pieces into outer and inner curve trees, which are painted
            // as separate categories.
            var (object_outterCrv, object_innerCrv) = Sort_InOrOut(objectBreps);

            // Combines the slab and stair extrusions only for the zoom call; each is baked
            // separately.
            var slabs_all_extrude = new Grasshopper.DataTree<Rhino.Geometry.Brep>();
            slabs_all_extrude.MergeTree(slab_1_extrude);
            slabs_all_extrude.MergeTree(slab_2_extrude);
            slabs_all_extrude.MergeTree(slab_3_extrude);
            slabs_all_extrude.MergeTree(stair_extrude);

            progress?.Report(97);

            // All document changes (bake, paint, zoom, redraw, unit reset) are grouped in this
            // delegate, handed to RhinoApp.InvokeOnUiThread so they run on Rhino's UI thread.
            Rhino.RhinoApp.InvokeOnUiThread(new Action(delegate ()
            {
                // Every 3D output is baked onto this one layer, each under its element name.
                string layerName = "LaserCuttingDrawings_3D modeling";

                BakeObject(wall_1_show, name_wall_1, layerName);
                BakeObject(wall_2_show, name_wall_2, layerName);
                BakeObject(wall_3_show, name_wall_3, layerName);
                BakeObject(wall_4_show, name_wall_4, layerName);
                BakeObject(wall_5_show, name_wall_5, layerName);
                BakeObject(window_show, name_window, layerName);
                BakeObject(slab_1_extrude, name_slab_1, layerName);
                BakeObject(slab_2_extrude, name_slab_2, layerName);
                BakeObject(slab_3_extrude, name_slab_3, layerName);
                BakeObject(roofs_extrude, name_roof, layerName);
                BakeObject(stair_extrude, name_stair, layerName);

                // The laser-cutting layer is painted only when HasPieces accepts objectBreps.
                if (HasPieces(objectBreps))
                {
                    string layerName_2 = "LaserCuttingDrawings";
                    // Outer and inner cut curves are painted in different colours. Wall-bottom
                    // curves and wall drawing lines share the "EngraveCrv" category and colour.
                    PaintCrv(object_outterCrv, layerName_2, "OutterCrv", (255, 0, 255));
                    PaintCrv(object_innerCrv, layerName_2, "InnerCrv", (255, 0, 0));
                    PaintCrv(finalwall_bottom_final, layerName_2, "EngraveCrv", (0, 0, 255));
                    PaintCrv(wall_drawCrvLines, layerName_2, "EngraveCrv", (0, 0, 255));
                    PaintCrv(material_rectangle_crv, layerName_2, "Rectangle", (0, 0, 0));
                    PaintText(material_text, layerName_2, "Text", (0, 0, 0));
                }

                // The zoom takes the 3D groups, with slabs and stair passed as one combined tree
                // and the roof extrusion separately.
                ZoomToBrep(wall_1_show, wall_2_show, wall_3_show, wall_4_show, wall_5_show, window_show,
                           slabs_all_extrude, roofs_extrude);
                // ActiveDoc is null-checked here, so the redraw is skipped when there is no active
                // document.
                Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
                // Runs after baking and painting, the counterpart of the ReadDocUnits call at the
                // start of Run.
                ResetDocUnits();
            }));

            // Reported once the InvokeOnUiThread call returns.
            progress?.Report(100);
        }
    }
}

using System;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects;
using Rhino.Geometry;
using CyneDor;

namespace solvidex
{
    // Wall, slab, stair, roof and window layers for the WallAndSlab component, plus the curved line spacing.
    public class WallAndSlabWindow : LaserFishForm
    {
        /// <summary>
        /// This is the curved line spacing field; IsReady rejects the window while it does not
        /// parse.
        /// </summary>
        private readonly TextBox CurveDistanceInput = NumberBox("10", 60);
        /// <summary>
        /// PrepareJob reads rows 0 to 4 of WALL, 0 to 2 of SLAB and row 0 of every other section.
        /// </summary>
        private readonly Section Wall = new Section("WALL", 5);
        private readonly Section Slab = new Section("SLAB", 3);
        private readonly Section Stair = new Section("STAIR", 1);
        private readonly Section Roof = new Section("ROOF", 1);
        private readonly Section Window = new Section("WINDOW", 1);
        private readonly WallAndSlab _processor = new WallAndSlab();
        

        public WallAndSlabWindow() : base("LaserFish - WallAndSlab")
        {
            CurveDistanceInput.TextChanged += (s, e) => ValidateInputs();

            // Curve distance is in display units, default 10 mm
            UnitDefault(CurveDistanceInput, new[] { "10", "1", "0.01", "0.4", "0.03" });

            // The fixed size combined with the Scrollable lets the five sections scroll when their
            // rows outgrow the window.
            ClientSize = new Size(840, 500);
            Content = new Scrollable
            {
                Border = BorderType.None,
                ExpandContentWidth = true,
                Content = new StackLayout
                {
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Items =
                    {
                        new StackLayout
                        {
                            Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, Spacing = 20,
                            Padding = new Padding(0, 0, 0, 5),
                            Items = { Field("SCALE :", ScaleInput), UnitField("CURVED LINE SPACING :", CurveDistanceInput), UnitField("LASER TOLERANCE :", LaserToleranceInput), UnitsField() },
                        },
                        SectionView(Wall),
                        SectionView(Slab),
                        SectionView(Stair),
                        SectionView(Roof),
                        SectionView(Window),
                        Footer(),
                    },
                },
            };

            ValidateInputs();
        }

        protected override bool IsReady()
        {
            // A missing or unparsable spacing blocks the run before any rows are checked.
            if (Num(CurveDistanceInput) == null) return false;
            // At least one row in any section is enough, but every section must still pass
            // RowsValid.
            if (Wall.Rows.Count == 0 && Slab.Rows.Count == 0 && Stair.Rows.Count == 0 && Roof.Rows.Count == 0 && Window.Rows.Count == 0) return false;
            return RowsValid(Wall) && RowsValid(Slab) && RowsValid(Stair) && RowsValid(Roof) && RowsValid(Window);
        }

        /// <summary>
        /// Unlike the terrain window, only breps and extrusions convert here; meshes, surfaces and
        /// everything else become null.
        /// </summary>
        private static Brep ToBrep(GeometryBase geo)
        {
            if (geo is Brep brep) return brep;
            if (geo is Extrusion extrusion) return extrusion.ToBrep();
            return null;
        }

        // A section's generated input tree (empty when it has no row)
        private static DataTree<Brep> Tree(Section s, int i)
        {
            // A missing row gives an empty tree, so the matching has flag ends up false.
            if (s.Rows.Count <= i) return new DataTree<Brep>();
            return GetBrepsFromLayer(s.Rows[i].SelectedLayer, ToBrep);
        }

        // Leaf layer name for a file prefix, with fallback when the row is unpicked
        private static string LeafName(Section s, int i, string fallback) =>
            s.Rows.Count <= i || string.IsNullOrEmpty(s.Rows[i].SelectedLayer)
                ? fallback
                : s.Rows[i].SelectedLayer.Split(new[] { "::" }, StringSplitOptions.None)[^1];

        /// <summary>
        /// Reads each section's rows, leaf names and sizes into locals and returns a delegate that
        /// passes them all positionally to WallAndSlab.Run with progress and cancellation. Rows
        /// that do not exist become empty trees, zero sizes, fallback names and false flags.
        /// </summary>
        protected override Action<IProgress<int>, CancellationToken> PrepareJob(double scale, double laserTolerance)
        {
            // With no parsed value, 10 / InputToMm is multiplied back by InputToMm, so the
            // fallback always comes out as 10 for any non-zero factor.
            var curveDistance = (Num(CurveDistanceInput) ?? 10 / InputToMm) * InputToMm;

            // Trees in the component's order: walls 1..5, window, slabs 1..3, roof, stair
            var trees = new[]
            {
                Tree(Wall, 0), Tree(Wall, 1), Tree(Wall, 2), Tree(Wall, 3), Tree(Wall, 4),
                Tree(Window, 0), Tree(Slab, 0), Tree(Slab, 1), Tree(Slab, 2), Tree(Roof, 0), Tree(Stair, 0),
            };
            // The indices follow the array order above, so trees[5] is the window and trees[9] is
            // the roof; reordering either list without the other swaps inputs.
            var (wall_1_Tree, wall_2_Tree, wall_3_Tree, wall_4_Tree, wall_5_Tree,
                 window_Tree, slab_1_Tree, slab_2_Tree, slab_3_Tree, roofTree, stairTree) =
                (trees[0], trees[1], trees[2], trees[3], trees[4], trees[5], trees[6], trees[7], trees[8], trees[9], trees[10]);

            // Every file prefix takes the leaf layer name
            var (w1n, w2n, w3n, w4n, w5n) = (LeafName(Wall, 0, "Wall_1"), LeafName(Wall, 1, "Wall_2"), LeafName(Wall, 2, "Wall_3"), LeafName(Wall, 3, "Wall_4"), LeafName(Wall, 4, "Wall_5"));
            // A layer path such as "Site::Facade::North" splits on "::" and the last element,
            // "North", becomes the prefix.
            var winn = LeafName(Window, 0, "Window");
            var (s1n, s2n, s3n) = (LeafName(Slab, 0, "Slab_1"), LeafName(Slab, 1, "Slab_2"), LeafName(Slab, 2, "Slab_3"));
            var stn = LeafName(Stair, 0, "Stair");
            var rn = LeafName(Roof, 0, "Roof");

            // All three sizes are zeroed first, so rows beyond the section's count report 0, 0, 0.
            void SizeOf(Section s, int i, out double l, out double w, out double t)
            {
                l = w = t = 0;
                if (s.Rows.Count > i) ParseSize(s.Rows[i], out l, out w, out t);
            }

            SizeOf(Wall, 0, out var w1l, out var w1w, out var w1t);
            SizeOf(Wall, 1, out var w2l, out var w2w, out var w2t);
            SizeOf(Wall, 2, out var w3l, out var w3w, out var w3t);
            SizeOf(Wall, 3, out var w4l, out var w4w, out var w4t);
            SizeOf(Wall, 4, out var w5l, out var w5w, out var w5t);
            SizeOf(Window, 0, out var winl, out var winw, out var wint);
            SizeOf(Slab, 0, out var sl, out var sw, out var st);
            SizeOf(Slab, 1, out var sl2, out var sw2, out var st2);
            SizeOf(Slab, 2, out var sl3, out var sw3, out var st3);
            SizeOf(Stair, 0, out var stairL, out var stairW, out var stairT);
            SizeOf(Roof, 0, out var rl, out var rw, out var rt);

            // Each flag depends on whether the layer produced any breps, not merely on whether a
            // row exists.
            bool hasWall1 = wall_1_Tree.DataCount > 0, hasWall2 = wall_2_Tree.DataCount > 0, hasWall3 = wall_3_Tree.DataCount > 0, hasWall4 = wall_4_Tree.DataCount > 0, hasWall5 = wall_5_Tree.DataCount > 0;
            bool hasWindow = window_Tree.DataCount > 0;
            bool hasSlab1 = slab_1_Tree.DataCount > 0, hasSlab2 = slab_2_Tree.DataCount > 0, hasSlab3 = slab_3_Tree.DataCount > 0;
            bool hasRoof = roofTree.DataCount > 0, hasStair = stairTree.DataCount > 0;

            // The delegate captures this local and the values above, not the controls.
            var processor = _processor;
            // Every argument is positional, so this order alone pairs each value with its
            // parameter in Run.
            return (progress, token) => processor.Run(
                wall_1_Tree, wall_2_Tree, wall_3_Tree, wall_4_Tree, wall_5_Tree,
                window_Tree,
                slab_1_Tree, slab_2_Tree, slab_3_Tree,
                roofTree, stairTree,
                scale, curveDistance, laserTolerance,
                w1l, w1w, w1t, w2l, w2w, w2t, w3l, w3w, w3t, w4l, w4w, w4t, w5l, w5w, w5t,
                winl, winw, wint,
                sl, sw, st, sl2, sw2, st2, sl3, sw3, st3,
                rl, rw, rt,
                stairL, stairW, stairT,
                hasWall1, hasWall2, hasWall3, hasWall4, hasWall5,
                hasWindow,
                hasSlab1, hasSlab2, hasSlab3,
                hasRoof, hasStair,
                w1n, w2n, w3n, w4n, w5n, winn,
                s1n, s2n, s3n, rn, stn,
                progress, token);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Xunit;
using static CyneDor.SharedMethods;

namespace solvidex.Tests
{
    // The sheet and output steps that WallAndSlab.Run and Terrain.Run take after the gate.
    public class SheetTests
    {
        public SheetTests()
        {
            RhinoDoc.Create(null);
        }

        private static Brep Flat(double x, double y, double w, double d) =>
            Brep.CreatePlanarBreps(new[] { new Rectangle3d(new Plane(new Point3d(x, y, 0), Vector3d.XAxis, Vector3d.YAxis), w, d).ToNurbsCurve() }, 0.001)[0];

        private static DataTree<T> Tree<T>(params (int Path, T Item)[] items)
        {
            var tree = new DataTree<T>();
            foreach (var (path, item) in items)
                tree.Add(item, new GH_Path(path));
            return tree;
        }

        private static string Box(BoundingBox b) => $"{b.Min.X:0.##},{b.Min.Y:0.##},{b.Min.Z:0.##} {b.Max.X:0.##},{b.Max.Y:0.##},{b.Max.Z:0.##}";

        private static SheetItem Item(double w, double h) => new SheetItem { W = w, H = h };

        // Candidates are the origin and the spots right of and above each placed part, one margin
        // away, lowest first; a part closer than the margin overlaps.
        [Fact]
        public void CandidatesAndOverlap()
        {
            var placed = new List<PlacedItem> { new PlacedItem { Item = Item(100, 50), X = 0, Y = 0 } };
            Assert.Equal(new[] { (0.0, 0.0), (120.0, 0.0), (0.0, 70.0) }, GetCandidatePositions(placed, 500, 300, 20));
            Assert.True(HasOverlap(placed, 110, 0, 10, 10, 20));
            Assert.True(HasOverlap(placed, 0, 60, 10, 10, 20));
            Assert.False(HasOverlap(placed, 120, 0, 10, 10, 20));
            Assert.False(HasOverlap(placed, 0, 70, 10, 10, 20));
        }

        // A part that fits nowhere as it is turns 90 degrees; one too big for a sheet either way
        // still gets placed, unturned.
        [Fact]
        public void PlaceTurnsAndOverflows()
        {
            var items = new List<SheetItem> { Item(300, 200), Item(250, 100), Item(600, 50) };
            var placed = BL_Place(items, 500, 300, 20);
            Assert.Equal(3, placed.Count);
            var turned = placed[1];
            Assert.True(turned.Item.Rotated);
            Assert.Equal((0, 320.0, 0.0, 100.0, 250.0), (turned.SheetIndex, turned.X, turned.Y, turned.Item.W, turned.Item.H));
            var big = placed[2];
            Assert.False(big.Item.Rotated);
            Assert.Equal(0, big.Y);
            Assert.DoesNotContain(placed, p => p != big && p.SheetIndex == big.SheetIndex && HasOverlap(new List<PlacedItem> { p }, big.X, 0, big.Item.W, big.Item.H, 20));
        }

        // Parts land inside their sheet's inset and apart from each other, turned where only that
        // fits; flat parts take the sheets after the vertical ones and continue their branch's
        // numbering.
        [Fact]
        public void NestBrepsOnSheets()
        {
            var vertical = Tree((0, Flat(0, 0, 280, 200)), (0, Flat(0, 0, 240, 50)), (0, Flat(0, 0, 300, 200)), (1, Flat(0, 0, 30, 30)));
            var flat = Tree((0, Flat(0, 0, 100, 100)));
            var model = Flat(0, 0, 1000, 500).GetBoundingBox(true);
            var (parts, sheets, labels, engrave, ids) = NestBreps(vertical, flat, 400, 300, model);

            Assert.Equal(3, sheets.DataCount);
            for (int si = 0; si < 3; si++)
            {
                var sheet = sheets.Branch(new GH_Path(si))[0].GetBoundingBox(true);
                Assert.Equal($"{si * 420},520,0 {si * 420 + 400},820,0", Box(sheet));
                var onSheet = (parts.Branch(new GH_Path(si)) ?? new List<Brep>())
                    .Concat(engrave.Branch(new GH_Path(si)) ?? new List<Brep>())
                    .Select(b => b.GetBoundingBox(true)).ToList();
                foreach (var b in onSheet)
                {
                    Assert.True(b.Min.X >= sheet.Min.X + 20 && b.Max.X <= sheet.Max.X - 20 && b.Min.Y >= sheet.Min.Y + 20 && b.Max.Y <= sheet.Max.Y - 20);
                    Assert.Single(onSheet, o => o.Min.X < b.Max.X + 20 && b.Min.X < o.Max.X + 20 && o.Min.Y < b.Max.Y + 20 && b.Min.Y < o.Max.Y + 20);
                }
            }
            Assert.Single(engrave.Branch(new GH_Path(2)));
            Assert.Equal("50,240", string.Join(",", parts.Branch(0).Select(b => b.GetBoundingBox(true).Diagonal).Where(d => d.X < d.Y).Select(d => $"{d.X},{d.Y}")));
            Assert.Equal(new[] { "0-0", "0-1", "1-0", "0-2", "0-3" }, ids.AllData());
            Assert.Equal(ids.AllData(), labels.AllData().Select(t => t.PlainText));
        }

        // Flat parts alone are nested too, with no vertical tree at all.
        [Fact]
        public void NestBrepsWithoutVerticalParts()
        {
            var (_, _, _, engrave, ids) = NestBreps(null, Tree((0, Flat(0, 0, 100, 100))), 400, 300, Flat(0, 0, 10, 10).GetBoundingBox(true));
            Assert.Equal(new[] { "0-0" }, ids.AllData());
            Assert.Single(engrave.AllData());
        }

        // Terrain pieces are tiled by the sheet less 40; a sheet of 40 or less makes no cut and
        // the piece is passed on whole.
        [Fact]
        public void SpliteUntilSizeInWithASmallSheet()
        {
            var piece = Flat(0, 0, 500, 500);
            var run = System.Threading.Tasks.Task.Run(() => SpliteUntilSizeIn(Tree((0, piece)), 30, 30));
            Assert.True(run.Wait(System.TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { piece }, run.Result.AllData());
            Assert.Equal(new[] { new GH_Path(0, 0) }, run.Result.Paths);
        }

        // One label per sheet, above it by its height plus 10, under the sheet's path and index.
        [Fact]
        public void SheetLabels()
        {
            var plane = new Plane(new Point3d(100, 50, 5), Vector3d.XAxis, Vector3d.YAxis);
            var sheets = Tree<Curve>((0, new Rectangle3d(Plane.WorldXY, 400, 300).ToNurbsCurve()), (0, new Rectangle3d(plane, 400, 300).ToNurbsCurve()), (2, new Rectangle3d(plane, 10, 10).ToNurbsCurve()));
            var labels = CreateSheetLabels(sheets, "Wall", 50);
            Assert.Equal("{0;0} {0;1} {2;0}", string.Join(" ", labels.Paths));
            Assert.Equal(new[] { "0,360,0", "100,410,0", "100,120,0" }, labels.AllData().Select(t => t.Plane.Origin.ToString()));
            Assert.All(labels.AllData(), t => Assert.Equal(("Wall", 50.0), (t.PlainText, t.TextHeight)));
        }

        // Outer loops go to the first tree and holes to the second, each under its brep's path.
        [Fact]
        public void SortInOrOut()
        {
            var holed = Brep.CreatePlanarBreps(new Curve[]
            {
                new Rectangle3d(Plane.WorldXY, 100, 100).ToNurbsCurve(),
                new Rectangle3d(new Plane(new Point3d(40, 40, 0), Vector3d.XAxis, Vector3d.YAxis), 10, 10).ToNurbsCurve(),
            }, 0.001)[0];
            var (outer, inner) = Sort_InOrOut(Tree((0, holed), (4, Flat(0, 0, 20, 10)), (5, (Brep)null)));
            Assert.Equal("{0}:400 {4}:60", string.Join(" ", outer.Paths.Select(p => p + ":" + outer.Branch(p)[0].GetLength())));
            Assert.Equal("{0}:40", string.Join(" ", inner.Paths.Select(p => p + ":" + inner.Branch(p)[0].GetLength())));
        }

        // Each brep gets its own layer <upper>::<group>::<first path index>-<item index>; baking
        // again reuses the layers; in an inch document the mm geometry is scaled back to inches.
        [Fact]
        public void BakeObjectLayers()
        {
            var doc = RhinoDoc.ActiveDoc;
            BakeObject(new DataTree<Brep>(), "Wall_1", "LaserCuttingDrawings_3D modeling");
            Assert.Single(Model.LayerPaths());

            var tree = Tree((0, Model.Box(0, 0, 254, 254, 254)), (0, Model.Box(0, 0, 1, 1, 1)), (3, Model.Box(0, 0, 1, 1, 1)));
            tree.Add(null, new GH_Path(3));
            doc.ModelUnitSystem = UnitSystem.Inches;
            ReadDocUnits();
            try
            {
                BakeObject(tree, "Wall_1", "LaserCuttingDrawings_3D modeling");
                BakeObject(tree, "Wall_1", "LaserCuttingDrawings_3D modeling");
            }
            finally
            {
                ResetDocUnits();
            }
            const string group = "LaserCuttingDrawings_3D modeling::Wall_1";
            Assert.Equal(new[] { "Default", "LaserCuttingDrawings_3D modeling", group, group + "::0-0", group + "::0-1", group + "::3-0" }, Model.LayerPaths());
            var layer = doc.Layers[doc.Layers.FindByFullPath(group + "::0-0", -1)];
            var baked = doc.Objects.FindByLayer(layer);
            Assert.Equal(2, baked.Length);
            Assert.Equal("0,0,0 10,10,10", Box(baked[0].Geometry.GetBoundingBox(true)));
        }

        // Only a non-null brep counts; otherwise the command line is told.
        [Fact]
        public void HasPiecesNeedsABrep()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.False(HasPieces(null));
                Assert.False(HasPieces(Tree((0, (Brep)null))));
                Assert.True(HasPieces(Tree((0, (Brep)null), (1, Flat(0, 0, 1, 1)))));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(2, output.ToString().Split("LaserFish: No pieces were generated.").Length - 1);
        }

        // Copies are scaled about the origin and moved so that all of them start at the origin;
        // per-branch boxes come with the first six slots.
        [Fact]
        public void ScaleAndMoveToOrigin()
        {
            var a = Model.Box(100, 200, 1000, 500, 300);
            var b = Model.Box(-500, 0, 200, 200, 100, 50);
            var r = ScaleAndMove(Tree((0, a)), Tree((3, b)), null, null, null, null, null, null, null, null, Tree((1, Model.Box(0, 0, 100, 100, 100))), 0.01);
            Assert.Equal("6,2,0 16,7,3", Box(r.boundary.Branch(0)[0].GetBoundingBox(true)));
            Assert.Equal("0,0,0.5 2,2,1.5", Box(r.bb_outline.Branch(new GH_Path(3))[0]));
            Assert.Equal("5,0,0 6,1,1", Box(r.accessory.Branch(new GH_Path(1))[0].GetBoundingBox(true)));
            Assert.Equal("0,0,0 16,7,3", Box(r.bb));
            Assert.Equal(0, r.slab1.DataCount);
            Assert.Equal("100,200,0 1100,700,300", Box(a.GetBoundingBox(true)));
        }
    }
}

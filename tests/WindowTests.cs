/*
 * Drives the wall-and-slab and terrain windows headlessly, as a user would, on a Rhino document.
 * The constructor creates a document before each test, and the helpers in Model read
 * RhinoDoc.ActiveDoc. Tests add layers and boxes, click buttons, fill rows and then check
 * readiness, row handling, scale and number parsing, unit switching and layer collection. The
 * START tests also check that a signed-out run stops at the sign-in gate without adding layers.
 * WallProbe and TerrainProbe subclass the windows only to reach their protected members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Forms;
using Eto.Headless;
using Grasshopper;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace solvidex.Tests
{
    // A document with layers holding boxes, and a few ways to drive a window as a user does.
    internal static class Model
    {
        /// <summary>
        /// Read on every use, so each helper acts on whichever document is active at the time of
        /// the call.
        /// </summary>
        public static RhinoDoc Doc => RhinoDoc.ActiveDoc;

        // Adds a layer (under the layer at parentPath) and returns its index.
        public static int Layer(string name, string parentPath = null)
        {
            var layer = new Layer { Name = name };
            // parentPath is a full path such as "A" or "A::B"; the child is linked by the parent's
            // Id, not by its index.
            if (parentPath != null)
                layer.ParentLayerId = Doc.Layers[Doc.Layers.FindByFullPath(parentPath, -1)].Id;
            // Layers.Add returns the new layer's index, which tests pass straight to Add as the
            // LayerIndex.
            return Doc.Layers.Add(layer);
        }

        // A w x d x h box with its lowest corner at (x, y, z).
        public static Brep Box(double x, double y, double w, double d, double h, double z = 0)
        {
            var plane = new Plane(new Point3d(x, y, z), Vector3d.XAxis, Vector3d.YAxis);
            var face = Brep.CreatePlanarBreps(new[] { new Rectangle3d(plane, w, d).ToNurbsCurve() }, 0.001)[0];
            // Extrudes the planar face up +Z by h, capped, into a closed box; Box(0, 0, 4000, 200,
            // 3000) spans x 0..4000, y 0..200 and z 0..3000.
            return face.Faces[0].CreateExtrusion(new LineCurve(Point3d.Origin, new Point3d(0, 0, h)), true);
        }

        public static void Add(GeometryBase geometry, int layer)
        {
            var attributes = new ObjectAttributes { LayerIndex = layer };
            // Anything that is not a Brep is cast to Curve, so any other geometry type throws
            // here.
            if (geometry is Brep brep)
                Doc.Objects.AddBrep(brep, attributes);
            else
                Doc.Objects.AddCurve((Curve)geometry, attributes);
        }

        /// <summary>
        /// A snapshot of every layer's full path in table order; comparing the snapshots from
        /// before and after START shows that no layer was added.
        /// </summary>
        public static List<string> LayerPaths()
        {
            var paths = new List<string>();
            foreach (var layer in Doc.Layers)
                paths.Add(layer.FullPath);
            return paths;
        }

        public static T[] All<T>(Form form) => form.Children.OfType<T>().ToArray();

        /// <summary>
        /// nth picks among buttons with the same text; for example, the second "-" belongs to the
        /// second row.
        /// </summary>
        public static Button Button(Form form, string text, int nth = 0) =>
            All<Button>(form).Where(b => b.Text == text).ElementAt(nth);

        // The layer drop-downs of the rows, in row order.
        public static DropDown[] LayerBoxes(Form form) => All<DropDown>(form).Where(d => d.DataStore is List<string>).ToArray();

        /// <summary>
        /// Text boxes are told apart only by placeholder text, so the boxes for one field come back
        /// in row order.
        /// </summary>
        public static TextBox[] Boxes(Form form, string placeholder) =>
            All<TextBox>(form).Where(t => t.PlaceholderText == placeholder).ToArray();

        // Picks the layer and types the sizes into the row as a user does.
        public static void FillRow(Form form, int row, string layer, string l, string w, string t)
        {
            var box = LayerBoxes(form)[row];
            // IndexOf gives -1 for a layer that is not listed, which leaves the drop-down with no
            // selection.
            box.SelectedIndex = ((List<string>)box.DataStore).IndexOf(layer);
            Boxes(form, "length")[row].Text = l;
            Boxes(form, "width")[row].Text = w;
            Boxes(form, "thickness")[row].Text = t;
        }

        // Clicks START signed out and pumps the UI thread until the form closes; returns what was
        // written and shown meanwhile.
        public static string Start(Form form)
        {
            Host.State(null);
            bool closed = false;
            // Subscribed before the click so that a close during the click itself is not missed.
            form.Closed += (s, e) => closed = true;
            var console = Console.Out;
            var output = new StringWriter();
            // Captures what is written during the run; the finally block restores the console even
            // if the click or the loop throws.
            Console.SetOut(output);
            try
            {
                HeadlessPlatform.Click(Button(form, "START"));
                // A 30-second cap: a form that never closes ends the loop, and Assert.True(closed)
                // then fails instead of the test hanging.
                var until = DateTime.UtcNow.AddSeconds(30);
                while (!closed && DateTime.UtcNow < until)
                {
                    // Each RunIteration processes pending UI events once; the short sleep keeps
                    // the loop from spinning.
                    Application.Instance.RunIteration();
                    Thread.Sleep(5);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.True(closed);
            // The progress view took the form's place.
            Assert.Single(All<ProgressBar>(form));
            return output.ToString();
        }
    }

    // Reaches the window's protected rules.
    internal class WallProbe : WallAndSlabWindow
    {
        /// <summary>
        /// Null when the scale text does not give a positive value; the Scale theory lists the
        /// cases.
        /// </summary>
        public double? ScaleValue => Scale();
        public bool Ready => IsReady();
        public static bool Num(string s, out double v) => TryNum(s, out v);
        public TextBox ScaleBox => ScaleInput;
        public DropDown Units => UnitsInput;

        public double[] ParsedSize(RowItem item)
        {
            // Packs the three outputs in length, width, thickness order so they can be compared
            // against expected millimetre values.
            ParseSize(item, out var l, out var w, out var t);
            return new[] { l, w, t };
        }

        public static DataTree<Brep> Breps(string layer, Func<GeometryBase, Brep> toBrep) => GetBrepsFromLayer(layer, toBrep);
    }

    internal class TerrainProbe : TerrainWindow
    {
        public bool Ready => IsReady();
    }

    public class WindowTests
    {
        /// <summary>
        /// Both lines must appear in the captured output of a signed-out START.
        /// </summary>
        private static readonly string[] SignedOut =
        {
            "LaserFish: Signed out. Run LaserFishLogin to sign in.",
            "[LaserFish] Your TallaLio sign-in has expired.",
        };

        public WindowTests()
        {
            // xUnit builds a new instance of the class for each test, so each test starts from a
            // fresh document.
            RhinoDoc.Create(null);
        }

        [Fact]
        public void WallAndSlabStartEndsAtTheGate()
        {
            Model.Add(Model.Box(0, 0, 4000, 200, 3000), Model.Layer("Walls"));
            var layers = Model.LayerPaths();
            var window = new WallAndSlabWindow();
            window.Show();
            HeadlessPlatform.Click(Model.Button(window, "+"));
            // FillRow arguments are row, layer, length, width and thickness.
            Model.FillRow(window, 0, "Walls", "600", "300", "3");
            Assert.True(Model.Button(window, "START").Enabled);

            string shown = Model.Start(window);
            foreach (var line in SignedOut)
                Assert.Contains(line, shown);
            // Run stopped before any geometry: nothing was baked.
            Assert.Equal(layers, Model.LayerPaths());
        }

        [Fact]
        public void TerrainStartEndsAtTheGate()
        {
            Model.Add(Model.Box(0, 0, 1000, 1000, 50), Model.Layer("Ground"));
            Model.Add(Model.Box(100, 100, 200, 200, 300), Model.Layer("Houses"));
            var layers = Model.LayerPaths();
            var window = new TerrainWindow();
            window.Show();
            HeadlessPlatform.Click(Model.Button(window, "+", 0));
            // The first "+" is clicked twice, giving row 0 for the ground and row 1 for the
            // houses.
            HeadlessPlatform.Click(Model.Button(window, "+", 0));
            Model.FillRow(window, 0, "Ground", "600", "400", "2");
            Model.FillRow(window, 1, "Houses", "600", "400", "1");
            // Picks the first mode of the only radio list; a building row is not ready without a
            // mode.
            Model.All<RadioButtonList>(window).Single().SelectedIndex = 0;
            Assert.True(Model.Button(window, "START").Enabled);

            string shown = Model.Start(window);
            foreach (var line in SignedOut)
                Assert.Contains(line, shown);
            Assert.Equal(layers, Model.LayerPaths());
        }

        // + adds a row listing the layers by full path, - removes its own row, and + is gone at
        // the section's maximum (five walls).
        [Fact]
        public void RowsComeAndGo()
        {
            Model.Layer("A");
            Model.Layer("B", "A");
            var window = new WallAndSlabWindow();
            for (int i = 0; i < 5; i++)
                HeadlessPlatform.Click(Model.Button(window, "+"));
            // Every click hits the first "+"; the fifth click brings that section to its maximum
            // and its "+" vanishes, leaving four.
            Assert.Equal(4, Model.All<Button>(window).Count(b => b.Text == "+"));
            // "Default" comes first, then each layer by full path, so the nested layer shows as
            // "A::B".
            Assert.Equal(new[] { "Default", "A", "A::B" }, (List<string>)Model.LayerBoxes(window)[0].DataStore);

            Model.Boxes(window, "length")[0].Text = "1";
            Model.Boxes(window, "length")[1].Text = "2";
            Model.Boxes(window, "length")[2].Text = "3";
            HeadlessPlatform.Click(Model.Button(window, "-", 1));
            // Removing row 1 shifts the later rows up, giving "1", then "3", then the fourth row's
            // untouched empty text.
            Assert.Equal(new[] { "1", "3", "" }, Model.Boxes(window, "length").Take(3).Select(b => b.Text));
            // Back below the maximum, the first section's "+" returns.
            Assert.Equal(5, Model.All<Button>(window).Count(b => b.Text == "+"));
        }

        [Fact]
        public void WallAndSlabIsReady()
        {
            Model.Layer("Walls");
            var window = new WallProbe();
            var start = Model.Button(window, "START");
            Assert.False(window.Ready);
            // The row added under the fifth "+" is the form's only row, so FillRow addresses it as
            // row 0.
            HeadlessPlatform.Click(Model.Button(window, "+", 4));
            Assert.False(window.Ready);
            // A thickness of 0 keeps the window not ready; "3" below makes it ready.
            Model.FillRow(window, 0, "Walls", "600", "300", "0");
            Assert.False(window.Ready);
            Model.Boxes(window, "thickness")[0].Text = "3";
            Assert.True(window.Ready);
            Assert.True(start.Enabled);

            // The curved line spacing must parse; empty takes its placeholder.
            var spacing = Model.Boxes(window, "10")[0];
            spacing.Text = "ten";
            Assert.False(start.Enabled);
            spacing.Text = "";
            Assert.True(start.Enabled);
            // So must the laser tolerance.
            Model.Boxes(window, "0.1")[0].Text = "x";
            Assert.False(start.Enabled);
        }

        [Fact]
        public void TerrainIsReady()
        {
            Model.Layer("Ground");
            var window = new TerrainProbe();
            window.Show();
            Assert.False(window.Ready);
            HeadlessPlatform.Click(Model.Button(window, "+", 0));
            Model.FillRow(window, 0, "Ground", "600", "400", "2");
            Assert.True(window.Ready);

            // A building row needs a mode.
            HeadlessPlatform.Click(Model.Button(window, "+", 0));
            Model.FillRow(window, 1, "Ground", "600", "400", "2");
            Assert.False(window.Ready);
            Model.All<RadioButtonList>(window).Single().SelectedIndex = 2;
            Assert.True(window.Ready);
            Assert.True(Model.Button(window, "START").Enabled);

            // Clearing row 1's layer makes the window not ready again.
            Model.LayerBoxes(window)[1].SelectedIndex = -1;
            Assert.False(window.Ready);
        }

        /// <summary>
        /// "1/100" is read as a fraction, 0.01, and empty falls back to 0.01; division by zero, a
        /// second slash or a negative value give null.
        /// </summary>
        [Theory]
        [InlineData("1/100", 0.01)]
        [InlineData("0.5", 0.5)]
        [InlineData("", 0.01)]
        [InlineData("1/0", null)]
        [InlineData("1/2/3", null)]
        [InlineData("-1", null)]
        public void Scale(string text, double? expected)
        {
            var window = new WallProbe();
            window.ScaleBox.Text = text;
            Assert.Equal(expected, window.ScaleValue);
        }

        // With a comma as the decimal mark, the local form parses first and a dot still works.
        [Fact]
        public void TryNumWithACommaCulture()
        {
            // A clone of the invariant culture with a comma as the decimal mark and a dot for
            // grouping.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = ".";
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                // Surrounding spaces are accepted; "2,5" reads as 2.5 in the local form.
                Assert.True(WallProbe.Num(" 2,5 ", out var v));
                Assert.Equal(2.5, v);
                // A dot still parses as a decimal point, giving 0.1 rather than a grouped 1.
                Assert.True(WallProbe.Num("0.1", out v));
                Assert.Equal(0.1, v);
                // TryNum itself rejects fractions.
                Assert.False(WallProbe.Num("1/100", out _));
            }
            finally
            {
                // Restored in finally so the comma culture does not leak into other tests.
                CultureInfo.CurrentCulture = saved;
            }
        }

        // An imperial document starts in inches; switching units changes labels and placeholders
        // and the factor sizes are converted to mm with.
        [Fact]
        public void UnitsSwitchLabelsAndSizes()
        {
            // Set before the window is built, so the window starts in inches.
            Model.Doc.ModelUnitSystem = UnitSystem.Inches;
            var window = new WallProbe();
            HeadlessPlatform.Click(Model.Button(window, "+"));
            var row = new RowItem { L = "10", W = "2.5", T = "x" };
            Assert.Equal(5, Model.All<Label>(window).Count(l => l.Text.StartsWith("inch")));
            // The sizes become millimetres: 10 in × 25.4 = 254 and 2.5 in × 25.4 = 63.5, while "x"
            // does not parse and gives 0.
            Assert.Equal(new[] { 254, 63.5, 0 }, window.ParsedSize(row));
            Assert.Single(Model.Boxes(window, "0.004"));

            window.Units.SelectedIndex = 1;
            // Index 1 is centimetres: 10 cm = 100 mm and 2.5 cm = 25 mm.
            Assert.Equal(new[] { 100.0, 25, 0 }, window.ParsedSize(row));
            Assert.Equal(3, Model.All<Label>(window).Count(l => l.Text == "cm"));
            Assert.Equal(2, Model.All<Label>(window).Count(l => l.Text == "cm x"));
            Assert.Single(Model.Boxes(window, "0.01"));
            Assert.Single(Model.Boxes(window, "1"));
        }

        // The layer's objects come first, then each child layer's; every converted brep has its own
        // branch, and what does not convert takes none. A bare name finds a nested layer.
        [Fact]
        public void GetBrepsFromLayer()
        {
            int a = Model.Layer("A");
            int b = Model.Layer("B", "A");
            int other = Model.Layer("Other");
            Model.Add(Model.Box(0, 0, 1, 1, 1), b);
            Model.Add(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)), a);
            Model.Add(Model.Box(5, 0, 2, 1, 1), a);
            Model.Add(Model.Box(9, 0, 3, 1, 1), b);
            Model.Add(Model.Box(0, 9, 1, 1, 1), other);
            // Passes only breps through, so the line curve converts to null and gets no branch.
            Func<GeometryBase, Brep> toBrep = g => g as Brep;

            var tree = WallProbe.Breps("A", toBrep);
            // Layer A's own box (width 2) comes first, then child B's boxes (widths 1 and 3), each
            // in its own branch.
            Assert.Equal("{0} {1} {2}", string.Join(" ", tree.Paths));
            Assert.Equal(new[] { 2.0, 1, 3 }, tree.AllData().Select(x => x.GetBoundingBox(true).Diagonal.X).ToArray());
            // The bare name "B" finds the nested layer "A::B"; an unknown name yields an empty
            // tree.
            Assert.Equal(2, WallProbe.Breps("B", toBrep).DataCount);
            Assert.Equal(0, WallProbe.Breps("None", toBrep).DataCount);
        }
    }
}

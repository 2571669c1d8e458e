/*
 * Provides an abstract Eto base window for LaserFish jobs. It holds shared inputs for scale, laser
 * tolerance and a unit choice, and sections of layer-plus-material-size rows. Any input change
 * runs ValidateInputs, which enables START only when the shared fields parse and the subclass's
 * IsReady agrees. The selected unit drives the unit labels and the per-unit placeholder defaults,
 * and ParseSize and OnStart use it to convert entries to millimetres. START asks the subclass for
 * a job through PrepareJob, swaps the content for a progress view, runs the job on a pool thread,
 * and closes the window when the job ends.
 */
using static CyneDor.SharedMethods;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace solvidex
{
    public abstract class LaserFishForm : Form
    {
        protected const string HowToUseUrl = "https://docs.example/guide";

        protected readonly TextBox ScaleInput;
        protected readonly TextBox LaserToleranceInput;
        protected readonly Button StartBtn;
        protected readonly DropDown UnitsInput;
        /// <summary>
        /// Position of "inch" in both the Units table and the dropdown items.
        /// </summary>
        private const int InchIndex = 3;
        /// <summary>
        /// Order must match the dropdown items added in the constructor, because both are indexed
        /// by SelectedIndex. ToMm multiplies a value in that unit to get millimetres.
        /// </summary>
        private static readonly (string Name, double ToMm)[] Units =
            { ("mm", 1), ("cm", 10), ("m", 1000), ("inch", 25.4), ("ft", 304.8) };

        private readonly List<Section> _sections = new List<Section>();
        private readonly List<Label> _unitLabels = new List<Label>();
        /// <summary>
        /// Each array is indexed by unit index, so it needs one placeholder per Units entry: five.
        /// </summary>
        private readonly List<(TextBox Box, string[] PerUnit)> _unitDefaults = new List<(TextBox, string[])>();

        private readonly Label _progressText;
        private readonly ProgressBar _progressBar;
        /// <summary>
        /// Highest progress the job has reported (0–100). _progressShown is the displayed value
        /// that the timer moves toward it.
        /// </summary>
        private double _progressFloor;
        private double _progressShown;
        private UITimer _progressTimer;
        private System.Threading.CancellationTokenSource _cts;
        /// <summary>
        /// Set on Closing so that the end of OnStart does not close the window a second time.
        /// </summary>
        private bool _closed;

        protected LaserFishForm(string title)
        {
            ScaleInput = NumberBox("1/100", 80);
            LaserToleranceInput = NumberBox("0.1", 50);

            StartBtn = new Button { Text = "START", Width = 100, Enabled = false };

            UnitsInput = new DropDown { Width = 65 };
            UnitsInput.Items.Add("mm");
            UnitsInput.Items.Add("cm");
            UnitsInput.Items.Add("m");
            UnitsInput.Items.Add("inch");
            UnitsInput.Items.Add("ft");

            _progressText = new Label { Text = "0%",
                Font = SystemFonts.Bold(15),
                TextAlignment = Eto.Forms.TextAlignment.Center };
            _progressBar = new ProgressBar { MinValue = 0, MaxValue = 1000, Width = 200 };

            Title = title;
            ClientSize = new Size(700, 500);
            Resizable = true;
            Padding = new Padding(20);

            StartBtn.Click += OnStart;
            ScaleInput.TextChanged += (s, e) => ValidateInputs();
            LaserToleranceInput.TextChanged += (s, e) => ValidateInputs();
            // Documents in an imperial unit start on inch. The unit is chosen before UnitDefault
            // runs so the first placeholder matches, and before the change handler is attached so
            // ApplyUnits does not fire here.
            UnitsInput.SelectedIndex = IsImperialDoc() ? InchIndex : 0;
            UnitDefault(LaserToleranceInput, "0.1", "0.01", "0.0001", "0.004", "0.0003");
            UnitsInput.SelectedIndexChanged += (s, e) => ApplyUnits();

            // Closing mid-job cancels the token handed to the job and stops the progress
            // animation.
            Closing += (s, e) =>
            {
                _closed = true;
                _cts?.Cancel();
                _progressTimer?.Stop();
            };
        }


        /// <summary>
        /// Subclass-specific readiness, such as sections having rows. ValidateInputs combines it
        /// with the shared field checks.
        /// </summary>
        protected abstract bool IsReady();

        /// <summary>
        /// Called on the UI thread with scale unitless and tolerance already in mm. The returned
        /// action runs on a pool thread, reports percentages 0–100 and should observe the token.
        /// </summary>
        protected abstract Action<IProgress<int>, System.Threading.CancellationToken> PrepareJob(
            double scale, double laserTolerance);

        /// <summary>
        /// A missing selection (-1) or an out-of-range index falls back to 0, which is mm.
        /// </summary>
        private int UnitIndex => UnitsInput.SelectedIndex >= 0 && UnitsInput.SelectedIndex < Units.Length
            ? UnitsInput.SelectedIndex : 0;

        protected string UnitName => Units[UnitIndex].Name;

        protected double InputToMm => Units[UnitIndex].ToMm;


        private static bool IsImperialDoc()
        {
            return RhinoDoc.ActiveDoc?.ModelUnitSystem is UnitSystem.Microinches or UnitSystem.Inches
                or UnitSystem.Feet or UnitSystem.Yards or UnitSystem.Miles or UnitSystem.Mils;
        }

        /// <summary>
        /// The placeholder follows the current unit. For example, with inch selected, the tolerance
        /// box shows "0.004".
        /// </summary>
        protected void UnitDefault(TextBox box, params string[] perUnit)
        {
            _unitDefaults.Add((box, perUnit));
            box.PlaceholderText = perUnit[UnitIndex];
        }

        protected Control UnitsField()
        {
            return new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Center,
                Spacing = 4,
                Items = { Bold("UNITS :"), UnitsInput }
            };
        }

        /// <summary>
        /// The trailing unit label is registered so ApplyUnits can retitle it.
        /// </summary>
        protected StackLayout UnitField(string label, TextBox box)
        {
            var dim = Dim(UnitName);
            _unitLabels.Add(dim);
            var field = Field(label, box);
            field.Items.Add(dim);
            return field;
        }

        /// <summary>
        /// Text already typed is not converted. Only its meaning changes, since ParseSize reads the
        /// current unit. Sections are rebuilt because row labels embed the unit name.
        /// </summary>
        private void ApplyUnits()
        {
            foreach (var lbl in _unitLabels) lbl.Text = UnitName;
            foreach (var (box, perUnit) in _unitDefaults) box.PlaceholderText = perUnit[UnitIndex];
            foreach (var section in _sections) Rebuild(section);
            ValidateInputs();
        }

        protected Control SectionView(Section s)
        {
            _sections.Add(s);
            Rebuild(s);
            return new StackLayout
            {
                Spacing = 4,
                Padding = new Padding(0, 10, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { Bold(s.Name), s.Host }
            };
        }

        /// <summary>
        /// Discards and recreates every row control. The values live in RowItem, so they survive.
        /// Each minus button captures its own index copy, and the rebuild renews the indices after
        /// a removal. The plus button disappears once Rows reaches Max, and a new row takes a
        /// snapshot of the document's layers at click time.
        /// </summary>
        private void Rebuild(Section s)
        {
            var stack = new StackLayout { Spacing = 3 };

            for (int i = 0; i < s.Rows.Count; i++)
            {
                int idx = i;
                var minus = new Button { Text = "-", Width = 25 };
                minus.Click += (o, e) => { s.Rows.RemoveAt(idx); Rebuild(s); };
                stack.Items.Add(BuildInputRow(s.Rows[i], minus));
            }

            if (s.Rows.Count < s.Max)
            {
                var plus = new Button { Text = "+", Width = 25 };
                plus.Click += (o, e) => { s.Rows.Add(new RowItem { Layers = GetRhinoLayers() }); Rebuild(s); };
                stack.Items.Add(plus);
            }

            s.Host.Content = stack;
            ValidateInputs();
        }

        private StackLayout BuildInputRow(RowItem item, Button minus)
        {
            // A stored layer missing from the list gives IndexOf -1, so the row shows no
            // selection.
            var layerDropdown = new DropDown { Width = 150, DataStore = item.Layers };
            layerDropdown.SelectedIndex = item.SelectedLayer == null
                ? -1 : item.Layers.IndexOf(item.SelectedLayer);
            layerDropdown.SelectedIndexChanged += (o, e) =>
            {
                item.SelectedLayer = layerDropdown.SelectedIndex >= 0
                    ? item.Layers[layerDropdown.SelectedIndex] : null;
                ValidateInputs();
            };

            var row = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Center,
                Spacing = 3,
                Items = { minus, layerDropdown }
            };
            row.Items.Add(new Label { Text = "  material size :", VerticalAlignment = VerticalAlignment.Center });

            row.Items.Add(SizeBox(item.L, "length", v => item.L = v));
            row.Items.Add(Dim($"{UnitName} x"));
            row.Items.Add(SizeBox(item.W, "width",  v => item.W = v));
            row.Items.Add(Dim($"{UnitName} x"));
            row.Items.Add(SizeBox(item.T, "thickness", v => item.T = v));
            row.Items.Add(Dim(UnitName));
            return row;
        }

        /// <summary>
        /// Every keystroke writes the raw text back into the RowItem, and parsing is deferred until
        /// validation or ParseSize.
        /// </summary>
        private TextBox SizeBox(string value, string placeholder, Action<string> set)
        {
            var tb = new TextBox { Width = 60, Text = value ?? "", PlaceholderText = placeholder };
            tb.TextChanged += (o, e) => { set(tb.Text); ValidateInputs(); };
            return tb;
        }

        /// <summary>
        /// Uses full paths so nested layers with the same name stay distinct. Deleted layers are
        /// left out.
        /// </summary>
        private static List<string> GetRhinoLayers()
        {
            var layers = new List<string>();
            foreach (var layer in RhinoDoc.ActiveDoc.Layers)
            {
                if (!layer.IsDeleted)
                {
                    layers.Add(layer.FullPath);
                }
            }
            return layers;
        }


        protected static Label Bold(string text) => new Label
        {
            Text = text,
            Font = SystemFonts.Bold(),
            VerticalAlignment = VerticalAlignment.Center
        };

        protected static Label Dim(string text) => new Label
        {
            Text = text,
            TextColor = SystemColors.DisabledText,
            VerticalAlignment = VerticalAlignment.Center
        };

        protected static TextBox NumberBox(string placeholder, int width) =>
            new TextBox { Width = width, PlaceholderText = placeholder };

        protected static StackLayout Field(string label, TextBox box, string unit = null)
        {
            var row = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Center,
                Spacing = 4,
                Items = { Bold(label), box }
            };
            if (unit != null) row.Items.Add(Dim(unit));
            return row;
        }

        protected Control Footer()
        {
            var link = new LinkButton { Text = HowToUseUrl };
            link.Click += (s, e) => Ui.OpenUrl(HowToUseUrl);
            return new StackLayout
            {
                Spacing = 15,
                Padding = new Padding(0, 20, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
                {
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Items = { new StackLayoutItem(null, true), StartBtn }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Items = { Dim("How to use : "), link }
                    }
                }
            };
        }


        /// <summary>
        /// The current culture is tried first, then the invariant culture. Under a comma-decimal
        /// culture, both "0,5" and "0.5" give 0.5, because Float disallows group separators. Null
        /// is treated as empty and fails both.
        /// </summary>
        protected static bool TryNum(string s, out double v) =>
            double.TryParse((s ?? "").Trim(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture, out v) ||
            double.TryParse((s ?? "").Trim(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v);

        /// <summary>
        /// An empty box falls back to its placeholder, so placeholders act as defaults; for
        /// example, a blank scale means "1/100".
        /// </summary>
        protected static string ValueOrDefault(TextBox tb) =>
            string.IsNullOrWhiteSpace(tb.Text) ? tb.PlaceholderText : tb.Text.Trim();

        protected static double? Num(TextBox tb)
        {
            var s = ValueOrDefault(tb);
            return TryNum(s, out var v) ? v : null;
        }

        /// <summary>
        /// Accepts a fraction or a plain number. "1/100" gives 0.01. "1/0", "1/2/3" and any zero or
        /// negative result give null.
        /// </summary>
        protected double? Scale()
        {
            var s = ValueOrDefault(ScaleInput);
            double v;
            if (s.Contains("/"))
            {
                var p = s.Split('/');
                if (p.Length != 2 || !TryNum(p[0], out var n) || !TryNum(p[1], out var d) || d == 0) return null;
                v = n / d;
            }
            else if (!TryNum(s, out v)) return null;
            return v > 0 ? v : null;
        }

        /// <summary>
        /// All three sizes must parse and be strictly positive.
        /// </summary>
        private static bool IsValidSize(RowItem item) =>
            TryNum(item.L, out var l) && l > 0 &&
            TryNum(item.W, out var w) && w > 0 &&
            TryNum(item.T, out var t) && t > 0;

        /// <summary>
        /// A section with no rows counts as valid. Otherwise every row needs a layer and a valid
        /// size.
        /// </summary>
        protected static bool RowsValid(Section s)
        {
            foreach (var item in s.Rows)
                if (string.IsNullOrEmpty(item.SelectedLayer) || !IsValidSize(item)) return false;
            return true;
        }

        /// <summary>
        /// Unparsable values become 0. Results are in mm; for example, 2 with ft selected gives
        /// 609.6.
        /// </summary>
        protected void ParseSize(RowItem item, out double l, out double w, out double t)
        {
            if (!TryNum(item.L, out l)) l = 0;
            if (!TryNum(item.W, out w)) w = 0;
            if (!TryNum(item.T, out t)) t = 0;
            l *= InputToMm;
            w *= InputToMm;
            t *= InputToMm;
        }

        /// <summary>
        /// Runs after any input change, so START always reflects the current fields.
        /// </summary>
        protected void ValidateInputs()
        {
            StartBtn.Enabled = Scale().HasValue && Num(LaserToleranceInput).HasValue && IsReady();
        }

        /// <summary>
        /// The name is looked up as a full path first, then as a plain layer name. Each converted
        /// object gets its own branch, numbered 0, 1, 2… across the layer and all of its sublayers.
        /// An empty or unknown name returns an empty tree.
        /// </summary>
        protected static DataTree<Brep> GetBrepsFromLayer(string layerName, Func<GeometryBase, Brep> toBrep)
        {
            var result = new DataTree<Brep>();
            if (string.IsNullOrEmpty(layerName)) return result;

            var doc = RhinoDoc.ActiveDoc;
            var index = doc.Layers.FindByFullPath(layerName, RhinoMath.UnsetIntIndex);
            var layer = index == RhinoMath.UnsetIntIndex ? doc.Layers.FindName(layerName) : doc.Layers[index];
            if (layer == null) return result;

            int path = 0;
            Collect(doc, layer, toBrep, result, ref path);
            return result;
        }

        /// <summary>
        /// Depth-first, with a layer's objects before its children's. The shared ref counter keeps
        /// the branch numbers unique. A null from toBrep skips the object without using up a
        /// number.
        /// </summary>
        private static void Collect(RhinoDoc doc, Layer layer, Func<GeometryBase, Brep> toBrep,
                                    DataTree<Brep> result, ref int idx)
        {
            var objs = doc.Objects.FindByLayer(layer);
            if (objs != null)
            {
                foreach (var ro in objs)
                {
                    var brep = toBrep(ro.Geometry);
                    if (brep != null) result.Add(brep, new GH_Path(idx++));
                }
            }

            foreach (var child in layer.GetChildren() ?? Array.Empty<Layer>())
                Collect(doc, child, toBrep, result, ref idx);
        }


        /// <summary>
        /// The inputs are checked again because a click can arrive before validation catches up.
        /// PrepareJob runs here on the UI thread, and only the action it returns runs on the pool.
        /// </summary>
        private async void OnStart(object sender, EventArgs e)
        {
            var scale = Scale();
            var laserTol = Num(LaserToleranceInput);
            if (!scale.HasValue || !laserTol.HasValue || !IsReady()) return;

            StartBtn.Enabled = false;

            var job = PrepareJob(scale.Value, laserTol.Value * InputToMm);

            // The input controls are replaced for good. The window always closes at the end rather
            // than returning to the form.
            Content = ProgressView();
            _cts = new System.Threading.CancellationTokenSource();
            var token = _cts.Token;
            _progressFloor = 0;
            _progressShown = 0;
            _progressTimer = new UITimer { Interval = 0.1 };
            // Every 0.1 s the shown value moves toward the reported floor. For example, floor 50
            // and shown 10 give a gap of 40, a step of min(40×0.15+0.3, 40) = 6.3, and a new value
            // of 16.3. A gap of 0.5 or less creeps by 0.1, so the bar keeps moving. The value
            // never passes 97 until the job finishes.
            _progressTimer.Elapsed += (s, ev) =>
            {
                if (_progressShown >= 97) return;
                double gap = _progressFloor - _progressShown;
                SetProgress(Math.Min(
                    _progressShown + (gap > 0.5 ? Math.Min(gap * 0.15 + 0.3, gap) : 0.1), 97));
            };
            _progressTimer.Start();
            // Reports are posted to the UI thread, and Max ignores any report lower than one
            // already seen.
            var progress = new Progress<int>(p => Eto.Forms.Application.Instance.AsyncInvoke(() =>
                _progressFloor = Math.Max(_progressFloor, p)));

            try
            {
                await System.Threading.Tasks.Task.Run(() => job(progress, token), token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Job failures are only logged to the command line. The window still finishes and
                // closes below.
                RhinoApp.WriteLine($"Error: {ex.Message}");
                RhinoApp.WriteLine($"StackTrace: {ex.StackTrace}");
            }

            // Runs on the UI thread whether the job succeeded, was cancelled or failed. It shows
            // 100 and closes the window unless the user already did.
            Eto.Forms.Application.Instance.Invoke(() =>
            {
                _progressTimer?.Stop(); _progressTimer = null;
                SetProgress(100);
                if (!_closed) Close();
            });
        }

        /// <summary>
        /// The bar's range of 0–1000 gives tenths of a percent, so 42.7 sets 427. The text
        /// truncates the value to "42%".
        /// </summary>
        private void SetProgress(double value)
        {
            _progressShown = value;
            _progressBar.Value = (int)(value * 10);
            _progressText.Text = $"{(int)value}%";
        }

        private Control ProgressView()
        {
            return new StackLayout
            {
                Spacing = 12,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Items =
                {
                    new StackLayoutItem(null, true),
                    _progressText,
                    _progressBar,
                    new Label
                    {
                        Text = "Large or complex models may take a while. Why not grab a coffee while you wait?",
                        Wrap = WrapMode.Word,
                        TextAlignment = Eto.Forms.TextAlignment.Center,
                        TextColor = SystemColors.DisabledText,
                        Width = 240
                    },
                    new StackLayoutItem(null, true)
                }
            };
        }

        /// <summary>
        /// One titled group of rows, capped at Max. Host is the panel whose content Rebuild
        /// replaces.
        /// </summary>
        protected sealed class Section
        {
            public readonly string Name;
            public readonly int Max;
            public readonly List<RowItem> Rows = new List<RowItem>();
            public readonly Panel Host = new Panel();
            public Section(string name, int max) { Name = name; Max = max; }
        }
    }
}

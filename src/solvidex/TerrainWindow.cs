/*
 * Collects one terrain layer, one building layer, scale, laser tolerance, an assembly mode and two
 * engraving flags, and hands them to a Terrain processor. The constructor builds the layout and
 * calls ValidateInputs, and the mode list calls it again on every change, so IsReady is re-checked
 * as the user edits. PrepareJob reads every control into locals. It then returns a delegate that
 * captures only those locals and the processor, and passes them with progress and cancellation to
 * Run.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using CyneDor;

namespace solvidex
{
    // Terrain and building layers for the Terrain component, with the assembly mode and engraving options.
    public class TerrainWindow : LaserFishForm
    {
        /// <summary>
        /// The index order must match the items added to ModeList, because SelectedMode maps the
        /// selected index straight into this array.
        /// </summary>
        private static readonly string[] Modes = { "stacking", "folding", "assembly" };

        private readonly Section TerrainRows = new Section("TERRAIN", 1);
        private readonly Section Buildings = new Section("BUILDINGS", 1);

        /// <summary>
        /// No option starts selected, so once a building row exists the window stays not ready
        /// until a mode is picked.
        /// </summary>
        private readonly RadioButtonList ModeList = new RadioButtonList
        {
            Orientation = Orientation.Horizontal,
            Spacing = new Size(12, 0),
        };
        private readonly CheckBox EngraveBuilding = new CheckBox { Text = "Engrave building positions on terrain" };
        private readonly CheckBox EngraveTerrain = new CheckBox { Text = "Engrave upper terrain layer positions on terrain" };
        /// <summary>
        /// A single instance is created in the constructor and reused by every job this window
        /// prepares.
        /// </summary>
        private readonly Terrain _processor;

        // The chosen mode as the component expects it, "" when none is picked.
        private string SelectedMode => ModeList.SelectedIndex < 0 ? "" : Modes[ModeList.SelectedIndex];

        public TerrainWindow() : base("LaserFish - Terrain")
        {
            _processor = new Terrain();
            ModeList.Items.Add("STACKING");
            ModeList.Items.Add("FOLDING");
            ModeList.Items.Add("ASSEMBLY");
            // A value of -1 leaves no choice selected, and SelectedMode then yields "".
            ModeList.SelectedIndex = -1;
            ModeList.SelectedIndexChanged += (s, e) => ValidateInputs();

            // SCALE and LASER TOLERANCE share the top line with the layer unit, left to right
            var units = new StackLayout
            {
                Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, Spacing = 20,
                Padding = new Padding(0, 0, 0, 5),
                Items = { Field("SCALE :", ScaleInput), UnitField("LASER TOLERANCE :", LaserToleranceInput), UnitsField() },
            };

            var modeRow = new StackLayout
            {
                Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, Spacing = 10,
                Padding = new Padding(0, 8, 0, 0),
                Items = { Bold("BUILDINGS ASSEMBLY :"), ModeList },
            };

            var engraveRows = new StackLayout
            {
                Spacing = 4,
                Padding = new Padding(0, 10, 0, 0),
                Items = { EngraveBuilding, EngraveTerrain },
            };

            Content = new StackLayout
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
                {
                    units,
                    SectionView(TerrainRows),
                    SectionView(Buildings),
                    modeRow,
                    engraveRows,
                    Footer(),
                },
            };

            ValidateInputs();
        }

        // Ready when there is at least one terrain or building layer; with buildings the mode must also be picked.
        protected override bool IsReady()
        {
            if (TerrainRows.Rows.Count == 0 && Buildings.Rows.Count == 0) return false;
            if (Buildings.Rows.Count > 0 && SelectedMode == "") return false;
            // Both sections must also pass RowsValid, even when one of them has no rows.
            return RowsValid(TerrainRows) && RowsValid(Buildings);
        }

        /// <summary>
        /// Unsupported geometry yields null, and meshes convert through Brep.CreateFromMesh with
        /// trimmed triangles enabled.
        /// </summary>
        private static Brep ToBrep(GeometryBase geo)
        {
            if (geo is Brep brep) return brep;
            if (geo is Extrusion extrusion) return extrusion.ToBrep();
            if (geo is Surface surface) return surface.ToBrep();
            if (geo is Mesh mesh) return Brep.CreateFromMesh(mesh, true);
            return null;
        }

        // Building meshes become solid prisms; anything else converts as usual.
        private static Brep ToBrepBuilding(GeometryBase geo)
        {
            if (geo is Mesh mesh) return SharedMethods.MeshToPrism(mesh);
            return ToBrep(geo);
        }

        protected override Action<IProgress<int>, CancellationToken> PrepareJob(double scale, double laserTolerance)
        {
            // Terrain breps go into a single branch; buildings keep the layer's tree.
            var terrainTree = new DataTree<Brep>();
            // Only row 0 of each section is read, and AllData flattens the layer's tree so that
            // every terrain brep lands on path {0}.
            if (TerrainRows.Rows.Count > 0)
                foreach (var b in GetBrepsFromLayer(TerrainRows.Rows[0].SelectedLayer, ToBrep).AllData())
                    terrainTree.Add(b, new GH_Path(0));
            var buildingsTree = Buildings.Rows.Count > 0
                ? GetBrepsFromLayer(Buildings.Rows[0].SelectedLayer, ToBrepBuilding)
                : new DataTree<Brep>();

            // Sizes stay 0 for any section without a row.
            double tl = 0, tw = 0, tt = 0, bl = 0, bw = 0, bt = 0;
            if (TerrainRows.Rows.Count > 0) ParseSize(TerrainRows.Rows[0], out tl, out tw, out tt);
            if (Buildings.Rows.Count > 0) ParseSize(Buildings.Rows[0], out bl, out bw, out bt);

            // The flags come from the converted data, not from the row count: a picked layer that
            // yields no breps still gives false.
            bool hasTerrain = terrainTree.DataCount > 0;
            bool hasBuildings = buildingsTree.DataCount > 0;
            // Checked is nullable here, so null counts as unchecked.
            bool engraveBuilding = EngraveBuilding.Checked == true;
            bool engraveTerrain = EngraveTerrain.Checked == true;
            string mode = SelectedMode;
            var processor = _processor;

            return (progress, token) =>
                processor.Run(terrainTree, buildingsTree, scale, laserTolerance,
                    tl, tw, tt, bl, bw, bt, hasTerrain, hasBuildings, mode, engraveBuilding, engraveTerrain,
                    progress, token);
        }
    }
}

/*
 * Lets the user pick closed curves, puts each one on its own branch of a Grasshopper DataTree, and
 * passes that tree to Centerline.Run. Both curve trees that come back are added to the Rhino
 * document by BakeCurves. BakeCurves returns how many curves got a non-empty id, so the number
 * printed is the sum of those counts over both trees.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace solvidex
{
    public class CenterlineCommand : Command
    {
        public CenterlineCommand()
        {
            Instance = this;
        }
        // Singleton instance accessor for the Rhino command.
        public static CenterlineCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "Centerline"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // When Gate.Pass() returns false, the command cancels before any prompt appears.
            if (!Gate.Pass())
                return Result.Cancel;

            // Select closed curves.
            var go = new GetObject();
            go.SetCommandPrompt("Select closed polylines");
            go.GeometryFilter = ObjectType.Curve;
            // This filter rejects open curves; the curve-type filter on the line above would
            // accept any curve.
            go.SetCustomGeometryFilter((rhObj, geom, ci) => geom is Curve c && c.IsClosed);
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            go.EnablePreSelect(true, true);
            go.EnablePostSelect(true);

            // GetMultiple(1, 0) needs at least one object and sets no upper limit; any other
            // result, such as Escape, cancels the command.
            if (go.GetMultiple(1, 0) != GetResult.Object)
                return Result.Cancel;

            var closed = new DataTree<Curve>();
            int k = 0;
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Curve c = go.Object(i).Curve();
                // Skipped objects do not use up a path index, so the paths stay gapless: three
                // valid curves land on {0}, {1} and {2}.
                if (c == null || !c.IsClosed)
                    continue;
                closed.Add(c, new GH_Path(k++));
            }

            if (closed.DataCount == 0)
            {
                RhinoApp.WriteLine("Centerline: No closed curves found.");
                return Result.Nothing;
            }

            var (cutLines, connectedLines) = Centerline.Run(closed);

            // The total counts only curves the document accepted, not every curve that
            // Centerline.Run returned.
            int count = 0;
            count += BakeCurves(doc, cutLines);
            count += BakeCurves(doc, connectedLines);
            doc.Views.Redraw();

            RhinoApp.WriteLine($"Centerline: {count} centerline(s) created.");
            return Result.Success;
        }

        // Bakes a tree of curves into the document.
        private static int BakeCurves(RhinoDoc doc, DataTree<Curve> tree)
        {
            if (tree == null)
                return 0;

            int baked = 0;
            foreach (var path in tree.Paths)
            {
                foreach (var c in tree.Branch(path))
                {
                    // Null entries are skipped, and a curve whose AddCurve call returns Guid.Empty
                    // is not counted.
                    if (c == null)
                        continue;

                    Guid id = doc.Objects.AddCurve(c);
                    if (id != Guid.Empty)
                        baked++;
                }
            }
            return baked;
        }
    }
}

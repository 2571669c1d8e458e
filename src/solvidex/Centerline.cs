/*
 * Turns a tree of outline curves into two curve trees by chaining SharedMethods steps. The
 * outlines are grouped, converted to breps and back to curves, and split into panels. The parts
 * are then divided, squared, split and merged into one deduplicated set, while a separate
 * centerline tree is built from the cleaned support-panel lines. The merged set is connected
 * against the centerline in a bounded loop. The final set, plus the extra lines from the cleaning
 * step, is returned first, and its connection to the centerline is returned second.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using CyneDor;

namespace solvidex
{
    public class Centerline
    {
        public static (DataTree<Curve>, DataTree<Curve>) Run(DataTree<Curve> outline_temp)
        {
            if (outline_temp == null || outline_temp.DataCount == 0)
            {
                // Both outputs are null rather than empty trees when there is nothing to process,
                // so callers must check each one.
                return (null, null);
            }

            // This runs before any geometry step, so every later conversion sees the reset state.
            SharedMethods.ResetDocUnits();
            outline_temp = SharedMethods.GroupNestedCurves(outline_temp);

            // Convert to brep
            DataTree<Brep> brep = SharedMethods.LineToBrep(outline_temp);

            // Brep to curve
            DataTree<Curve> curve = SharedMethods.BrepToLine(brep);

            // Find the position of individual panels
            DataTree<Curve> SpliteCrv = SharedMethods.SpliteCurve(curve, brep);
            var (Surface1_temp, Surface0) = SharedMethods.IsCurveSrf(brep, SpliteCrv);

            DataTree<Brep> par_crv = SharedMethods.UpperBranch(Surface1_temp);
            DataTree<Brep> supPanel_Crv = SharedMethods.UpperBranch(Surface0);

            DataTree<Curve> Crv = SharedMethods.BrepToLine(par_crv);
            var (Supl_crv, Line) = SharedMethods.LineLookLikeCrv(supPanel_Crv);

            // Only the second and fourth outputs are kept: Line2 feeds the centerline, and
            // ExtraLine is appended to the result near the end.
            var (_, Line2, _, ExtraLine) = SharedMethods.CleanedCrv(supPanel_Crv, Supl_crv, Line);
            DataTree<Curve> cl_temp = SharedMethods.MiddleCrv_centerline(Line2);
            DataTree<Curve> cl = SharedMethods.LowerBranch(cl_temp);
            // l0_1 = single crv
            // l0_2 = multi crv
            var (l0_1, l0_2, region_D) = SharedMethods.SeperateCrv(Crv);
            // Only the third output of each divide step is used, once for single curves and once
            // for multi-curve groups.
            DataTree<Curve> Start_temp = SharedMethods.Divide1Crv(l0_1).Item3;
            DataTree<Curve> start2_temp = SharedMethods.DivideMultiCrv(l0_2, region_D).Item3;
            var (PLine, crv_check) = SharedMethods.DivideSrf(par_crv, Start_temp, start2_temp);
            var (pline_collided, left, right) = SharedMethods.Piece(crv_check, PLine);
            DataTree<Curve> pline_square = SharedMethods.SquareLine(left, PLine);
            var (line_collided, collided_line, middlepnt, elsecrv) = SharedMethods.Divide_elseCrv(right, PLine);
            var (segment_line, segment_collided, segment_temp, _) = SharedMethods.Splite_elsCrv(right, line_collided, PLine, collided_line);

            // This gathers the squared, split, collided and remaining curves, and Touched_line
            // receives all of them together.
            DataTree<Curve> list = new DataTree<Curve>();
            list.MergeTree(pline_square);
            list.MergeTree(segment_line);
            list.MergeTree(segment_collided);
            list.MergeTree(elsecrv);

            var touched_line = SharedMethods.Touched_line(segment_temp, collided_line, middlepnt, list, PLine);
            DataTree<Curve> crv = touched_line.Item3;
            DataTree<Curve> crv_all_temp = new DataTree<Curve>();
            crv_all_temp.MergeTree(crv);
            crv_all_temp.MergeTree(list);
            // Duplicates are removed only after the touched curves and the gathered list are
            // merged.
            DataTree<Curve> crv_all = SharedMethods.DelDupCrv(crv_all_temp);

            DataTree<Curve> pline_after = SharedMethods.Surround_line(pline_collided, crv_all);
            DataTree<Curve> final1 = new DataTree<Curve>();
            int c = 0;

            DataTree<Curve> name_line = new DataTree<Curve>();
            name_line.MergeTree(SharedMethods.LowerBranch(crv_all));
            name_line.MergeTree(SharedMethods.LowerBranch(pline_after));
            name_line.MergeTree(SharedMethods.LowerBranch(final1));
            name_line.MergeTree(cl);

            // The body runs at most seven times, because c is tested before it increments: the
            // test passes for 0 through 5 and fails at 6. The loop stops early when ConnectLine
            // returns null or no curves.
            do
            {
                DataTree<Curve> lines = SharedMethods.ConnectLine(curve, name_line, cl);
                if (lines == null || lines.DataCount == 0)
                {
                    break;
                }
                final1.MergeTree(lines);
            } while (c++ <= 5);

            // The cleaned set is rebuilt from crv_all, pline_after and the deduplicated loop
            // output, then passed through FinalLine and CleanCrv.
            DataTree<Curve> line_cleaned_temp = new DataTree<Curve>();
            line_cleaned_temp.MergeTree(SharedMethods.LowerBranch(crv_all));
            line_cleaned_temp.MergeTree(SharedMethods.LowerBranch(pline_after));
            line_cleaned_temp.MergeTree(SharedMethods.LowerBranch(SharedMethods.DelDupCrv(final1)));
            DataTree<Curve> name_line1 = SharedMethods.CleanCrv(SharedMethods.FinalLine(line_cleaned_temp));
            name_line1.MergeTree(SharedMethods.LowerBranch(ExtraLine));
            // Connect to centerline
            DataTree<Curve> cl_line = SharedMethods.ConnectLine_crv(curve, name_line1, cl);

            return (name_line1, cl_line);
        }
    }
}

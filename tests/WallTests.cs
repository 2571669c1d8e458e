using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;
using static solvidex.Tests.CenterlineTests;
using S = CyneDor.SharedMethods;

namespace solvidex.Tests
{
    // The wall rules that WallAndSlab.Run reaches after the gate: corner classes, corner cuts,
    // plan outlines, top pieces and the turn before nesting.
    public class WallTests
    {
        private static Brep Flat(double x, double y, double w, double d) =>
            Region(new Rectangle3d(new Plane(new Point3d(x, y, 0), Vector3d.XAxis, Vector3d.YAxis), w, d).ToNurbsCurve());

        // Corners are classed by the angle between their two edges: a trapezoid with 60 degree
        // base corners has two acute and two obtuse corners; a rectangle's are right.
        [Fact]
        public void IsRightAngleClassesCornersByTheirInnerAngle()
        {
            var corners = new DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)>();
            Curve trapezoid = Poly(0, 0, 200, 0, 150, 86.6025, 50, 86.6025), square = Poly(0, 0, 10, 0, 10, 10, 0, 10);
            trapezoid.TryGetPolyline(out var tp);
            square.TryGetPolyline(out var sp);
            for (int i = 0; i < 4; i++)
            {
                corners.Add((tp[i], i, 4, tp), new GH_Path(0));
                corners.Add((sp[i], i, 4, sp), new GH_Path(1));
            }
            var (right, acute, obtuse, _, acuteInfo, _) = S.IsRightAngle(corners);
            Assert.Equal(new[] { tp[0], tp[1] }, acute.AllData());
            Assert.Equal(new[] { 0, 1 }, acuteInfo.AllData().Select(c => c.Item2));
            Assert.Equal(new[] { tp[2], tp[3] }, obtuse.AllData());
            Assert.Equal(new[] { new GH_Path(1) }, right.Paths);
            Assert.Equal(4, right.DataCount);
        }

        // The cut from a concave corner is checked against every region of its branch, so a cut
        // inside the L stands though the branch's first region lies elsewhere.
        [Fact]
        public void CornerCutIsCheckedAgainstEachRegionOfTheBranch()
        {
            Curve l = Poly(0, 0, 200, 0, 200, 100, 100, 100, 100, 200, 0, 200);
            l.TryGetPolyline(out var pl);
            var starts = new DataTree<(Point3d pt, int index, int count, Polyline pl)>();
            starts.Add((pl[3], 3, 6, pl), new GH_Path(0));
            var every = Enumerable.Range(0, 6).Select(i => (new GH_Path(0), pl[i], i, 6, pl)).ToList();
            var regions = One(Flat(500, 500, 50, 50), Region(l));
            var cuts = S.MadeCutWithPts_info(starts, every, regions).AllData();
            Assert.Equal(new[] { 3 }, cuts.Select(c => c.Item1));
            Assert.Equal(new[] { "0,0-100,100" }, Ends(cuts.Select(c => c.Item2)));
        }

        // A part that nothing crosses keeps its plan outline.
        [Fact]
        public void BrepOutlineKeepsAnUncutPart()
        {
            var outline = S.BrepOutline(One(Flat(0, 0, 100, 50)));
            Assert.Equal(300, outline.AllData().Single().GetLength(), 3);
        }

        // A top piece is dropped only when two of its short ends lie along edges it shares: two
        // strips side by side stay, the short bar between two slabs goes.
        [Fact]
        public void TopSurfaceDropsOnlyPiecesJoinedAtBothShortEnds()
        {
            var tree = One(Flat(0, 0, 100, 3), Flat(0, 3, 100, 3));
            tree.AddRange(new[] { Flat(0, 0, 100, 10), Flat(0, 10, 3, 50), Flat(0, 60, 100, 10) }, new GH_Path(1));
            var top = S.TopSurface(tree, 4);
            Assert.Equal(2, top.Branch(new GH_Path(0)).Count);
            Assert.Equal(new[] { 10.0, 10.0 }, top.Branch(new GH_Path(1)).Select(b => b.GetBoundingBox(true).Diagonal.Y));
        }

        // A part is turned so that its longest straight edge lies along X.
        [Fact]
        public void AlignBrepLaysTheLongestEdgeOnX()
        {
            var part = Flat(0, 0, 200, 50);
            part.Transform(Transform.Rotation(System.Math.PI / 6, Vector3d.ZAxis, Point3d.Origin));
            var d = S.AlignBrep(part).GetBoundingBox(true).Diagonal;
            Assert.Equal((200.0, 50.0), (System.Math.Round(d.X, 6), System.Math.Round(d.Y, 6)));
        }
    }
}

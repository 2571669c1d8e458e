using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Xunit;
using S = CyneDor.SharedMethods;

namespace solvidex.Tests
{
    // The Centerline job (Centerline.Run) and the rules on its path, on outlines in the XY plane.
    public class CenterlineTests
    {
        // A closed polyline through the given x, y pairs.
        internal static Curve Poly(params double[] xy)
        {
            var pts = new List<Point3d>();
            for (int i = 0; i < xy.Length; i += 2)
                pts.Add(new Point3d(xy[i], xy[i + 1], 0));
            if (pts.Count > 2)
                pts.Add(pts[0]);
            return new PolylineCurve(pts);
        }

        internal static Curve Line(double x0, double y0, double x1, double y1) =>
            new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0));

        // One curve per branch {0}, {1}, ..., as the command builds its input.
        private static DataTree<T> Tree<T>(params T[] items)
        {
            var tree = new DataTree<T>();
            for (int i = 0; i < items.Length; i++)
                tree.Add(items[i], new GH_Path(i));
            return tree;
        }

        // All items in branch {0}.
        internal static DataTree<T> One<T>(params T[] items)
        {
            var tree = new DataTree<T>();
            tree.AddRange(items, new GH_Path(0));
            return tree;
        }

        internal static Brep Region(params Curve[] loops) => Brep.CreatePlanarBreps(loops, S.Tol()).Single();

        // The curves as "x0,y0-x1,y1" from end to end, each with its ends in ascending order.
        internal static string[] Ends(IEnumerable<Curve> curves) => curves
            .Select(c => new[] { c.PointAtStart, c.PointAtEnd }.OrderBy(p => p.X).ThenBy(p => p.Y)
                .Select(p => $"{p.X:0.###},{p.Y:0.###}").ToArray())
            .Select(e => e[0] + "-" + e[1]).OrderBy(s => s).ToArray();

        // Runs the job; the cut lines must all be straight and lie in branch {0}.
        private static string[] Centerlines(params Curve[] outlines)
        {
            var (lines, connected) = Centerline.Run(Tree(outlines));
            Assert.Equal(new[] { new GH_Path(0) }, lines.Paths);
            Assert.All(lines.AllData(), c => Assert.True(c.IsLinear(S.Tol())));
            // Nothing to connect: no curved outline gives a centre curve.
            Assert.Equal(0, connected.DataCount);
            return Ends(lines.AllData());
        }

        [Fact]
        public void RectangleGivesItsLongCentreLine()
        {
            Assert.Equal(new[] { "0,100-3000,100" }, Centerlines(Poly(0, 0, 3000, 0, 3000, 200, 0, 200)));
        }

        // The concave corner is cut to the opposite outer corner; each leg's line runs from the
        // middle of that cut to the middle of the leg's end.
        [Fact]
        public void LShapeGivesOneLinePerLeg()
        {
            Assert.Equal(new[] { "100,100-100,1500", "100,100-2000,100" },
                Centerlines(Poly(0, 0, 2000, 0, 2000, 200, 200, 200, 200, 1500, 0, 1500)));
        }

        // Drawn clockwise: the job turns it round before it looks for concave corners.
        [Fact]
        public void UShapeGivesOneLinePerLeg()
        {
            Assert.Equal(new[] { "100,100-100,1500", "100,100-1900,100", "1900,100-1900,1500" },
                Centerlines(Poly(0, 1500, 200, 1500, 200, 200, 1800, 200, 1800, 1500, 2000, 1500, 2000, 0, 0, 0)));
        }

        // The hole's corners are cut to the outer corners; the four pieces give a ring of lines.
        [Fact]
        public void OutlineWithHoleGivesARing()
        {
            Assert.Equal(new[] { "100,100-100,900", "100,100-900,100", "100,900-900,900", "900,100-900,900" },
                Centerlines(Poly(0, 0, 1000, 0, 1000, 1000, 0, 1000), Poly(200, 200, 200, 800, 800, 800, 800, 200)));
        }

        // The stem's line starts on the cut across the junction; its free end is drawn on to the
        // bar's line (ConnectLine) and the collinear pieces are joined.
        [Fact]
        public void TShapeStemMeetsTheBar()
        {
            Assert.Equal(new[] { "0,100-3000,100", "1500,100-1500,1500" },
                Centerlines(Poly(0, 0, 3000, 0, 3000, 200, 1600, 200, 1600, 1500, 1400, 1500, 1400, 200, 0, 200)));
        }

        // Each concave corner is cut to both nearest corners, so the centre square is a piece bounded
        // by cuts only; lines are drawn across it (Surround_line) and each direction joins up.
        [Fact]
        public void CrossGivesTwoLinesThroughTheCentre()
        {
            Assert.Equal(new[] { "0,1500-3000,1500", "1500,0-1500,3000" },
                Centerlines(Poly(1400, 0, 1600, 0, 1600, 1400, 3000, 1400, 3000, 1600, 1600, 1600, 1600, 3000,
                    1400, 3000, 1400, 1600, 0, 1600, 0, 1400, 1400, 1400)));
        }

        // With a chamfered end the leg is a five-sided piece; its line joins the middles of its ends
        // (IsSquareLike) and stops short of the chamfer.
        [Fact]
        public void ChamferedLegIsASmallPiece()
        {
            Assert.Equal(new[] { "100,100-100,1500", "100,100-1950,100" },
                Centerlines(Poly(0, 0, 1900, 0, 2000, 100, 2000, 200, 200, 200, 200, 1500, 0, 1500)));
        }

        [Fact]
        public void EmptyInputGivesNulls()
        {
            Assert.Equal((null, null), Centerline.Run(null));
            Assert.Equal((null, null), Centerline.Run(new DataTree<Curve>()));
        }

        [Fact]
        public void ConcaveAndConvexCornersOfACounterClockwiseOutline()
        {
            var l = Tree(Poly(0, 0, 2000, 0, 2000, 200, 200, 200, 200, 1500, 0, 1500));
            var (concave, info) = S.Concave(l);
            Assert.Equal(new[] { new Point3d(200, 200, 0) }, concave.AllData());
            Assert.Equal((3, 6), (info.AllData()[0].index, info.AllData()[0].count));
            Assert.Equal(5, S.Convex(l).pts.DataCount);
        }

        // A lone outline is a whole panel; with two, the one inside the other is an opening. Both
        // are turned counter-clockwise in place.
        [Fact]
        public void SeperateCrvSortsPanelsOuterLoopsAndOpenings()
        {
            Curve lone = Poly(0, 0, 0, 10, 10, 10, 10, 0), outer = Poly(0, 0, 100, 0, 100, 100, 0, 100),
                hole = Poly(20, 20, 20, 80, 80, 80, 80, 20);
            var input = new DataTree<Curve>();
            input.Add(lone, new GH_Path(0));
            input.AddRange(new[] { hole, outer }, new GH_Path(1));
            var (inner, outers, openings) = S.SeperateCrv(input);
            Assert.Same(lone, inner.Branch(new GH_Path(0)).Single());
            Assert.Same(outer, outers.Branch(new GH_Path(1)).Single());
            Assert.Same(hole, openings.Branch(new GH_Path(1)).Single());
            Assert.Equal(3, inner.DataCount + outers.DataCount + openings.DataCount);
            Assert.All(new[] { lone, hole }, c => Assert.Equal(CurveOrientation.CounterClockwise, c.ClosedCurveOrientation(Plane.WorldXY)));
        }

        // Full: every edge is a cut line; Notch: four edges, not all cut; Small: any other piece.
        [Fact]
        public void PieceSortsFullNotchAndSmallPieces()
        {
            var pieces = One(Region(Poly(0, 0, 100, 0, 100, 100, 0, 100)), Region(Poly(100, 0, 500, 0, 500, 100, 100, 100)),
                Region(Poly(0, 100, 100, 100, 100, 300, 50, 300, 50, 200, 0, 200)));
            var cuts = One(Line(0, 0, 100, 0), Line(100, 100, 100, 0), Line(0, 100, 100, 100), Line(0, 0, 0, 100));
            var (full, notch, small) = S.Piece(pieces, cuts);
            Assert.Equal(new[] { new Point3d(100, 100, 0) }, full.AllData().Select(c => c.GetBoundingBox(true).Max));
            Assert.Equal(new[] { new Point3d(500, 100, 0) }, notch.AllData().Select(c => c.GetBoundingBox(true).Max));
            Assert.Equal(new[] { new Point3d(100, 300, 0) }, small.AllData().Select(c => c.GetBoundingBox(true).Max));
        }

        // Without overlapped edges an equal-sided piece joins the middles of edges 0 and 2; with
        // three, the opposite pair among them is joined.
        [Fact]
        public void SquareLineJoinsOppositeEdges()
        {
            var square = Tree(Poly(0, 0, 100, 0, 100, 100, 0, 100));
            Assert.Equal(new[] { "50,0-50,100" }, Ends(S.SquareLine(square, new DataTree<Curve>()).AllData()));
            var cuts = One(Line(0, 0, 100, 0), Line(100, 0, 100, 100), Line(0, 100, 0, 0));
            Assert.Equal(new[] { "0,50-100,50" }, Ends(S.SquareLine(square, cuts).AllData()));
        }

        // Duplicates match by their ends in either direction; the first of each group stays.
        [Fact]
        public void DelDupCrvKeepsTheFirstOfCurvesWithTheSameEnds()
        {
            Curve a = Line(0, 0, 100, 0), c = Line(0, 0, 0, 100);
            Assert.Equal(new[] { a, c }, S.DelDupCrv(One(a, Line(100, 0, 0, 0), Line(0, 0, 100, 0), c)).AllData());
        }

        // Collinear pieces are joined into one line and their joints dropped; a corner stays apart,
        // also inside one polyline.
        [Fact]
        public void FinalLineJoinsCollinearPiecesAndCleanCrvDropsTheJoints()
        {
            var joined = S.FinalLine(One(Line(0, 0, 100, 0), Line(300, 0, 100, 0), Line(100, 0, 100, 50)));
            Assert.Equal(new[] { "0,0-300,0", "100,0-100,50" }, Ends(joined.AllData()));
            var cleaned = S.CleanCrv(joined).AllData();
            Assert.All(cleaned, c => { c.TryGetPolyline(out var pl); Assert.Equal(2, pl.Count); });
            S.CleanCrv(One<Curve>(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(50, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0) }))).AllData().Single().TryGetPolyline(out var corner);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0) }, corner);
        }

        [Fact]
        public void UpperBranchGivesEachItemABranchAndLowerBranchMergesThemBack()
        {
            var tree = new DataTree<int>();
            tree.AddRange(new[] { 7, 8 }, new GH_Path(0, 1));
            var upper = S.UpperBranch(tree);
            Assert.Equal(new[] { new GH_Path(0, 1, 0), new GH_Path(0, 1, 1) }, upper.Paths);
            Assert.Equal(new[] { 7, 8 }, upper.AllData());
            var lower = S.LowerBranch(upper);
            Assert.Equal(new[] { new GH_Path(0, 1) }, lower.Paths);
            Assert.Equal(new[] { 7, 8 }, lower.AllData());
            // A single-index path has no parent and stays.
            Assert.Equal(new[] { new GH_Path(0) }, S.LowerBranch(One(1)).Paths);
        }

        // Copies of the closed curves, turned counter-clockwise, in one branch per outermost outline.
        [Fact]
        public void GroupNestedCurvesPutsHolesWithTheirOutline()
        {
            Curve hole = Poly(20, 20, 20, 80, 80, 80, 80, 20), outer = Poly(0, 0, 100, 0, 100, 100, 0, 100),
                other = Poly(200, 0, 300, 0, 300, 100);
            var grouped = S.GroupNestedCurves(Tree(hole, Line(0, 0, 5, 5), outer, other));
            Assert.Equal(new[] { new GH_Path(0), new GH_Path(1) }, grouped.Paths);
            Assert.Equal(new[] { 3600.0, 10000.0 }, grouped.Branch(0).Select(Area));
            Assert.Equal(new[] { 5000.0 }, grouped.Branch(1).Select(Area));
            Assert.DoesNotContain(hole, grouped.AllData());
            Assert.Equal(CurveOrientation.Clockwise, hole.ClosedCurveOrientation(Plane.WorldXY));
        }

        // Signed area in the XY plane: positive when counter-clockwise.
        private static double Area(Curve c)
        {
            c.TryGetPolyline(out var pl);
            double a = 0;
            for (int i = 0; i + 1 < pl.Count; i++)
                a += pl[i].X * pl[i + 1].Y - pl[i + 1].X * pl[i].Y;
            return a / 2;
        }

        // Tolerances are in millimetres: an inch document's 0.0001 in is 0.00254 mm until the job
        // resets the conversion, and a coarse one is clamped to 0.01 mm.
        [Fact]
        public void TolConvertsDocumentUnitsUntilRunResetsThem()
        {
            var doc = RhinoDoc.ActiveDoc;
            try
            {
                doc.ModelUnitSystem = UnitSystem.Inches;
                doc.ModelAbsoluteTolerance = 0.0001;
                Assert.Equal(25.4, S.ReadDocUnits(), 9);
                Assert.Equal(0.00254, S.Tol(), 9);
                doc.ModelAbsoluteTolerance = 0.01;
                Assert.Equal(0.01, S.Tol(), 9);
                doc.ModelAbsoluteTolerance = 0.0001;
                Centerline.Run(Tree(Poly(0, 0, 3000, 0, 3000, 200, 0, 200)));
                Assert.Equal(0.0001, S.Tol(), 12);
            }
            finally
            {
                doc.ModelUnitSystem = UnitSystem.Millimeters;
                doc.ModelAbsoluteTolerance = 0.001;
                S.ResetDocUnits();
            }
        }
    }
}

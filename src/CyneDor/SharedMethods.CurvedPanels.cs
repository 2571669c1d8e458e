/*
 * Helpers for curved wall panels that work on Grasshopper data trees branch by branch, matching
 * branches by path. One routine sorts two sets of wall breps by how their outlines meet and
 * subtracts one set from the other. Others split breps with cut curves and keep the largest-volume
 * piece, offset a face into a solid, and unroll panels flat and turn them toward the Y axis. The
 * rest lay evenly spaced projected lines over breps, sort closed outlines into outer curves and
 * openings, gather cut lines and split surfaces through other shared helpers, and sort panel edges
 * by whether each segment lies on a cut line.
 */
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Categories;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Newtonsoft.Json;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneDor
{
    static partial class SharedMethods
    {
        // 构型判断 1.0: 注意相交判断粗略，可能因边界误差误判
        internal static (DataTree<Brep> Uncoherent, DataTree<Brep> coherent) ConnectIntersection_TwoTrees(DataTree<Brep> wall, DataTree<Brep> wall_crv)
        {
            // 外轮廓判交
            bool OutlinesIntersect(List<Curve> ca, List<Curve> cb)
            {
                // Any intersection event between any pair counts, whether a crossing point or an
                // overlap, so touching outlines also count as meeting.
                foreach (Curve a in ca)
                    foreach (Curve b in cb)
                    {
                        if (a == null || b == null) continue;
                        var ix = Rhino.Geometry.Intersect.Intersection.CurveCurve(a, b, Tol(), Tol());
                        if (ix != null && ix.Count > 0) return true;
                    }
                return false;
            }

            // 顶点在白墙区域内判断
            bool AnyVertexInside(List<Curve> testCrvs, List<Curve> regionCrvs)
            {
                // Only closed curves can answer a containment test, so open region curves are
                // ignored; with no closed region no vertex can be inside.
                List<Curve> closedRegions = regionCrvs.Where(c => c != null && c.IsClosed).ToList();
                if (closedRegions.Count == 0) return false;

                foreach (var p in CurveVertices(testCrvs))
                {
                    // Each vertex is dropped to Z = 0 because the containment test below is made
                    // in the world XY plane, so only the plan position matters.
                    Point3d p2 = new Point3d(p.X, p.Y, 0);
                    foreach (var r in closedRegions)
                    {
                        if (r.Contains(p2, Plane.WorldXY, Tol()) == PointContainment.Inside)
                            return true;
                    }
                }
                return false;
            }

            // Collects corner points: polyline vertices where the curve converts to a polyline,
            // otherwise the start point of each segment.
            List<Point3d> CurveVertices(IEnumerable<Curve> curves)
            {
                var pts = new List<Point3d>();
                foreach (var c in curves)
                {
                    if (c == null) continue;

                    if (c.TryGetPolyline(out Polyline pl))
                    {
                        int n = pl.Count;
                        // A closed polyline repeats its first point at the end; a closed rectangle
                        // has 5 points, and this yields 4 distinct corners.
                        if (pl.IsClosed && n > 1) n -= 1;
                        for (int i = 0; i < n; i++) pts.Add(pl[i]);
                    }
                    else
                    {
                        foreach (var seg in c.DuplicateSegments())
                            if (seg != null) pts.Add(seg.PointAtStart);
                    }
                }
                return pts;
            }

            // minuend 减 subtrahend
            List<Brep> BooleanDifference(List<Brep> minuend, List<Brep> subtrahend)
            {
                List<Brep> A = minuend.Where(b => b != null).ToList();
                List<Brep> B = subtrahend.Where(b => b != null).ToList();
                // With nothing to subtract from the result is empty; with nothing to subtract, the
                // non-null minuend comes back as it is.
                if (A.Count == 0) return new List<Brep>();
                if (B.Count == 0) return A;
                
                Brep[] res = Brep.CreateBooleanDifference(A, B, Tol());
                // A null or empty boolean result is treated as leaving the minuend unchanged, so a
                // failed difference never loses geometry.
                if (res == null || res.Length == 0) return A;
                
                return res.Where(b => b != null).ToList();
            }

            var Uncoherent = new DataTree<Brep>();
            var coherent = new DataTree<Brep>();

            // With a null input the two inputs come back as given, with null replaced by an empty
            // tree, rather than the trees built above.
            if (wall == null || wall_crv == null) return (wall ?? new DataTree<Brep>(), wall_crv ?? new DataTree<Brep>());

            // 外轮廓（去掉窗上下两段）
            var wallOut_tree = LowerBranch(BrepOutline(UpperBranch(wall), false));
            var wallCrvOut_tree = LowerBranch(BrepOutline(UpperBranch(wall_crv), false));

            // Outline branches are keyed by the path's string form so they can be looked up from
            // the wall paths in the loop below.
            var wallOut = new Dictionary<string, List<Curve>>();
            foreach (var p in wallOut_tree.Paths)
                wallOut[p.ToString()] = wallOut_tree.Branch(p).Where(c => c != null).ToList();

            var wallCrvOut = new Dictionary<string, List<Curve>>();
            foreach (var p in wallCrvOut_tree.Paths)
                wallCrvOut[p.ToString()] = wallCrvOut_tree.Branch(p).Where(c => c != null).ToList();

            foreach (var p in wall.Paths)
            {
                string key = p.ToString();

                var bA = wall.Branch(p).Where(b => b != null).ToList();
                // A wall branch with no matching wall_crv branch is paired with an empty list,
                // which always falls into the first case below.
                var bB = wall_crv.PathExists(p) ? wall_crv.Branch(p).Where(b => b != null).ToList() : new List<Brep>();

                var crvA = wallOut.ContainsKey(key) ? wallOut[key] : new List<Curve>();
                var crvB = wallCrvOut.ContainsKey(key) ? wallCrvOut[key] : new List<Curve>();

                // ① 直接分配
                if (!(crvA.Count > 0 && crvB.Count > 0 && OutlinesIntersect(crvA, crvB)))
                {
                    Uncoherent.AddRange(bA, p);
                    coherent.AddRange(bB, p);
                    continue;
                }

                // ② 包含关系
                if (!AnyVertexInside(crvA, crvB))
                {
                    Uncoherent.AddRange(bA, p);
                    coherent.AddRange(BooleanDifference(bB, bA), p);
                    continue;
                }

                // ③ 正常
                Uncoherent.AddRange(BooleanDifference(bA, bB), p);
                coherent.AddRange(bB, p);
            }

            // A wall_crv branch with no wall branch has nothing to meet, as in case one.
            foreach (var p in wall_crv.Paths)
                if (!wall.PathExists(p)) coherent.AddRange(wall_crv.Branch(p).Where(b => b != null), p);

            return (Uncoherent, coherent);
        }

        // 切割曲面
        internal static DataTree<Brep> SplitByLines(DataTree<Brep> breps, DataTree<Curve> cutLines)
        {
            // Keeps one brep per branch: every piece cut from every brep in the branch competes,
            // and only the largest by volume is output.
            DataTree<Brep> result = new DataTree<Brep>();

            foreach (GH_Path path in breps.Paths)
            {
                List<Brep> bList = breps.Branch(path);
                List<Curve> cList = cutLines.PathExists(path) ? cutLines.Branch(path)
                                                              : new List<Curve>();

                List<Brep> pieces = new List<Brep>();

                foreach (Brep b in bList)
                {
                    if (b == null) continue;
                    // With no cut lines for this path each brep enters the volume contest uncut.
                    if (cList.Count == 0)
                    {
                        pieces.Add(b);
                        continue;
                    }

                    // Cut curves act along world Z in plan view; a failed split keeps the whole
                    // brep as a single piece.
                    Brep[] parts = b.Split(cList.Cast<GeometryBase>(), Vector3d.ZAxis, true, Tol());
                    if (parts != null && parts.Length > 0)
                        pieces.AddRange(parts);
                    else
                        pieces.Add(b);
                }

                // A branch with only null breps adds no branch to the result.
                if (pieces.Count == 0) continue;

                Brep largest = null;
                double maxVol = double.MinValue;

                foreach (Brep p in pieces)
                {
                    if (p == null) continue;

                    // Open pieces are capped where possible so the volume can be computed; merging
                    // coplanar faces tidies the brep that may be output.
                    Brep bb = p.CapPlanarHoles(Tol()) ?? p;
                    bb.MergeCoplanarFaces(Tol());

                    // A piece whose volume cannot be computed counts as 0; since maxVol starts at
                    // double.MinValue, even a zero-volume piece can be chosen. Volumes 2, 5 and 0
                    // give the piece of volume 5.
                    double vol = VolumeMassProperties.Compute(bb)?.Volume ?? 0;
                    if (vol > maxVol)
                    {
                        maxVol = vol;
                        largest = bb;
                    }
                }

                if (largest != null)
                    result.Add(largest, path);
            }

            return result;
        }

        // 切割曲线
        internal static DataTree<Brep> SplitByLines_Flat(
            DataTree<Brep> breps,
            DataTree<Curve> cutLines)
        {
            // Unlike SplitByLines, the largest piece is chosen per brep, so a branch keeps as many
            // breps as it had non-null inputs.
            DataTree<Brep> result = new DataTree<Brep>();
            if (breps == null) return result;

            // 只在逻辑上的顶层 Branch（最后一个索引）上循环
            DataTree<Brep> upper = UpperBranch(breps);

            foreach (GH_Path path in upper.Paths)
            {
                List<Brep> bList = upper.Branch(path);

                // 切分线的 path 来自 pretreatment_BrepEdge.Group 的 big_path，也就是 path 去掉最后一个索引
                GH_Path cutPath = (path.Length >= 2)
                    ? new GH_Path(path.Indices.Take(path.Length - 1).ToArray())
                    : path;

                // Example: brep path {0;3;1} looks up cut lines at {0;3}; a one-index path is
                // looked up as it is.
                List<Curve> cList = cutLines.PathExists(cutPath)
                                    ? cutLines.Branch(cutPath)
                                    : new List<Curve>();

                foreach (Brep b in bList)
                {
                    if (b == null) continue;

                    // With no cut lines the brep is copied through as it is, with no capping or
                    // face merging.
                    if (cList.Count == 0)
                    {
                        result.Add(b, path);
                        continue;
                    }

                    Brep[] parts = b.Split(cList.Cast<GeometryBase>(), Vector3d.ZAxis, true, Tol());
                    // A failed split keeps the uncut brep rather than dropping it.
                    if (parts == null || parts.Length == 0)
                    {
                        result.Add(b, path);
                        continue;
                    }

                    Brep best = null;
                    double maxVol = double.MinValue;

                    foreach (Brep part in parts)
                    {
                        if (part == null) continue;

                        // Same choice as in SplitByLines: capped, merged, largest volume wins, and
                        // an unmeasurable part counts as 0.
                        Brep bb = part.CapPlanarHoles(Tol()) ?? part;
                        bb.MergeCoplanarFaces(Tol());

                        double vol = VolumeMassProperties.Compute(bb)?.Volume ?? 0;
                        if (vol > maxVol)
                        {
                            maxVol = vol;
                            best = bb;
                        }
                    }

                    if (best != null)
                        result.Add(best, path);
                }
            }

            return result;
        }

        internal static DataTree<Brep> ExtrudeWideSrf_crv(DataTree<Brep> wideSrf, double wall_material_thickness)
        {
            // Each brep becomes a solid: its first face only is offset by the negated thickness
            // with the solid option set, so the offset goes against the face normal.
            DataTree<Brep> result = new DataTree<Brep>();
            foreach (GH_Path path in wideSrf.Paths)
            {
                var breps = wideSrf.Branch(path);
                foreach (var brep in breps)
                {
                    var srf = brep.Faces[0];
                    srf.ClosestPoint(srf.GetBoundingBox(false).Center, out var u, out var v);
                    var normal = srf.NormalAt(u, v);
                    double dist = -wall_material_thickness;
                    var extrudedBrep = Brep.CreateFromOffsetFace(srf, dist, Tol(), false, true);
                    // When the offset yields nothing, the original brep is kept so every input
                    // brep has exactly one output.
                    if (extrudedBrep != null)
                    {
                        result.Add(extrudedBrep, path);
                    }
                    else
                    {
                        result.Add(brep, path);
                    }
                }
            }
            return result;
        }
        // 摊平
        internal static (DataTree<Brep> unrolledBrep, DataTree<Curve> unrolledLines) FlattenBreps_crv(DataTree<Brep> wideSrf_crv)
        {
            // Output breps and unrolled curves share the input paths; a brep that is not unrolled
            // adds no curves.
            var result = new DataTree<Brep>();
            var resultCurves = new DataTree<Curve>();
            foreach (GH_Path path in wideSrf_crv.Paths)
            {
                var breps = wideSrf_crv.Branch(path);
                foreach (var brep in breps)
                {
                    // The brep is duplicated before its faces are shrunk, so the input tree is not
                    // changed.
                    var shrunkBrep = brep.DuplicateBrep();
                    shrunkBrep.Faces.ShrinkFaces();
                    var face = shrunkBrep.Faces[0];
                    var surface = face.UnderlyingSurface();
                    // Two iso curves of the first face's surface: one along the first direction at
                    // the top of the second domain, one along the second direction at the start of
                    // the first.
                    Curve horizontalCurve = surface.IsoCurve(0, surface.Domain(1).Max);
                    Curve verticalCurve = surface.IsoCurve(1, surface.Domain(0).Min);

                    Curve longestDirCurve = null;
                    Vector3d hDir = horizontalCurve.PointAtEnd - horizontalCurve.PointAtStart;
                    Vector3d vDir = verticalCurve.PointAtEnd - verticalCurve.PointAtStart;
                    hDir.Unitize();
                    vDir.Unitize();
                    // A unit direction with |Z| above 0.9 lies within about 26 degrees of
                    // vertical; the first iso curve is tried first, and the chosen curve is
                    // carried through the unroll.
                    if (Math.Abs(hDir.Z) > 0.9)
                    {
                        longestDirCurve = horizontalCurve;
                    }
                    else if (Math.Abs(vDir.Z) > 0.9)
                    {
                        longestDirCurve = verticalCurve;
                    }
                    // If neither iso curve is near vertical, the brep is output unflattened.
                    if (longestDirCurve == null)
                    {
                        result.Add(brep, path);
                        continue;
                    }
                    Unroller unroller = new Unroller(shrunkBrep)
                    {
                        ExplodeOutput = false
                    };
                    unroller.AddFollowingGeometry(longestDirCurve);

                    Brep[] unrolled = unroller.PerformUnroll(out Curve[] unrolledLines, out Point3d[] attachmentLocationsPts, out TextDot[] Textdot);
                    // A failed unroll also keeps the original brep; otherwise only the first
                    // unrolled brep is used.
                    if (unrolled == null || unrolled.Length == 0)
                    {
                        result.Add(brep, path);
                        continue;
                    }
                    Brep unrolledBrep = unrolled[0];
                    #region 把每个Brep的长边绕中点旋转至与Y轴对齐

                    if(unrolledLines!= null && unrolledLines.Length!=0)
                    {
                        var crv0 = unrolledLines[0];
                        Vector3d dir0 = crv0.PointAtEnd - crv0.PointAtStart;
                        dir0.Unitize();
                        Vector3d yAxis = Vector3d.YAxis;

                        double ang = Vector3d.VectorAngle(dir0, yAxis);

                        // The angle is folded into 0..π/2, so a curve pointing along −Y counts as
                        // aligned just like one along +Y.
                        if (ang > Rhino.RhinoMath.HalfPI)
                        {
                            ang = Rhino.RhinoMath.PI - ang;
                        }
                        // 如果已经非常接近Y轴方向，就跳过
                        if (ang > 0.01)
                        {
                            // The rotation pivots on the curve's start point; the unfolded angle
                            // is used, so the curve ends up pointing along +Y.
                            Point3d center = crv0.PointAtStart;

                            // 计算旋转角（绕Z轴）
                            double angleToRotate = Vector3d.VectorAngle(dir0, yAxis);
                            // 用叉积符号判断旋转方向
                            var cross = Vector3d.CrossProduct(dir0, yAxis);
                            // Example: dir0 along +X gives an angle of π/2 and a cross product
                            // along +Z, so the brep turns +π/2 about Z and X maps onto Y.
                            if (cross.Z < 0) angleToRotate = -angleToRotate;

                            Transform rot = Transform.Rotation(angleToRotate, Vector3d.ZAxis, center);
                            unrolledBrep.Transform(rot);
                        }
                    }
                    #endregion
                    // Only the brep is rotated here; the unrolled curves are stored as the
                    // unroller returned them.
                    result.Add(unrolledBrep, path);
                    if(unrolledLines!= null)
                    {
                        resultCurves.AddRange(unrolledLines, path);
                    }
                }
            }
            return (result, resultCurves);
        }



        #region 十字交叉线画线wall
        internal static DataTree<Curve> DrawCurveLines(DataTree<Brep> placedCrvBreps, double curve_distance)
        {
            DataTree<Curve> curves = new DataTree<Curve>();

            // A non-positive spacing would never advance the X loop, so it returns an empty tree,
            // as do missing or empty inputs.
            if (placedCrvBreps == null || placedCrvBreps.DataCount == 0 || curve_distance <= 0)
            {
                return new DataTree<Curve>();
            }

            foreach (GH_Path path in placedCrvBreps.Paths)
            {
                var breps = placedCrvBreps.Branch(path);
                // Counts breps within the current branch; each brep gets its own output branch.
                int branchIndex = 0; // 用于生成子路径

                foreach (var brep in breps)
                {
                    // 获取Brep的包围盒
                    BoundingBox bounds = brep.GetBoundingBox(true);
                    // Lines are drawn at the bottom of the bounding box and then projected along Z
                    // onto the brep.
                    double z = bounds.Min.Z; // 使用最小Z值确保底部

                    // 1. 生成间隔竖线（X方向，Y方向固定）
                    List<Curve> verticalLines = new List<Curve>();

                    // 只生成从最小X到最大X的线
                    for (double x = bounds.Min.X; x <= bounds.Max.X; x += curve_distance)
                    {
                        // Example: X from 0 to 10 with spacing 3 gives lines at x = 0, 3, 6 and 9,
                        // each spanning the full Y extent of the box.
                        Line line = new Line(new Point3d(x, bounds.Min.Y, z),
                                           new Point3d(x, bounds.Max.Y, z));
                        verticalLines.Add(new LineCurve(line));
                    }

                    // 2. 获取Brep的所有边曲线
                    List<Curve> edgeCurves = new List<Curve>();
                    // Edge copies are collected once per brep so each projected curve can be
                    // tested against them.
                    foreach (BrepEdge edge in brep.Edges)
                    {
                        edgeCurves.Add(edge.DuplicateCurve());
                    }

                    // 3. 创建子路径
                    GH_Path branchPath = new GH_Path(new int[] { path.Indices[0], branchIndex });

                    // 4. 投影竖线到Brep上
                    foreach (Curve vCurve in verticalLines)
                    {
                        // A line missing the brep projects to nothing and adds no curve.
                        Curve[] projectedCurves = Curve.ProjectToBrep(vCurve, brep, Vector3d.ZAxis, Tol());

                        if (projectedCurves != null && projectedCurves.Length > 0)
                        {
                            foreach (Curve projCurve in projectedCurves)
                            {
                                // 5. 清理曲线（移除与边界重合的部分）
                                Point3d midPoint = projCurve.PointAtNormalizedLength(0.5);
                                bool overlapsEdge = false;

                                foreach (Curve edge in edgeCurves)
                                {
                                    if (edge.ClosestPoint(midPoint, out double t, Tol()))
                                    {
                                        Point3d edgePoint = edge.PointAt(t);
                                        if (midPoint.DistanceTo(edgePoint) < Tol())
                                        {
                                            overlapsEdge = true;
                                            break;
                                        }
                                    }
                                }

                                if (!overlapsEdge)
                                {
                                    curves.Add(projCurve, branchPath);
                                }
                            }
                        }
                    }

                    branchIndex++;
                }
            }

            return curves;
        }
        #endregion

        #region 分割墙体内外小孔的曲线 wall
        internal static (DataTree<Curve> Inner, DataTree<Curve> Outer, DataTree<Curve> openings) SeperateCrv(DataTree<Curve> input)
        {
            // Inner gets only branches holding a single curve; branches with more curves are split
            // between Outer and openings.
            var Inner = new DataTree<Curve>();
            var Outer = new DataTree<Curve>();
            var openings = new DataTree<Curve>();

            foreach (var path in input.Paths)
            {
                var curves = input.Branch(path);
                // 标记哪些内部曲线需要被移动
                var isHole = new bool[curves.Count];
                // Clockwise curves are reversed in place, so the curves in the input tree come out
                // counterclockwise in the world XY plane.
                for (int i = 0; i < curves.Count; i++)
                {
                    if (curves[i].ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.Clockwise)
                    {
                        curves[i].Reverse();
                    }
                }
                // A lone curve goes to Inner and skips the hole test.
                if (curves.Count == 1)
                {
                    Inner.Add(curves[0], path);
                    continue;
                }
                // 检查每对曲线是否有重叠
                for (int i = 0; i < curves.Count; i++)
                {
                    
                    // A curve is a hole when its midpoint lies strictly inside any other curve of
                    // the branch, using a fixed 0.01 tolerance.
                    var midPoint = curves[i].PointAtNormalizedLength(0.5);
                    for (int j = 0; j < curves.Count; j++)
                    {
                        if (i != j && curves[j].Contains(midPoint, Plane.WorldXY, 0.01) == PointContainment.Inside)
                        {
                                isHole[i] = true;
                                break;
                        }
                    }
                }

                // 移动被标记的内部曲线到openings，其余到Outer
                for (int i = 0; i < curves.Count; i++)
                {
                    if (isHole[i])
                    {
                        openings.Add(curves[i], path);
                    }
                    else
                    {
                        Outer.Add(curves[i], path);
                    }
                }
            }

            return (Inner, Outer, openings);
        }
        #endregion

        #region 分割墙体内外小孔的曲线 box
        internal static (DataTree<Point3d>, DataTree<Point3d>, DataTree<Curve>) Divide1Crv(DataTree<Curve> input)

        {
            // MakeCutlines is called once per returned item with no second tree, and its outputs
            // are reordered to points, points, cut lines.
            DataTree<Point3d> pointTree1 = MakeCutlines(input, null).Item2;
            DataTree<Point3d> pointTree2 = MakeCutlines(input, null).Item3;

            DataTree<Curve> cutlines = MakeCutlines(input, null).Item1;
            return (pointTree1, pointTree2, cutlines);
        }
        internal static (DataTree<Point3d>, DataTree<Point3d>, DataTree<Curve>) DivideMultiCrv(DataTree<Curve> Out, DataTree<Curve> In)

        {
            // Same as Divide1Crv, but MakeCutlines gets both the outer and inner curve trees.
            DataTree<Point3d> pointTree1 = MakeCutlines(Out, In).Item2;
            DataTree<Point3d> pointTree2 = MakeCutlines(Out, In).Item3;

            DataTree<Curve> cutlines = MakeCutlines(Out, In).Item1;
            return (pointTree1, pointTree2, cutlines);
        }

        #endregion


        #region 分割墙体内外小孔的曲线 box
        internal static (DataTree<Curve>, DataTree<Brep>) DivideSrf(DataTree<Brep> Srf, DataTree<Curve> CutLines1, DataTree<Curve> CutLines2)

        {
            // Both cut line trees are merged into one; the deduplicated tree is returned, while
            // CutSurface is given the merged tree as it was before DelDupCrv.
            DataTree<Curve> output = new DataTree<Curve>();
            output.MergeTree(CutLines1);
            output.MergeTree(CutLines2);
            DataTree<Curve> delDupCrv = DelDupCrv(output);
            DataTree<Brep> cutSurface = CutSurface(Srf, output);

            return (delDupCrv, cutSurface);
        }

        #endregion


        #region 依据交线区分面板 wall
        internal static (DataTree<Curve> Full, DataTree<Curve> Notch, DataTree<Curve> Small) Piece(DataTree<Brep> SpliteSrf, DataTree<Curve> CutLines)
        {
            DataTree<Curve> Full = new DataTree<Curve>();
            DataTree<Curve> Notch = new DataTree<Curve>();
            DataTree<Curve> Small = new DataTree<Curve>();

            // Panel edges come from BrepToLine, keyed by path, and each is tested against the cut
            // lines of the same path.
            DataTree<Curve> edges = BrepToLine(SpliteSrf);

            foreach (GH_Path path in edges.Paths)
            {
                List<Curve> edgeCurves = edges.Branch(path);
                List<Curve> cutLines = CutLines.PathExists(path) ? CutLines.Branch(path) : new List<Curve>();

                foreach (Curve edge in edgeCurves)
                {
                    // An edge is Full only if every segment matches some cut line; the first
                    // unmatched segment ends the check.
                    bool allOnCutLines = true;

                    // 转换为 Polyline 进行分段处理
                    if (edge.TryGetPolyline(out Polyline polyline))
                    {
                        // Segment i runs from vertex i to i + 1, so a polyline of n points has n −
                        // 1 segments.
                        for (int i = 0; i < polyline.Count - 1; i++)
                        {
                            Point3d pt1 = polyline[i];
                            Point3d pt2 = polyline[i + 1];
                            bool isOnAnyCutLine = false;

                            // 检查是否是 CutLine 的子段
                            foreach (Curve cutLine in cutLines)
                            {
                                // The length check filters quickly; a cut line matches only if its
                                // length is within Tol() of the segment's length and its ends meet
                                // the segment's ends in either direction.
                                if (Math.Abs(cutLine.GetLength() - pt1.DistanceTo(pt2)) > Tol())
                                    continue;

                                Point3d start = cutLine.PointAtStart;
                                Point3d end = cutLine.PointAtEnd;

                                // 正向或反向匹配
                                if ((pt1.DistanceTo(start) < Tol() && pt2.DistanceTo(end) < Tol()) ||
                                    (pt1.DistanceTo(end) < Tol() && pt2.DistanceTo(start) < Tol()))
                                {
                                    isOnAnyCutLine = true;
                                    break;
                                }
                            }

                            if (!isOnAnyCutLine)
                            {
                                allOnCutLines = false;
                                break;
                            }
                        }

                        // 分类
                        if (allOnCutLines)
                        {
                            Full.Add(edge, path);
                        }
                        else
                        {
                            // A partly matched edge with 4 segments, such as a closed
                            // quadrilateral of 5 points, is a Notch; any other segment count is
                            // Small. Edges that do not convert to a polyline go to no output.
                            if (polyline.Count - 1 == 4)
                                Notch.Add(edge, path);
                            else
                                Small.Add(edge, path);
                        }
                    }
                }
            }

            return (Full, Notch, Small);
        }

        #endregion


    }
}

/*
 * Derives short connecting lines from closed polyline outlines stored in Grasshopper data trees,
 * working path by path so that every result stays on the same branch path as the curve it came
 * from. SquareLine handles four-sided outlines: it picks two sides and joins their midpoints,
 * using the segment indices from OverlappedIndex, or the outline's own side lengths when that list
 * is empty. Divide_elseCrv finds outline segments that coincide with a cut line and grows
 * connectors from those segments across the outline. Connectors from segment endpoints must be
 * perpendicular to the adjacent side, and when connectors cross, the longer one is dropped.
 * Splite_elsCrv turns each branch into planar regions and splits them by vertical lines, then
 * sorts the resulting outlines; the four-sided ones go through SquareLine. Every distance, length
 * and angle test shares the single tolerance returned by Tol().
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyneDor
{
    static partial class SharedMethods
    {
        /// <summary>
        /// Builds one connector line for each polyline in the input tree, joining the midpoints of
        /// two of its segments. Each line is stored under the same path as its source curve. Curves
        /// that are not polylines give nothing, and neither does a count from OverlappedIndex other
        /// than 0 to 3.
        /// </summary>
        internal static DataTree<Curve> SquareLine(DataTree<Curve> input, DataTree<Curve> CutLines)
        {
            // A branch appears in this tree only once a connector has been added under that path.
            DataTree<Curve> squareLines = new DataTree<Curve>();
            foreach (var path in input.Paths)
            {
                // A path with no cut lines gets an empty list, so OverlappedIndex is still called
                // for every curve.
                var paras =CutLines.PathExists(path)? CutLines.Branch(path): new List<Curve>();
                foreach (var crv in input.Branch(path))
                {
                    // Curves that cannot be read as a polyline are skipped without any output.
                    if (crv.TryGetPolyline(out Polyline pol))
                    {
                        List<Line> lines = new List<Line>();
                        // A polyline with Count points has Count−1 segments, and segment i runs
                        // from vertex i to vertex i+1. A closed four-sided outline repeats its
                        // first point, so it has five points and four segments, indexed 0 to 3.
                        for (int i = 0; i < pol.Count - 1; i++)
                        {
                            lines.Add(new Line(pol[i], pol[i + 1]));
                        }

                        // The returned values are used directly as indices into lines.
                        var intersects= OverlappedIndex(crv, paras);

                        // With two indices, their segment midpoints are joined as they are, with
                        // no check of which sides they are.
                        if (intersects.Count == 2)  
                        {
                            Point3d midPt1 = lines[intersects[0]].PointAt(0.5);
                            Point3d midPt2 = lines[intersects[1]].PointAt(0.5);
                            squareLines.Add(new Line(midPt1, midPt2).ToNurbsCurve(), path);
                        }
                        else if(intersects.Count == 1)
                        {
                            var index = intersects[0];
                            // This picks the opposite side of a four-segment loop: index 1 gives
                            // 3, and index 3 gives (3+2)%4 = 1.
                            var index2 = (index + 2) % 4;
                            Point3d midPt1 = lines[index].PointAt(0.5);
                            Point3d midPt2 = lines[index2].PointAt(0.5);

                            squareLines.Add(new Line(midPt1, midPt2).ToNurbsCurve(), path);
                        }
                        else if(intersects.Count == 3)
                        {

                            // With three indices, the loops look for the first pair, in list
                            // order, whose indices differ by exactly 2, meaning opposite sides.
                            // For example, {0,1,3} gives the pair (1,3).
                            int index1 = -1, index2 = -1;
                            bool found = false;

                            for (int i = 0; i < intersects.Count; i++)
                            {
                                for (int j = i + 1; j < intersects.Count; j++)
                                {
                                    int a = intersects[i];
                                    int b = intersects[j];

                                    if (Math.Abs(a - b) == 2)
                                    {
                                        index1 = a;
                                        index2 = b;
                                        found = true;
                                        break;
                                    }
                                }
                                // This stops the outer loop as soon as the inner loop has found a
                                // pair.
                                if (found) break;
                            }
                            // If no opposite pair exists, nothing is added for this curve.
                            if(index1 !=-1 && index2 !=-1) { 
                            Point3d midPt1 = lines[index1].PointAt(0.5);
                            Point3d midPt2 = lines[index2].PointAt(0.5);

                            squareLines.Add(new Line(midPt1, midPt2).ToNurbsCurve(), path);
                            }

                        }
                        else if (intersects.Count == 0)  
                        {
                            

                            // With no indices, the side to connect is chosen from the outline's
                            // own shape.
                            List<Line> dupLines = new List<Line>(lines);
                            bool allLinesEqual = true;
                            // Segment 0 is the reference length. Every other segment must be
                            // within Tol() of it for the outline to count as equal-sided.
                            double targetLength = dupLines[0].Length;

                            
                            for (int i = 1; i < dupLines.Count; i++)
                            {
                                if (Math.Abs(dupLines[i].Length - targetLength) > Tol())
                                {
                                    allLinesEqual = false;
                                    break;
                                }
                            }

                            Point3d midPt1, midPt2;

                            // When all sides are equal, segments 0 and 2 are joined. In a
                            // four-segment loop these are opposite sides.
                            if (allLinesEqual)
                            {
                                midPt1 = dupLines[0].PointAt(0.5);
                                midPt2 = dupLines[2].PointAt(0.5);
                            }
                            else
                            {
                                // This finds the longest segment. Because the comparison is a
                                // strict >, the first of several equal maxima is kept.
                                Line longestLine = dupLines[0];
                                double maxLength = longestLine.Length;

                                for (int i = 1; i < dupLines.Count; i++)
                                {
                                    if (dupLines[i].Length > maxLength)
                                    {
                                        maxLength = dupLines[i].Length;
                                        longestLine = dupLines[i];
                                    }
                                }

                                // The neighbours are the segments that share an endpoint with the
                                // longest segment, within Tol(). For a 10×4 rectangle with segment
                                // 0 as the longest, segments 1 and 3 are its neighbours. The
                                // connector then runs 10 long between their midpoints, through the
                                // centre.
                                List<Line> neighbors = new List<Line>();
                                foreach (var line in lines)
                                {
                                    // Line equality compares endpoints, so the longest segment
                                    // itself is excluded, along with any segment identical to it.
                                    if (line.Equals(longestLine)) continue;

                                    if (line.From.DistanceTo(longestLine.From) < Tol() ||
                                        line.To.DistanceTo(longestLine.From) < Tol() ||
                                        line.From.DistanceTo(longestLine.To) < Tol() ||
                                        line.To.DistanceTo(longestLine.To) < Tol())
                                    {
                                        neighbors.Add(line);
                                    }
                                }

                                // The first two neighbours are used, in segment order.
                                midPt1 = neighbors[0].PointAt(0.5);
                                midPt2 = neighbors[1].PointAt(0.5);
                            }

                            squareLines.Add(new Line(midPt1, midPt2).ToNurbsCurve(), path);
                        }

                    }

                }
            }
            return squareLines;
        }

        /// <summary>
        /// Grows connectors out of the polyline segments that coincide with a cut line on the same
        /// path. It returns four trees: the endpoint connectors that passed the perpendicular test,
        /// one midpoint connector per successful segment, that segment's midpoint, and square-like
        /// outlines that produced nothing.
        /// </summary>
        internal static (DataTree<Curve> squareLines, DataTree<Curve> verticalLines, DataTree<Point3d> midpoints, DataTree<Curve> UnMatched) Divide_elseCrv(DataTree<Curve> elseCrv, DataTree<Curve> CutLines)
        {
            // All four output trees are filled per curve and keyed by the source curve's path.
            DataTree<Curve> squareLines = new DataTree<Curve>();
            DataTree<Curve>verticalLines = new DataTree<Curve>();
            DataTree<Point3d> midpoints = new DataTree<Point3d>();

            DataTree<Curve>unMatched = new DataTree<Curve>();
            foreach (var path in elseCrv.Paths)
            {
                // A path with no cut lines gets an empty list, so none of its segments match and
                // its curves can only reach the unMatched output.
                List<Curve> paras;
                if (CutLines.PathExists(path))
                {
                    paras = CutLines.Branch(path);
                }
                else
                {
                    paras = new List<Curve>();
                }

                foreach (var crv in elseCrv.Branch(path))
                {
                    // Curves that cannot be read as a polyline are ignored entirely.
                    if (crv.TryGetPolyline(out Polyline pol))
                    {
                        List<Line> lines = new List<Line>();
                        for (int i = 0; i < pol.Count - 1; i++)
                        {
                            lines.Add(new Line(pol[i], pol[i + 1]));
                        }

                        // A segment matches when some cut line has a length within Tol() of it and
                        // the same endpoints in either direction. The break records each index
                        // once, so matchedLines is in ascending order.
                        List<int> matchedLines = new List<int>();
                        for (int i = 0; i < lines.Count; i++)
                        {
                            Line l = lines[i];
                            foreach (var para in paras)
                            {
                                if (Math.Abs(para.GetLength() - l.Length) <= Tol() &&
                                    (l.From.DistanceTo(para.PointAtStart) < Tol()  && l.To.DistanceTo(para.PointAtEnd) < Tol()||
                                     l.From.DistanceTo(para.PointAtEnd) < Tol() && l.To.DistanceTo(para.PointAtStart) < Tol()))
                                {
                                    matchedLines.Add(i);
                                    break;
                                }
                            }
                        }

                        // These are tree-wide counts taken before this curve is processed. All
                        // additions below go to this path only, so any growth equals the number of
                        // items appended to the end of this branch.
                        int beforeAdd_squarel = squareLines.DataCount;
                        int beforeAdd_verticalL= verticalLines.DataCount;
                        if (matchedLines.Count > 0)
                        {
                            for (int idx = 0; idx < matchedLines.Count; idx++)
                            {
                                int i = matchedLines[idx];
                                Line currentLine = lines[i];

                                Point3d currentMid = currentLine.PointAt(0.5);
                                // The endpoints are tried first and the midpoint last. The
                                // midpoint only sets bestLine, while the endpoints produce the
                                // square lines.
                                Point3d[] pointsToAttach = new Point3d[] { currentLine.From, currentLine.To, currentMid };

                                // success records whether an endpoint connector was added;
                                // foundValid records whether the midpoint found any target.
                                bool success = false;
    
                                Line bestLine = new Line();

                                bool foundValid = false;

                                foreach (var pt in pointsToAttach)
                                {
                                    
                                    List<(double dist, Point3d projPt)> potentialLines = new List<(double, Point3d)>();

                                    for (int j = 0; j < lines.Count; j++)
                                    {
                                        // This is the cyclic index distance, min(|j−i|, n−|j−i|).
                                        // Segments within 2 of i are skipped, treating the
                                        // polyline as closed. For n=6 and i=0 only j=3 remains.
                                        // For n=4 every segment is skipped, so four-sided outlines
                                        // get no candidates in this pass.
                                        if (Math.Min(Math.Abs(j - i), lines.Count - Math.Abs(j - i)) <= 2)
                                            continue;

                                        Line testLine = lines[j];
                                        // Clamping the parameter to [0,1] keeps the foot of the
                                        // perpendicular on the segment. Past either end it snaps
                                        // to the nearer endpoint.
                                        double param = Math.Max(0.0, Math.Min(1.0, testLine.ClosestParameter(pt)));
                                        Point3d projectedPt = testLine.PointAt(param);
                                        double dist = pt.DistanceTo(projectedPt);

                                        // Targets within Tol() are dropped, because the point
                                        // already lies on that segment.
                                        if (dist > Tol())
                                        {
                                            potentialLines.Add((dist, projectedPt));
                                        }
                                    }

                                    // Sorting by distance makes the nearest target come first,
                                    // both for the midpoint and for the perpendicular search.
                                    potentialLines.Sort((a, b) => a.dist.CompareTo(b.dist));

                                    // The midpoint simply takes the nearest target, with no angle
                                    // test.
                                    if (pt.DistanceTo(currentMid) < Tol())
                                    {
                                        if (potentialLines.Count > 0)
                                        {
                                            bestLine = new Line(pt, potentialLines[0].projPt);
                                            foundValid = true;
                                        }
                                    }
                                    else
                                    {
                                        List<Line> adjacentEdges = new List<Line>();

                                        // From the segment's start point, the adjacent side is the
                                        // previous segment, and index 0 wraps to the last one.
                                        // From its end point, the adjacent side is the next
                                        // segment, and the last index wraps to 0.
                                        if (pt.DistanceTo(currentLine.From) < Tol())
                                        {
                                            
                                            adjacentEdges.Add(lines[(i - 1 + lines.Count) % lines.Count]);
                                        }
                                        else
                                        {
                                            
                                            adjacentEdges.Add(lines[(i + 1) % lines.Count]);
                                        }

                                        
                                        // The first candidate, nearest first, that is
                                        // perpendicular to the adjacent side is kept. This gives
                                        // at most one connector per endpoint, and so at most two
                                        // per matched segment.
                                        foreach (var candidate in potentialLines)
                                        {
                                            Line connector = new Line(pt, candidate.projPt);
                                            Vector3d connectorDir = connector.Direction;
                                            connectorDir.Unitize();

                                            bool isPerpendicularToAdjacent = false;

                                            foreach (var edge in adjacentEdges)
                                            {
                                                Vector3d edgeDir = edge.Direction;
                                                edgeDir.Unitize();

                                                
                                                // The dot product of two unit vectors is the cosine
                                                // of the angle between them. |cos| < Tol() accepts
                                                // angles within roughly Tol() radians of 90°, so the
                                                // length tolerance is reused here as an angle limit.
                                                double dot = Vector3d.Multiply(connectorDir, edgeDir);
                                                if (Math.Abs(dot) < Tol())
                                                {
                                                    isPerpendicularToAdjacent = true;
                                                    break;
                                                }
                                            }

                                            if (isPerpendicularToAdjacent)
                                            {
                                                squareLines.Add(connector.ToNurbsCurve(), path);
                                                success = true;
                                                break; 
                                            }
                                        }
                                    }
                                }

                                // The midpoint connector and the midpoint are stored only when at
                                // least one endpoint connector was also added for this segment.
                                if (success && foundValid)
                                {
                                    verticalLines.Add(bestLine.ToNurbsCurve(), path);
                                    midpoints.Add(currentMid, path);
                                }

                                // 处理多添加的结果（去重）
                                if (squareLines.DataCount > beforeAdd_squarel)
                                {
                                    // These are the curves this outline has added so far. For
                                    // example, a baseline of 10 and a current DataCount of 13
                                    // selects the last three curves of the branch. They can
                                    // include survivors from earlier matched segments, which are
                                    // therefore checked again.
                                    var newTopLevelCurves = squareLines.Branch(path).Skip(squareLines.Branch(path).Count - (squareLines.DataCount - beforeAdd_squarel)).ToList();
                                    List<int> indicesToRemove = new List<int>();
                                    for (int t = 0; t < newTopLevelCurves.Count; t++)
                                    {
                                        for (int tt = t + 1; tt < newTopLevelCurves.Count; tt++)
                                        {
                                            // Tol() is used as both the intersection tolerance and
                                            // the overlap tolerance.
                                            var curveIntersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(newTopLevelCurves[t], newTopLevelCurves[tt], Tol(), Tol());
                                            if (curveIntersections != null && curveIntersections.Count > 0)
                                            {
                                                bool hasInnerIntersection = false;
                                                foreach (var ievent in curveIntersections)
                                                {
                                                    var pt = ievent.PointA;
                                                    bool onBoundaryI = pt.DistanceTo(newTopLevelCurves[t].PointAtStart) < Tol() ||
                                                                       pt.DistanceTo(newTopLevelCurves[t].PointAtEnd) < Tol();
                                                    bool onBoundaryJ = pt.DistanceTo(newTopLevelCurves[tt].PointAtStart) < Tol() ||
                                                                        pt.DistanceTo(newTopLevelCurves[tt].PointAtEnd) < Tol();

                                                    // A crossing counts only if it lies inside both
                                                    // curves. Connectors that touch at an endpoint, such
                                                    // as two from a shared corner, are both kept.
                                                    if (!onBoundaryI && !onBoundaryJ)
                                                    {
                                                        hasInnerIntersection = true;
                                                        break;
                                                    }
                                                }

                                                // Of two crossing connectors the longer is removed,
                                                // and on equal length the later one (tt) goes.
                                                if (hasInnerIntersection)
                                                {
                                                    double len1 = newTopLevelCurves[t].GetLength();
                                                    double len2 = newTopLevelCurves[tt].GetLength();
                                                    if (len1 > len2)
                                                        indicesToRemove.Add(t);
                                                    else
                                                        indicesToRemove.Add(tt);
                                                }
                                            }
                                        }
                                    }

                                    // One curve can lose against several partners, so its index
                                    // may appear more than once here.
                                    indicesToRemove = indicesToRemove.Distinct().ToList();

                                    List<Curve> finalCurves = new List<Curve>();
                                    for (int k = 0; k < newTopLevelCurves.Count; k++)
                                    {
                                        if (!indicesToRemove.Contains(k))
                                            finalCurves.Add(newTopLevelCurves[k]);
                                    }

                                    // The branch list is modified in place. The trailing block of
                                    // new curves is removed from index removeCount, and the
                                    // survivors are appended again in their original order.
                                    // DataCount drops by the number removed, so the next pass
                                    // through here counts only survivors.
                                    var currentbranch = squareLines.Branch(path);
                                    int removeCount = currentbranch.Count - newTopLevelCurves.Count;
                                    currentbranch.RemoveRange(removeCount, newTopLevelCurves.Count);

                                    foreach (var curve in finalCurves)
                                    {
                                        squareLines.Add(curve, path);
                                    }
                                }
                            }
                        }


                        //第二次
                        if (matchedLines.Count > 0 && squareLines.DataCount == beforeAdd_squarel)
                        {
                            // This second pass runs only when the first pass left no square line
                            // for this outline. It skips only the segment itself and its direct
                            // neighbours, so segments two apart, such as the opposite side of a
                            // four-segment loop, become candidates. For n=4 and i=0, only j=2 is
                            // tried.
                            for (int idx2 = 0; idx2 < matchedLines.Count; idx2++)
                            {
                                int i2 = matchedLines[idx2];
                                Line currentLine2 = lines[i2];

                                Point3d currentMid2 = currentLine2.PointAt(0.5);
                                Point3d[] pointsToAttach2 = new Point3d[] { currentLine2.From, currentLine2.To, currentMid2 };

                                bool success2 = false;

                                Line bestLine2 = new Line();

                                bool foundValid2 = false;

                                foreach (var pt2 in pointsToAttach2)
                                {

                                    List<(double dist, Point3d projPt)> potentialLines2 = new List<(double, Point3d)>();

                                    for (int j = 0; j < lines.Count; j++)
                                    {
                                        // This is the same cyclic distance as in the first pass,
                                        // but with a limit of 1 instead of 2.
                                        if (Math.Min(Math.Abs(j - i2), lines.Count - Math.Abs(j - i2)) <= 1)
                                            continue;

                                        Line testLine = lines[j];
                                        // As in the first pass, the clamp keeps each target point
                                        // on the tested segment.
                                        double param = Math.Max(0.0, Math.Min(1.0, testLine.ClosestParameter(pt2)));
                                        Point3d projectedPt = testLine.PointAt(param);
                                        double dist = pt2.DistanceTo(projectedPt);

                                        if (dist > Tol())
                                        {
                                            potentialLines2.Add((dist, projectedPt));
                                        }
                                    }

                                    potentialLines2.Sort((a, b) => a.dist.CompareTo(b.dist));

                                    if (pt2.DistanceTo(currentMid2) < Tol())
                                    {
                                        if (potentialLines2.Count > 0)
                                        {
                                            bestLine2 = new Line(pt2, potentialLines2[0].projPt);
                                            foundValid2 = true;
                                        }
                                    }
                                    else
                                    {
                                        List<Line> adjacentEdges2 = new List<Line>();

                                        // Adjacent sides are chosen with the same wrap-around rule
                                        // as in the first pass.
                                        if (pt2.DistanceTo(currentLine2.From) < Tol())
                                        {

                                            adjacentEdges2.Add(lines[(i2 - 1 + lines.Count) % lines.Count]);
                                        }
                                        else
                                        {

                                            adjacentEdges2.Add(lines[(i2 + 1) % lines.Count]);
                                        }


                                        // The nearest perpendicular candidate is accepted and the
                                        // rest are ignored.
                                        foreach (var candidate in potentialLines2)
                                        {
                                            Line connector = new Line(pt2, candidate.projPt);
                                            Vector3d connectorDir = connector.Direction;
                                            connectorDir.Unitize();

                                            bool isPerpendicularToAdjacent = false;

                                            foreach (var edge in adjacentEdges2)
                                            {
                                                Vector3d edgeDir = edge.Direction;
                                                edgeDir.Unitize();


                                                double dot = Vector3d.Multiply(connectorDir, edgeDir);
                                                if (Math.Abs(dot) < Tol())
                                                {
                                                    isPerpendicularToAdjacent = true;
                                                    break;
                                                }
                                            }

                                            if (isPerpendicularToAdjacent)
                                            {
                                                squareLines.Add(connector.ToNurbsCurve(), path);
                                                success2 = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // In this pass the crossing check runs only when both the endpoint
                                // search and the midpoint search succeeded for this segment.
                                if (success2 && foundValid2)
                                {
                                    verticalLines.Add(bestLine2.ToNurbsCurve(), path);
                                    midpoints.Add(currentMid2, path);
                                    if (squareLines.DataCount > beforeAdd_squarel)
                                    {
                                        // The trailing new curves are taken the same way as in the
                                        // first pass, using the unchanged baseline.
                                        var newTopLevelCurves2 = squareLines.Branch(path).Skip(squareLines.Branch(path).Count - (squareLines.DataCount - beforeAdd_squarel)).ToList();
                                        List<int> indicesToRemove2 = new List<int>();
                                        for (int t2 = 0; t2 < newTopLevelCurves2.Count; t2++)
                                        {
                                            for (int tt2 = t2 + 1; tt2 < newTopLevelCurves2.Count; tt2++)
                                            {
                                                var curveIntersections2 = Rhino.Geometry.Intersect.Intersection.CurveCurve(newTopLevelCurves2[t2], newTopLevelCurves2[tt2], Tol(), Tol());
                                                if (curveIntersections2 != null && curveIntersections2.Count > 0)
                                                {
                                                    bool hasInnerIntersection2 = false;
                                                    foreach (var ievent2 in curveIntersections2)
                                                    {
                                                        var pt2 = ievent2.PointA;
                                                        bool onBoundaryI2 = pt2.DistanceTo(newTopLevelCurves2[t2].PointAtStart) < Tol() ||
                                                                           pt2.DistanceTo(newTopLevelCurves2[t2].PointAtEnd) < Tol();
                                                        bool onBoundaryJ2 = pt2.DistanceTo(newTopLevelCurves2[tt2].PointAtStart) < Tol() ||
                                                                            pt2.DistanceTo(newTopLevelCurves2[tt2].PointAtEnd) < Tol();

                                                        if (!onBoundaryI2 && !onBoundaryJ2)
                                                        {
                                                            hasInnerIntersection2 = true;
                                                            break;
                                                        }
                                                    }

                                                    // The longer curve of a crossing pair is removed,
                                                    // and on a tie the later one.
                                                    if (hasInnerIntersection2)
                                                    {
                                                        double len1 = newTopLevelCurves2[t2].GetLength();
                                                        double len2 = newTopLevelCurves2[tt2].GetLength();
                                                        if (len1 > len2)
                                                            indicesToRemove2.Add(t2);
                                                        else
                                                            indicesToRemove2.Add(tt2);
                                                    }
                                                }
                                            }
                                        }

                                        indicesToRemove2 = indicesToRemove2.Distinct().ToList();

                                        List<Curve> finalCurves2 = new List<Curve>();
                                        for (int k2 = 0; k2 < newTopLevelCurves2.Count; k2++)
                                        {
                                            if (!indicesToRemove2.Contains(k2))
                                                finalCurves2.Add(newTopLevelCurves2[k2]);
                                        }

                                        // The tail is replaced in place, exactly as in the first
                                        // pass.
                                        var currentbranch2 = squareLines.Branch(path);
                                        int removeCount2 = currentbranch2.Count - newTopLevelCurves2.Count;
                                        currentbranch2.RemoveRange(removeCount2, newTopLevelCurves2.Count);

                                        foreach (var curve in finalCurves2)
                                        {
                                            squareLines.Add(curve, path);
                                        }
                                    }
                                }
                            }
                        }

                        // This is true when this outline added nothing to either the square-line
                        // tree or the vertical-line tree in both passes.
                        bool noAdd = squareLines.DataCount== beforeAdd_squarel &&
                                    verticalLines.DataCount== beforeAdd_verticalL ;
                        // The stored curve is the square output of IsSquareLike, not the original
                        // polyline. An outline that IsSquareLike rejects appears in no output at
                        // all.
                        if ((matchedLines.Count == 0 || noAdd) && IsSquareLike(pol, out Curve square))
                        {
                            unMatched.Add(square, path);
                        }



                    }
                }
            }
            return (squareLines, verticalLines, midpoints, unMatched);
        }
        /// <summary>
        /// Turns each branch into planar regions, splits them by that path's vertical lines and
        /// sorts the piece outlines. Pieces holding a cut-line midpoint go to surface. Other
        /// four-sided polylines go to SquareLine, and square-like ones go out as IsSquareLike's
        /// curve. Everything else, including non-polylines, is returned as unMatched.
        /// </summary>
        internal static (DataTree<Curve> squareLines, DataTree<Curve> squareLikeLines, DataTree<Curve> surface, DataTree<Curve> unMatched) Splite_elsCrv(DataTree<Curve> elseCrv, DataTree<Curve> verticLine, DataTree<Curve> CutLines, DataTree<Curve> cutMid)
        {
            DataTree<Curve> squareLikeLines = new DataTree<Curve>();
            DataTree<Curve> surface = new DataTree<Curve>();
            // endCrv collects one joined boundary curve per split piece, under the source path.
            // oneLines is returned as the unMatched tree.
            DataTree<Curve> endCrv = new DataTree<Curve>();
            DataTree<Curve> oneLines = new DataTree<Curve>();
            for (int i=0; i<elseCrv.BranchCount;i++)
            {
                var pth = elseCrv.Paths[i];
                var crvs = elseCrv.Branches[i];
                var filteredsurface = new List<Brep>();
                // All curves of a branch are passed together. If CreatePlanarBreps returns null,
                // this branch adds nothing to any output.
                var surfaces = Brep.CreatePlanarBreps(crvs, Tol());
                if (surfaces != null)
                {
                    // verticalCrvs is null when the path has no vertical lines, and such a region
                    // is then kept whole.
                    var verticalCrvs = verticLine.PathExists(pth)? verticLine.Branch(pth):null;
                    foreach (var srf in surfaces)
                    {
                        
                        if (verticalCrvs == null|| verticalCrvs.Count==0)
                        {
                            filteredsurface.Add(srf);
                        }
                        else
                        {
                            // Each region is split by all vertical curves on its path. An empty or
                            // null result keeps the unsplit region.
                            var SplitSurface = srf.Split(verticalCrvs,Tol());
                            if (SplitSurface != null&&SplitSurface.Length>0)
                            {
                                filteredsurface.AddRange(SplitSurface);
                            }
                            else
                            {
                                filteredsurface.Add(srf);
                            }           
                        }

                    }

                    
                    foreach (var srf in filteredsurface)
                    {
                        // Both outer and inner naked edges are taken and joined. Only the first
                        // joined curve of each piece is kept.
                        var edgeCurves = srf.DuplicateNakedEdgeCurves(true, true);
                        var joinCrvs = Curve.JoinCurves(edgeCurves, Tol());


                        if (joinCrvs != null && joinCrvs.Length > 0)
                        {
                            endCrv.Add(joinCrvs[0], pth);
                        }

                    }
                }


                
            }

            var fourSidedCrvs = new DataTree<Curve>();
            var allCutLines = new DataTree<Curve>();
            // MergeTree combines the branches of both trees by path. SquareLine therefore treats
            // cut lines and vertical lines alike.
            allCutLines.MergeTree(CutLines);
            allCutLines.MergeTree(verticLine);
            foreach (var cpaths in endCrv.Paths)
            {
             
                var paras = CutLines.PathExists(cpaths) ? CutLines.Branch(cpaths) : new List<Curve>();
                foreach (var crv in endCrv.Branch(cpaths))
                {
                    
                    if (crv.TryGetPolyline(out Polyline pol))
                    {
                        // Cut-line midpoints are taken from the cutMid tree on the same path, and
                        // a missing path gives none.
                        var cutMids = cutMid.PathExists(cpaths) ? cutMid.Branch(cpaths) : new List<Curve>();
                        bool contained = false;
                        foreach (var para in cutMids)
                        {
                            // This is the point at the middle of the domain, which is the
                            // geometric midpoint for a straight line.
                            Point3d midPt = para.PointAt(para.Domain.Mid);
                            // Only PointContainment.Inside counts, tested in the world XY plane. A
                            // midpoint lying on the outline itself does not mark the piece as
                            // contained.
                            if (crv.Contains(midPt, Plane.WorldXY, Tol()) == PointContainment.Inside)
                            {
                                contained = true;
                                break;
                            }
                        }

                        if (contained)
                        {
                           // Pieces holding any cut midpoint are stored as outlines in surface and
                           // are not processed any further.
                           surface.Add(crv, cpaths);
                          
                        }
                        else
                        {
                            // Four segments means a closed quadrilateral outline. These are
                            // gathered for SquareLine.
                            if(pol.Count-1== 4)
                            {
                                fourSidedCrvs.Add(crv, cpaths);               
                            }
                            else 
                            { 
                                // Outlines with any other segment count are replaced by
                                // IsSquareLike's curve when it accepts them.
                                if (IsSquareLike(pol, out Curve square))
                                {
                                    squareLikeLines.Add(square, cpaths);
                                }
                                else
                                oneLines.Add(crv, cpaths);
                            }

                        }

                    }
                    else
                    {
                        // Non-polyline boundaries go straight to the unmatched output.
                        oneLines.Add(crv, cpaths);
                    }

                }
            }

            // The four-sided pieces are connected using the merged cut and vertical lines, so
            // OverlappedIndex sees both kinds.
            var squareLines = SquareLine(fourSidedCrvs, allCutLines);
            return (squareLines, squareLikeLines, surface, oneLines);
        }
    }
}

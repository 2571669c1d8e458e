using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        /// <summary>
        /// Receives 2 datatrees of BReps, vertical and regular, and proceeds to nest them, provding sheets, engraves and labels
        /// This function uses Bottom Left to nest the breps and align them to keep the fabrication process smooth.
        /// </summary>
        /// <param name="widSrf_final">Represents the verticals BReps, those who are in line with the fingers</param>
        /// <param name="flattenBrep_crv">This represents the outlines of the bridge, the vertical panels must be nested first, as it is on the downstream of the algorithm</param>
        /// <param name="length">Length in millimeter units</param>
        /// <param name="width">Width in millimeter units</param>
        /// <param name="globalBB">Bounding Box from the original model geometries</param>
        /// <returns></returns>
        internal static (DataTree<Brep> sheetsBReps, DataTree<Curve> sheetCrvs, DataTree<TextEntity> textEntityPannels, DataTree<Brep> engraveBreps, DataTree<string> brep_and_path) NestBreps(DataTree<Brep> widSrf_final, DataTree<Brep> flattenBrep_crv, double length, double width, BoundingBox globalBB)
        {
            DataTree<Brep> sheetsBReps = new DataTree<Brep>();
            DataTree<Curve> sheetCrvs = new DataTree<Curve>();
            DataTree<TextEntity> textEntityPannels = new DataTree<TextEntity>();
            DataTree<Brep> engraveBreps = new DataTree<Brep>();
            DataTree<string> brep_and_path = new DataTree<string>();

            if ((widSrf_final == null || widSrf_final.DataCount == 0) && (flattenBrep_crv == null || flattenBrep_crv.DataCount == 0))
            {
                return (sheetsBReps, sheetCrvs, textEntityPannels, engraveBreps, brep_and_path);
            }

            const double EDGE_MARGIN = 20.0; // Inset of the parts from the sheet edge
            const double MARGIN = 20.0; // Buffer space between parts and between sheets

            // 1. Prepare Items
            var itemsVert = new List<SheetItem>();
            // Keyed by the path string, so a flat branch continues numbering only from a vertical
            // branch with exactly the same path.
            var pathCounts = new Dictionary<string, int>();

            // Process Vertical Breps (High Priority)
            foreach (var path in widSrf_final?.Paths ?? new List<GH_Path>())
            {
                int counter = 0;
                foreach (var brep in widSrf_final.Branch(path))
                {
                    // Only vertical parts are turned to lie along X; flat parts keep their
                    // incoming orientation.
                    var locBrep = AlignBrep(brep);
                    var bb = locBrep.GetBoundingBox(true);
                    itemsVert.Add(new SheetItem
                    {
                        Brep = locBrep,
                        W = bb.Max.X - bb.Min.X,
                        H = bb.Max.Y - bb.Min.Y,
                        Path = path,
                        Index = counter
                    });
                    counter++;
                }
                // Store where "Flat" parts should start numbering
                pathCounts[path.ToString()] = counter; 
            }

            // Process Flat Breps
            var itemsFlat = new List<SheetItem>();
            if (flattenBrep_crv != null)
            {
                foreach (var path in flattenBrep_crv.Paths)
                {
                    // Continue numbering from where verticals finished
                    int counter = pathCounts.TryGetValue(path.ToString(), out int val) ? val : 0;
                    
                    foreach (var brep in flattenBrep_crv.Branch(path))
                    {
                        var bb = brep.GetBoundingBox(true);
                        itemsFlat.Add(new SheetItem
                        {
                            Brep = brep,
                            W = bb.Max.X - bb.Min.X,
                            H = bb.Max.Y - bb.Min.Y,
                            Path = path,
                            Index = counter
                        });
                        counter++;
                    }
                }
            }

            // Parts are placed in sheet-local coordinates inside the inset area, e.g. a 1000 x 600
            // sheet leaves 960 x 560 usable.
            double usableLength = length - EDGE_MARGIN * 2.0;
            double usableWidth = width - EDGE_MARGIN * 2.0;

            // ---------------------------------------------------------
            // PHASE 1: Nest Vertical Panels (Allow Rotation)
            // ---------------------------------------------------------
            List<PlacedItem> placedVert = BL_Place(itemsVert, usableLength, usableWidth, MARGIN);
            // Flat placement starts at lastVertSheet + 1, so no flat part ever shares a sheet with
            // a vertical one. With no vertical parts this is 0, and flat parts start on sheet 1.
            int lastVertSheet = placedVert.Count > 0 ? placedVert.Max(p => p.SheetIndex) : 0;

            // ---------------------------------------------------------
            // PHASE 2: Nest Flat Panels (No Rotation), on the sheets after the vertical ones
            // ---------------------------------------------------------
            List<PlacedItem> placedFlat = BL_Place_NoRotate(itemsFlat, usableLength, usableWidth, MARGIN, lastVertSheet);

            var allPlaced = new List<PlacedItem>();
            allPlaced.AddRange(placedVert);
            allPlaced.AddRange(placedFlat);

            if (allPlaced.Count == 0)
            {
                return (sheetsBReps, sheetCrvs, textEntityPannels, engraveBreps, brep_and_path);
            }

            // Sheet indices are taken from the placements, so every index up to the highest gets
            // an outline, even one holding no parts.
            int sheetCount = allPlaced.Max(p => p.SheetIndex) + 1;

            // ---------------------------------------------------------
            // PHASE 3: Build sheets, move parts onto them and label them
            // ---------------------------------------------------------
            for (int si = 0; si < sheetCount; si++)
            {
                var sheetPath = new GH_Path(si);

                // Sheets are placed in a row above the original model
                double offsetX = si * (length + MARGIN);
                var sheetOrigin = new Point3d(globalBB.Min.X + offsetX, globalBB.Max.Y + MARGIN, globalBB.Min.Z);
                var sheetPlane = new Plane(sheetOrigin, Vector3d.XAxis, Vector3d.YAxis);
                var sheetRect = new Rectangle3d(sheetPlane, length, width);
                sheetCrvs.Add(sheetRect.ToNurbsCurve(), sheetPath);

                // Vertical panels
                foreach (var placed in placedVert.Where(p => p.SheetIndex == si))
                {
                    var part = placed.Item.Brep.DuplicateBrep();
                    var partBB = part.GetBoundingBox(true);

                    if (placed.Item.Rotated)
                    {
                        // BL_Place has already swapped W and H for rotated items, so the brep
                        // itself must be turned 90 degrees to match. The box is measured again
                        // because the rotation moves its minimum corner.
                        part.Transform(Transform.Rotation(Math.PI / 2.0, Vector3d.ZAxis, partBB.Min));
                        partBB = part.GetBoundingBox(true);
                    }

                    // Moves the part's bounding-box minimum onto the placed spot, offset by the
                    // sheet origin and the edge inset, so the part's own position before the move
                    // has no effect.
                    var move = new Vector3d(
                        sheetOrigin.X + EDGE_MARGIN + placed.X - partBB.Min.X,
                        sheetOrigin.Y + EDGE_MARGIN + placed.Y - partBB.Min.Y,
                        0);
                    part.Transform(Transform.Translation(move));
                    sheetsBReps.Add(part, sheetPath);

                    var placedBB = part.GetBoundingBox(true);
                    // The label sits 12 units above the part's top edge, inside the MARGIN gap to
                    // the part above.
                    var labelPoint = new Point3d(placedBB.Min.X, placedBB.Max.Y + 12.0, placedBB.Min.Z);

                    int[] indices = placed.Item.Path.Indices;
                    // Path {1;2;3} gives "1-23": the second and third indices are joined with no
                    // separator. Shorter paths fall back to the item's running index.
                    string labelText = indices.Length >= 3
                        ? $"{indices[0]}-{indices[1]}{indices[2]}"
                        : $"{indices[0]}-{placed.Item.Index}";

                    var labelEntity = new TextEntity();
                    labelEntity.Plane = new Plane(labelPoint, Vector3d.ZAxis);
                    labelEntity.PlainText = labelText;
                    labelEntity.TextHeight = 7.0;
                    textEntityPannels.Add(labelEntity, sheetPath);

                    // Key is the full path joined by ';' plus the running index, e.g. "0;1-3", so
                    // parts on different paths stay distinct.
                    brep_and_path.Add($"{string.Join(";", placed.Item.Path.Indices)}-{placed.Item.Index}", sheetPath);
                }

                // Flat panels
                foreach (var placed in placedFlat.Where(p => p.SheetIndex == si))
                {
                    var part = placed.Item.Brep.DuplicateBrep();
                    var partBB = part.GetBoundingBox(true);

                    var move = new Vector3d(
                        sheetOrigin.X + EDGE_MARGIN + placed.X - partBB.Min.X,
                        sheetOrigin.Y + EDGE_MARGIN + placed.Y - partBB.Min.Y,
                        0);
                    part.Transform(Transform.Translation(move));
                    // Flat parts go to the engrave output, not to the sheet parts.
                    engraveBreps.Add(part, sheetPath);

                    var placedBB = part.GetBoundingBox(true);
                    var labelPoint = new Point3d(placedBB.Min.X, placedBB.Max.Y + 12.0, placedBB.Min.Z);

                    int[] indices = placed.Item.Path.Indices;
                    string labelText;
                    if (indices.Length >= 3)
                        labelText = $"{indices[0]}-{indices[1]}{indices[2]}";
                    else if (indices.Length == 2)
                        labelText = $"{indices[0]}-{indices[1]}";
                    else
                        labelText = $"{indices[0]}-{placed.Item.Index}";

                    var labelEntity = new TextEntity();
                    labelEntity.Plane = new Plane(labelPoint, Vector3d.ZAxis);
                    labelEntity.PlainText = labelText;
                    labelEntity.TextHeight = 7.0;
                    textEntityPannels.Add(labelEntity, sheetPath);

                    brep_and_path.Add($"{string.Join(";", placed.Item.Path.Indices)}-{placed.Item.Index}", sheetPath);
                }
            }

            return (sheetsBReps, sheetCrvs, textEntityPannels, engraveBreps, brep_and_path);
        }



        /// <summary>
        /// Aling long side of the BReps into the X axis, as the sheet is landscape, this helps managing fabrication time by minimizing rotation of the fabrication head.
        /// </summary>
        /// <param name="b">The BRep to be aligned</param>
        /// <returns></returns>
        internal static Brep AlignBrep(Brep b)
        {
            if (b == null) return b;

            // 1. Get the longest edge to determine orientation
            var longEdge = Curve.JoinCurves(b.DuplicateEdgeCurves(true), Tol())
                .OrderByDescending(c => c.GetLength())
                .FirstOrDefault();

            if (longEdge == null) return b;

            // Analyze the geometry of the longest curve
            Vector3d edgeDir = Vector3d.Unset;
            double maxSegmentLength = -1.0;

            Polyline pl;

            // Priority 1: Analyze the underlying raw points (Ignores Arcs and Splines, respects geometry)
            if (longEdge.TryGetPolyline(out pl) && pl.Count > 1)
            {
                for (int i = 0; i < pl.Count - 1; i++)
                {
                    Vector3d segmentDir = pl[i + 1] - pl[i];

                    if (segmentDir.Length > maxSegmentLength)
                    {
                        maxSegmentLength = segmentDir.Length;
                        edgeDir = segmentDir;
                    }
                }
            }
            else
            {
                // Priority 2: Analyze sub-segments for PolyCurves made of Lines/Arcs mixed together
                foreach (var seg in longEdge.DuplicateSegments())
                {
                    if (seg.IsLinear(Tol()))
                    {
                        double len = seg.GetLength();
                        if (len > maxSegmentLength)
                        {
                            maxSegmentLength = len;
                            edgeDir = seg.PointAtEnd - seg.PointAtStart;
                        }
                    }
                }
            }

            var bb = b.GetBoundingBox(true);
            // Rotating about the center keeps the part near where it was. NestBreps later moves it
            // by its bounding box anyway.
            var pivot = bb.Center;

            // 2. If we found a valid straight segment.
            if (edgeDir.IsValid && maxSegmentLength > Tol())
            {
                // Force to 2D plane
                edgeDir.Z = 0;
                edgeDir.Unitize();

                // Calculate angle to align to X-WorldXY, measured counter-clockwise from the edge
                // to the X axis
                double rad = Vector3d.VectorAngle(edgeDir, Vector3d.XAxis, Plane.WorldXY);

                // Rotate counter-clockwise by that angle
                var aligned = b.DuplicateBrep();
                aligned.Transform(Transform.Rotation(rad, Vector3d.ZAxis, pivot));
                return aligned;
            }

            // 3. Fallback: No straight segments or invalid direction. Find best fit using bruteforce rotation.
            double minArea = double.MaxValue;
            double bestRad = 0;

            // Step 1 degree to save time
            for (int deg = 0; deg < 90; deg++)
            {
                double rad = RhinoMath.ToRadians(deg);

                // rotate on counterclockwise
                var test = b.DuplicateBrep();
                test.Transform(Transform.Rotation(rad, Vector3d.ZAxis, pivot));

                var testBB = test.GetBoundingBox(true);
                double area = (testBB.Max.X - testBB.Min.X) * (testBB.Max.Y - testBB.Min.Y);

                if (area < minArea)
                {
                    minArea = area;
                    bestRad = rad;
                }
            }

            var finalBrep = b.DuplicateBrep();
            finalBrep.Transform(Transform.Rotation(bestRad, Vector3d.ZAxis, pivot));
            return finalBrep;
        }









        // --- Helper Methods ---

        internal static List<PlacedItem> BL_Place(List<SheetItem> items, double length, double width, double margin)
        {
            var placed = new List<PlacedItem>();
            var sheets = new List<List<PlacedItem>>();
            sheets.Add(new List<PlacedItem>());

            var unplaced = new List<SheetItem>();

            foreach (var item in items)
            {
                bool placedItem = false;

                // Logic: Try these 2 specific orientations
                var variants = new[]
                {
                    (W: item.W, H: item.H, Rot: false), // 1. Default
                    (W: item.H, H: item.W, Rot: true)   // 2. Rotated 90 deg
                };

                // Loop through Sheets
                var sheetIndices = Enumerable.Range(0, sheets.Count + 1);

                foreach (var sheetIdx in sheetIndices)
                {
                    if (sheetIdx == sheets.Count)
                    {
                        // A part too big for a sheet either way opens no new sheet.
                        if (!variants.Any(v => v.W <= length && v.H <= width)) break;
                        sheets.Add(new List<PlacedItem>());
                    }

                    foreach (var variant in variants)
                    {
                        double w = variant.W;
                        double h = variant.H;

                        // Optimization: If item is physically bigger than sheet, skip
                        if (w > length || h > width) continue;

                        // Generate Candidates based on existing items in this sheet
                        var candidates = GetCandidatePositions(sheets[sheetIdx], length, width, margin);

                        foreach (var (cx, cy) in candidates)
                        {
                            // Check 1: Within Bounds?
                            if (cx + w > length || cy + h > width) continue;

                            // Check 2: Collision?
                            if (HasOverlap(sheets[sheetIdx], cx, cy, w, h, margin)) continue;

                            // We found a spot!
                            item.Rotated = variant.Rot;
                            // W and H are overwritten with the chosen orientation, so the
                            // candidates and overlap checks that follow use the placed size.
                            item.W = w;
                            item.H = h;

                            var p = new PlacedItem
                            {
                                Item = item,
                                X = cx,
                                Y = cy,
                                SheetIndex = sheetIdx
                            };

                            placed.Add(p);
                            sheets[sheetIdx].Add(p);
                            placedItem = true;
                            break; // Stop trying candidates for this item
                        }

                        if (placedItem) break; // Stop trying rotations for this item
                    }

                    if (placedItem) break; // Stop trying other sheets for this item
                }

                if (!placedItem)
                {
                    unplaced.Add(item);
                }
            }

            // Fallback: Force remaining items to the right side of the last sheet (simple overflow)
            if (unplaced.Count > 0)
            {
                int lastIdx = sheets.Count - 1;
                double overflowX = (sheets[lastIdx].Count > 0)
                    ? sheets[lastIdx].Max(q => q.X + q.Item.W) + margin
                    : 0;

                foreach (var item in unplaced)
                {
                    // Overflow keeps the stored W and H unrotated.
                    item.Rotated = false;
                    var p = new PlacedItem { Item = item, X = overflowX, Y = 0, SheetIndex = lastIdx };
                    placed.Add(p);
                    sheets[lastIdx].Add(p);
                    overflowX += item.W + margin;
                }
            }

            return placed;
        }

        /// <summary>
        /// Bottom-Left-Fill placement WITHOUT rotation.
        /// Ensures flat parts do not rotate and are aligned consistently.
        /// </summary>
        internal static List<PlacedItem> BL_Place_NoRotate(List<SheetItem> items, double length, double width, double margin, int startSheetIndex)
        {
            var placed = new List<PlacedItem>();
            var sheets = new List<List<PlacedItem>>();
            sheets.Add(new List<PlacedItem>());

            var unplaced = new List<SheetItem>();

            foreach (var item in items)
            {
                bool placedItem = false;

                var sheetIndices = Enumerable.Range(0, sheets.Count + 1);
                foreach (var sheetIdx in sheetIndices)
                {
                    if (sheetIdx == sheets.Count)
                        sheets.Add(new List<PlacedItem>());

                    // Optimization: If item doesn't fit dimensions at all, skip immediately
                    if (item.W > length || item.H > width) continue;

                    var candidates = GetCandidatePositions(sheets[sheetIdx], length, width, margin);

                    foreach (var (cx, cy) in candidates)
                    {
                        // Check in-bounds
                        if (cx + item.W > length || cy + item.H > width) continue;

                        // Check collision
                        if (HasOverlap(sheets[sheetIdx], cx, cy, item.W, item.H, margin)) continue;

                        // Found a valid spot
                        item.Rotated = false; // Flat parts never rotate

                        var p = new PlacedItem
                        {
                            Item = item,
                            X = cx,
                            Y = cy,
                            SheetIndex = startSheetIndex + sheetIdx + 1
                        };

                        placed.Add(p);
                        sheets[sheetIdx].Add(p);
                        placedItem = true;
                        break;
                    }

                    if (placedItem) break;
                }

                if (!placedItem)
                {
                    unplaced.Add(item);
                }
            }

            // Fallback: Force remaining items to the right side of the last sheet
            if (unplaced.Count > 0)
            {
                int lastIdx = sheets.Count - 1;
                double overflowX = (sheets[lastIdx].Count > 0)
                    ? sheets[lastIdx].Max(q => q.X + q.Item.W) + margin
                    : 0;

                foreach (var item in unplaced)
                {
                    item.Rotated = false;
                    var p = new PlacedItem { Item = item, X = overflowX, Y = 0, SheetIndex = startSheetIndex + lastIdx + 1 };
                    placed.Add(p);
                    sheets[lastIdx].Add(p);
                    overflowX += item.W + margin;
                }
            }

            return placed;
        }

        /// <summary>
        /// Candidates are the origin plus, for every placed item, the spot right of it and the spot
        /// above it, each one margin away. The sheet size is not used here.
        /// </summary>
        internal static List<(double x, double y)> GetCandidatePositions(List<PlacedItem> placed, double sheetW, double sheetH, double margin)
        {
            var points = new List<(double x, double y)>
            {
                (0.0, 0.0) // Origin
            };

            foreach (var p in placed)
            {
                // Point to the right of the placed item
                points.Add((p.X + p.Item.W + margin, p.Y));
                // Point above the placed item
                points.Add((p.X, p.Y + p.Item.H + margin));
            }

            // Sort: Lowest Y first, then Lowest X
            points.Sort((a, b) =>
            {
                if (Math.Abs(a.y - b.y) > 0.001) return a.y.CompareTo(b.y);
                return a.x.CompareTo(b.x);
            });

            return points;
        }

        internal static bool HasOverlap(List<PlacedItem> placed, double x, double y, double w, double h, double margin)
        {
            // Check standard AABB intersection against all placed items
            foreach (var p in placed)
            {
                // We add margin to the check to enforce spacing between parts
                bool xOverlap = x < p.X + p.Item.W + margin && x + w + margin > p.X;
                bool yOverlap = y < p.Y + p.Item.H + margin && y + h + margin > p.Y;

                if (xOverlap && yOverlap) return true;
            }
            return false;
        }

        // ---------------- GEOMETRY PROCESSING ----------------

        internal static DataTree<GH_ObjectWrapper> ConvertToGH_Wrapper(DataTree<TextEntity> text)
        {
            DataTree<GH_ObjectWrapper> wrappedText = new DataTree<GH_ObjectWrapper>();

            // Iterate through all paths in the input tree
            foreach (var path in text.Paths)
            {
                // Iterate through each text object in the current branch
                foreach (var textEntity in text.Branch(path))
                {
                    // Wrap the TextEntity object
                    GH_ObjectWrapper wrappedObject = new GH_ObjectWrapper(textEntity);

                    // Add the wrap to the corresponding path
                    wrappedText.Add(wrappedObject, path);
                }


            }
            return wrappedText;
        }

        // Used to be "CurvesToText"; create text above the sheet
        internal static DataTree<TextEntity> CreateSheetLabels(DataTree<Curve> sheets, string labelText, double textHeight = 50.0)
        {
            DataTree<TextEntity> allLabels = new DataTree<TextEntity>();

            foreach (var path in sheets.Paths)
            {
                var sheetsInPath = sheets.Branch(path);
                for (int i = 0; i < sheetsInPath.Count; i++)
                {
                    var box = sheetsInPath[i].GetBoundingBox(true);

                    // Position: Above the sheet (Max Y + Height + Padding)
                    var locationPoint = new Point3d(box.Min.X, box.Max.Y + textHeight + 10, 0);

                    var labelEntity = new TextEntity();
                    labelEntity.Plane = new Plane(locationPoint, Vector3d.ZAxis);
                    labelEntity.PlainText = labelText;
                    labelEntity.TextHeight = textHeight;

                    allLabels.Add(labelEntity, path.AppendElement(i));
                }
            }
            return allLabels;
        }

        // Used to be "ApplyCornerFilletProcessor"; offsets the flat breps by tolerance, creates segment after joining all curves to make a surface
        internal static DataTree<Brep> OffsetFlatBreps(DataTree<Brep> breps, double laser_tolerance)
        {
            DataTree<Brep> offsetted = new DataTree<Brep>();
            // Each side of the cut takes half the kerf, e.g. 0.3 gives a 0.15 offset.
            double halfTol = laser_tolerance / 2.0;
            Plane worldXY = Plane.WorldXY;

            foreach (var path in breps.Paths)
            {
                foreach (var brep in breps.Branch(path))
                {
                    var offsetCurves = new List<Curve>();

                    // Access loops directly from the BrepFace
                    foreach (var loop in brep.Faces[0].Loops)
                    {
                        var crv = loop.To3dCurve();
                        if (crv == null) continue;

                        bool isOuter = (loop.LoopType == BrepLoopType.Outer);

                        // Which side a signed offset goes to depends on the curve's direction.
                        // Both sides are therefore tried, and the result is chosen by length.
                        var offPlus = crv.Offset(worldXY, halfTol, Tol(), CurveOffsetCornerStyle.Sharp);
                        var offMinus = crv.Offset(worldXY, -halfTol, Tol(), CurveOffsetCornerStyle.Sharp);

                        var cPlus = (offPlus != null && offPlus.Length > 0) ? offPlus[0] : null;
                        var cMinus = (offMinus != null && offMinus.Length > 0) ? offMinus[0] : null;

                        Curve selectedCurve;
                        // If neither offset succeeds, the loop is kept unchanged.
                        if (cPlus == null && cMinus == null) selectedCurve = crv;
                        else if (cPlus == null) selectedCurve = cMinus;
                        else if (cMinus == null) selectedCurve = cPlus;
                        else
                        {
                            double lenPlus = cPlus.GetLength();
                            double lenMinus = cMinus.GetLength();

                            // Outer loops: expand (bigger length); Inner loops: shrink (smaller length)
                            if (isOuter)
                                selectedCurve = (lenPlus > lenMinus) ? cPlus : cMinus;
                            else
                                selectedCurve = (lenPlus < lenMinus) ? cPlus : cMinus;
                        }
                        offsetCurves.Add(selectedCurve);
                    }

                    var result = Brep.CreatePlanarBreps(offsetCurves, Tol());
                    // If offset fails, fallback to original
                    offsetted.Add(result != null && result.Length > 0 ? result[0] : brep, path);
                }
            }
            return offsetted;
        }

        // Used to be "AddTextToBrep"; creates a text to determine the letter and number position relative to the wall piece
        internal static DataTree<TextEntity> CreateVerticalLabels(DataTree<Brep> input)
        {
            DataTree<TextEntity> allLabels = new DataTree<TextEntity>();
            if (input == null) return allLabels;

            foreach (var path in input.Paths)
            {
                var breps = input.Branch(path);
                for (int i = 0; i < breps.Count; i++)
                {
                    var brep = breps[i];
                    if (brep == null) continue;

                    Point3d centroid;
                    // The centroid is used so the label sits on the part's face.
                    var amp = AreaMassProperties.Compute(brep);

                    if (amp != null)
                    {
                        centroid = amp.Centroid;
                    }
                    else
                    {
                        // Fallback: Use the bounding box center if the area can't be computed
                        var bbox = brep.GetBoundingBox(true);
                        centroid = bbox.Center;
                    }

                    // Numbering restarts at 0 in every branch and uses only the first path index.
                    string labelText = $"{path.Indices[0]}-{i}";
                    var labelEntity = new TextEntity();
                    // The text plane is XZ, so the label stands upright, like the vertical parts.
                    labelEntity.Plane = new Plane(centroid, Vector3d.XAxis, Vector3d.ZAxis);
                    labelEntity.PlainText = labelText;
                    labelEntity.TextHeight = 5;

                    allLabels.Add(labelEntity, path);
                }
            }
            return allLabels;
        }

        // Used to be "ZoomViewToGeometry"; Zooms into the geometry already placed, doesn't add geometry freely on workspace
        internal static void ZoomToBrep(params DataTree<Brep>[] inputs)
        {
            DataTree<Brep> mergedBrep = new DataTree<Brep>();

            foreach (var data in inputs)
            {
                if (data != null)
                {
                    mergedBrep.MergeTree(data);
                }
            }

            // An empty box stays invalid when no brep is found, and the early return skips the
            // zoom.
            var totalBoundingBox = BoundingBox.Empty;

            // Iterate through all branches in the combined tree
            foreach (var path in mergedBrep.Paths)
            {
                foreach (var brep in mergedBrep.Branch(path))
                {
                    if (brep != null)
                    {
                        totalBoundingBox.Union(brep.GetBoundingBox(true));
                    }
                }
            }

            if (!totalBoundingBox.IsValid)
            {
                return;
            }

            // Geometry is in millimeters, so the box is scaled to document units before zooming.
            if (NeedsUnitConversion())
                totalBoundingBox.Transform(ToDocUnits());

            // Every open view is zoomed, not only the active one.
            foreach (var view in RhinoDoc.ActiveDoc.Views)
            {
                view.ActiveViewport.ZoomBoundingBox(totalBoundingBox);
                view.Redraw();
            }
        }
    }
}

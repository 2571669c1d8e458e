/*
 * Sorts polygon corners into right, acute and obtuse by the angle between their two edges, then
 * builds cut curves for each kind of corner and filters the results. IsRightAngle feeds corner
 * tuples, which keep their Grasshopper paths, to the later steps. BaseCut_acute and BaseCut_obtuse
 * merge outer and inner curves and call MadeCutWithPts_info to get index-tagged base cuts.
 * CutLines_acute and CutLines_obtuse then match those base cuts, by branch path and index, against
 * candidates from Cutlines_new. CleanRightCut drops right-corner cuts at points shared with acute
 * or obtuse cuts, and IsElseBrep with ElseBrepCut picks parallel cut pairs lying on outlines that
 * are not four-sided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino.Collections;

namespace CyneDor
{
    internal static partial class SharedMethods
	{
        /// <summary>
        /// Each tuple is read by position as point, vertex index, polyline size and polyline. It
        /// goes to exactly one of the three categories and keeps its input path. The result holds a
        /// plain point tree and a full tuple tree for each category.
        /// </summary>
        internal static ( DataTree<Point3d>, DataTree<Point3d>, DataTree<Point3d>, DataTree<(Point3d, int, int, Polyline)>, DataTree<(Point3d, int, int, Polyline)>, DataTree<(Point3d, int, int, Polyline)>) IsRightAngle
   (DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> input)
		{
			DataTree<Point3d> right = new DataTree<Point3d>();
			DataTree<Point3d> acute = new DataTree<Point3d>();
			DataTree<Point3d> obtuse = new DataTree<Point3d>();
			DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> right_new = new DataTree<(Point3d, int, int, Polyline)>();
			DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> acute_new = new DataTree<(Point3d, int, int, Polyline)>();
			DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> obtuse_new = new DataTree<(Point3d, int, int, Polyline)>();

			for (int i = 0; i < input.BranchCount; i++)
			{
				var path = input.Paths[i];
				foreach (var s in input.Branches[i])
				{
					Point3d pt = s.Item1;
					int iIndex = s.Item2;
					int iPolySize = s.Item3;
					Polyline poly = s.Item4;
				    // 計算前後點索引，處理閉合情況
					int i1 = iIndex == 0 ? iPolySize - 1 : iIndex - 1;
					// With iPolySize 4, index 0 takes neighbours 3 and 1, and index 3 takes
					// neighbours 2 and 0.
					int i2 = iIndex == iPolySize - 1 ? 0 : iIndex + 1;
					// 計算內角
					var v1 = poly[i1] - pt;
					var v2 = poly[i2] - pt;
					v1.Unitize();
					v2.Unitize();

					// VectorAngle returns 0 to 180 degrees between the two edges leaving the corner,
					// whichever way the polygon turns.
					double angle = Rhino.RhinoMath.ToDegrees(Vector3d.VectorAngle(v1, v2)); // 內角
					// The right band includes both ends, 88 to 92 degrees. A corner at 87.9 goes
					// to acute and one at 92.1 goes to obtuse. Because the angle carries no sign,
					// a concave 270-degree corner measures 90 and is classed as right.
					double tol = 2.0; // 角度容許誤差

					if (angle >= 90 - tol && angle <= 90 + tol)
					{
						right.Add(pt, path);
						right_new.Add((pt, iIndex, iPolySize, poly), path);
					}
					else if (angle < 90 - tol)
					{
						acute.Add(pt, path);
						acute_new.Add((pt, iIndex, iPolySize, poly), path);
					}
					else
					{
						obtuse.Add(pt, path);
						obtuse_new.Add((pt, iIndex, iPolySize, poly), path);
					}
				}
			}
			return (right, acute, obtuse, right_new, acute_new, obtuse_new);
		}

		/// <summary>
		/// End points are the closest points that ClosestPtOnPoly returns, each added under its own
		/// path. The candidates from Cutlines_new pass through JudgeCutlines_right, DelDupCrv and
		/// JoinCrv. The joined result is then split and reduced to segments one wall thickness
		/// long.
		/// </summary>
		internal static (DataTree<Point3d>, DataTree<Curve>) CutLines_right(
		DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> StartPt_info, 
		DataTree<Curve> outline,
		DataTree<Brep> srf,
		DataTree<Point3d> StartPt,
		double wall_material_thickness) 
		{
			List<(GH_Path path, Point3d pt, Point3d closestPoint)> closestPoints = ClosestPtOnPoly(StartPt_info, outline);
			DataTree<Point3d> EndPts = new DataTree<Point3d>();

			foreach (var item in closestPoints) // 若 closestPoints 为 List + GH_Path 结构
			{
				EndPts.Add(item.closestPoint, item.path);
			}
			var cutlines_new_input = Cutlines_new(StartPt_info, closestPoints, srf);

			// 2. 正確遍歷樹結構，將 Tuple 轉換為 Curve，保持樹樣式
			DataTree<List<Curve>> cutlines_new = new DataTree<List<Curve>>();

			// 遍歷所有分支（如 {0}, {0;0}, {1} 等）
			foreach (var path in cutlines_new_input.Paths)
			{
				var tupleList = cutlines_new_input.Branch(path);
				// 遍歷分支下的每個 Tuple，轉換為 Curve 並保留原路徑
				foreach (var tuple in tupleList)
				{
					// Each added item is a whole List<Curve>, so this tree holds one list per
					// tuple rather than single curves.
					cutlines_new.Add(tuple.Item2, path); // 關鍵：加到原路徑，不修改樹層級
				}
			}

			// 3. 執行原後續邏輯（適配樹結構，確保 Curve 數據正確）
			DataTree<Curve> joinedCrv = JoinCrv(DelDupCrv(JudgeCutlines_right(cutlines_new, StartPt)));
			var clean_joinedCrv = new DataTree<Curve>();
			foreach (var path in joinedCrv.Paths){
				foreach(var crv in joinedCrv.Branch(path)){
					if(crv!=null){
						//拆分assembled的contour
						Polyline poly;
						if(crv.IsClosed && crv.TryGetPolyline(out poly)){
							// A closed four-sided polyline has 5 points because the first point
							// repeats. Only its first and third sides are kept, which face each
							// other. For p0,p1,p2,p3,p0 the kept lines are p0-p1 and p2-p3.
							if(poly.Count == 5){
								clean_joinedCrv.Add(new Line(poly[0], poly[1]).ToNurbsCurve(), path);
								clean_joinedCrv.Add(new Line(poly[2], poly[3]).ToNurbsCurve(), path);
							}else{
								clean_joinedCrv.Add(crv, path);
							}
						}else{
							clean_joinedCrv.Add(crv, path);
						}
					}
				}
			}
			var allLsAssem = new DataTree<Curve>();
			foreach (var path in clean_joinedCrv.Paths){
				foreach(var crv in clean_joinedCrv.Branch(path)){
					crv.TryGetPolyline(out var poly);
					if(poly!=null){
						for(int i=0; i<poly.SegmentCount; i++){
							var line =  poly.SegmentAt(i);
							// Only segments whose length is within Tol() of
							// wall_material_thickness are kept. With a thickness of 3, a segment
							// of length 3 stays and a side of length 40 is dropped.
							if(Math.Abs(line.Length - wall_material_thickness) < Tol()){
								allLsAssem.Add(line.ToNurbsCurve(), path);
							}
						}
					}
				}
			}
			return (EndPts, allLsAssem);
		}


		/// <summary>
		/// MergeTree adds Out and then In into one tree. EveryPt's second result and the breps from
		/// LineToBrep go with the acute corner tuples into MadeCutWithPts_info. The acute points
		/// are returned unchanged, together with EveryPt's first tree.
		/// </summary>
		internal static (DataTree<(int, Curve)>, DataTree<Point3d>, DataTree<Point3d>) BaseCut_acute
    (
    DataTree<Curve> Out ,
    DataTree<Curve> In ,
    DataTree<Point3d> acute,
	DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> actue_info
    )
		{
			DataTree<Curve> InOut = new DataTree<Curve>();
			InOut.MergeTree(Out);
			InOut.MergeTree(In);
			var pts = EveryPt(InOut);
			DataTree<Point3d> endPtsDataTree = pts.Item1;
			DataTree<Brep> InOutBreps = LineToBrep(InOut);
			var baseCut = MadeCutWithPts_info(actue_info, pts.Item2, InOutBreps);
			return ( baseCut, acute, endPtsDataTree);
		}


		/// <summary>
		/// Each base cut is paired with the candidate whose start tangent points most nearly the
		/// same way. A base cut that finds no candidate is left out of the output entirely.
		/// </summary>
		internal static (DataTree<Point3d> PtList, DataTree<Curve> cutlines) CutLines_acute(
		DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> StartPt_info,
		DataTree<Curve> outline,
		DataTree<Brep> srf,
		DataTree<Point3d> StartPt,
		DataTree<(int, Curve)> baseCut
		)
		{
			List<(GH_Path path, Point3d pt, Point3d closestPoint)> closestPoints = ClosestPtOnPoly(StartPt_info, outline);
			DataTree<Point3d> EndPts = new DataTree<Point3d>();

			foreach (var item in closestPoints) {
				EndPts.Add(item.closestPoint, item.path);
			}
			DataTree<(int, List<Curve>)> cutlines_new_input = Cutlines_new(StartPt_info, closestPoints, srf);

			DataTree<Curve> cutlines_new = new DataTree<Curve>();

			for (int i = 0; i < cutlines_new_input.BranchCount; i++)
			{
				var gh_path = cutlines_new_input.Paths[i];
				foreach ((int, List<Rhino.Geometry.Curve>) thisTuple in cutlines_new_input.Branches[i])
				{
					cutlines_new.AddRange(thisTuple.Item2, gh_path);
				}
			}
			var cutlines = new DataTree<Curve>();
			
			for (int i = 0; i < baseCut.BranchCount; i++)
			{
				GH_Path path = baseCut.Paths[i];
				List<(int idx, Curve crv)> branchBaseCuts = baseCut.Branch(path);

				// Base cuts are matched to candidate branches only by identical path. A path that
				// exists only in baseCut gives no output.
				int cutLinIdx = cutlines_new_input.Paths.IndexOf(path);
				if (cutLinIdx == -1)
					continue;
				var availableCuts = cutlines_new_input.Branches[cutLinIdx];

				foreach (var (baseIdx, baseCrv) in branchBaseCuts)
				{
					// When no tuple has this index, FirstOrDefault returns a default tuple whose
					// list is null, and the next check skips it. Only the first tuple with a given
					// index is used.
					var matchingTanList = availableCuts.FirstOrDefault(t => t.Item1 == baseIdx).Item2;
					if (matchingTanList == null){
						continue;
					}
					Curve bestMatch = null;
					double bestAngle = double.MaxValue;

					foreach (var cand in matchingTanList){
						// Curves shorter than Tol() are left out before tangents are compared. A
						// short base curve therefore never finds a match.
						if(baseCrv.GetLength() < Tol() || cand.GetLength() < Tol()){
							continue;
						}
						// The angle is in radians from 0 to π and depends on direction. With the
						// base along +X, a candidate along +Y scores π/2 and beats a candidate
						// along -X, which scores π.
						double ang = Vector3d.VectorAngle(baseCrv.TangentAtStart, cand.TangentAtStart);
						if (ang < bestAngle){
							bestAngle = ang;
							bestMatch = cand;
						}
					}
					if (bestMatch != null)
					{
						cutlines.Add(baseCrv, path);
						cutlines.Add(bestMatch, path);
						// Removing the candidate changes the list stored in cutlines_new_input. A
						// later base cut with the same index in this branch cannot pick the same
						// curve again.
						matchingTanList.Remove(bestMatch);
					}
				}
			}
			return (EndPts, cutlines);
		}
	


		internal static (DataTree<(int, Curve)>, DataTree<Point3d>, DataTree<Point3d>) BaseCut_obtuse
    (
    DataTree<Curve> Out ,
    DataTree<Curve> In ,
    DataTree<Point3d> obtuse,
	DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> obtuse_info
    )
		{
			DataTree<Curve> InOut = new DataTree<Curve>();
			InOut.MergeTree(Out);
			InOut.MergeTree(In);
			var pts = EveryPt(InOut);
			DataTree<Point3d> endPtsDataTree = pts.Item1;
			DataTree<Brep> InOutBreps = LineToBrep(InOut);
			var baseCut = MadeCutWithPts_info(obtuse_info, pts.Item2, InOutBreps);
			return ( baseCut, obtuse, endPtsDataTree);
		}


		/// <summary>
		/// A base cut with no candidate list under its index is kept on its own. Otherwise the
		/// candidates are filtered, every remaining candidate is output, and the base cut is added
		/// only when it passes the angle test below.
		/// </summary>
		internal static (DataTree<Point3d> PtList, DataTree<Curve> cutlines) CutLines_obtuse(
		DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> StartPt_info,
		DataTree<Curve> outline,
		DataTree<Brep> srf,
		DataTree<Point3d> StartPt,
		DataTree<(int, Curve)> baseCut
		)
		{
			List<(GH_Path path, Point3d pt, Point3d closestPoint)> closestPoints = ClosestPtOnPoly(StartPt_info, outline);
			DataTree<Point3d> EndPts = new DataTree<Point3d>();
			foreach (var item in closestPoints) {
				EndPts.Add(item.closestPoint, item.path);
			}
			DataTree<(int, List<Curve>)> cutlines_new_input = Cutlines_new(StartPt_info, closestPoints, srf);

			DataTree<Curve> cutlines_new = new DataTree<Curve>();

			for (int i = 0; i < cutlines_new_input.BranchCount; i++)
			{
				var gh_path = cutlines_new_input.Paths[i];
				foreach ((int, List<Rhino.Geometry.Curve>) thisTuple in cutlines_new_input.Branches[i])
				{
					cutlines_new.AddRange(thisTuple.Item2, gh_path);
				}
			}

			var cutlines = new DataTree<Curve>();		
			for (int i = 0; i < baseCut.BranchCount; i++)
			{
				GH_Path path = baseCut.Paths[i];
				List<(int idx, Curve crv)> branchBaseCuts = baseCut.Branch(path);

				int cutLinIdx = cutlines_new_input.Paths.IndexOf(path);
				if (cutLinIdx == -1)
					continue;
				var availableCuts = cutlines_new_input.Branches[cutLinIdx];

				foreach (var (baseIdx, baseCrv) in branchBaseCuts)
				{
					var matchingTanList = availableCuts.FirstOrDefault(t => t.Item1 == baseIdx).Item2;
					if (matchingTanList == null){
						cutlines.Add(baseCrv, path);
						continue;
					}
					// 過濾掉同一根棒子（角度 ≈90°）
					var filteredCandidates = new List<Curve>();
					foreach (var cand in matchingTanList)
					{
						if(baseCrv.GetLength() < Tol() || cand.GetLength() < Tol()){
							continue;
						}
						double angle = Vector3d.VectorAngle(baseCrv.TangentAtStart, cand.TangentAtStart);
						// Tol() is compared against radians here, so only candidates almost
						// exactly π/2 from the base are dropped.
						if (Math.Abs(angle - Math.PI/2) < Tol()) continue; // 跳過垂直方向
						filteredCandidates.Add(cand);
					}

					// 比較下鈍角最大
					bool baseCrvIsBest = true;
					// With fewer than two candidates the base cut is always kept. Otherwise the
					// widest angle between any two candidates sets the limit. For example,
					// candidates at 0° and 60° give a limit of 60°. A base cut at 150° from one of
					// them exceeds that limit and is dropped.
					if (filteredCandidates.Count >= 2)
					{
						double maxSharpAngle = 0;
						for (int j = 0; j < filteredCandidates.Count; j++)
						{
							for (int k = j + 1; k < filteredCandidates.Count; k++)
							{
								double ang = Vector3d.VectorAngle(filteredCandidates[j].TangentAtStart,
									filteredCandidates[k].TangentAtStart);
								if (ang > maxSharpAngle) maxSharpAngle = ang;
							}
						}
						foreach (var cand in filteredCandidates)
						{
							if (Vector3d.VectorAngle(baseCrv.TangentAtStart, cand.TangentAtStart) > maxSharpAngle)
							{
								baseCrvIsBest = false;
								break;
							}
						}
					}

					foreach (var boundaryCrv in filteredCandidates){
						cutlines.Add(boundaryCrv, path);
					}
					if (baseCrvIsBest) cutlines.Add(baseCrv, path);
				}
			}
			return (EndPts, cutlines);
		}
	

		
		/// <summary>
		/// Nothing here matches against base cuts. Only the first curve of each candidate list is
		/// kept, and null or empty lists add nothing.
		/// </summary>
		internal static (DataTree<Point3d> PtList, DataTree<Curve> cutlines) CutLines_obtuse_buildings(
		DataTree<(Point3d pt, int iIndex, int iPolySize, Polyline poly)> StartPt_info,
		DataTree<Curve> outline,
		DataTree<Brep> srf,
		DataTree<Point3d> StartPt
		)
		{
			List<(GH_Path path, Point3d pt, Point3d closestPoint)> closestPoints = ClosestPtOnPoly(StartPt_info, outline);
			DataTree<Point3d> EndPts = new DataTree<Point3d>();
			foreach (var item in closestPoints) {
				EndPts.Add(item.closestPoint, item.path);
			}
			DataTree<(int, List<Curve>)> cutlines_new_input = Cutlines_new(StartPt_info, closestPoints, srf);

			var cutlines = new DataTree<Curve>();
			for (int i = 0; i < cutlines_new_input.BranchCount; i++){
				GH_Path path = cutlines_new_input.Paths[i];
				foreach ((int,  List<Curve>) thisTuple in cutlines_new_input.Branches[i])
				{
					if (thisTuple.Item2 == null || thisTuple.Item2.Count == 0)
						continue; 

					cutlines.Add(thisTuple.Item2[0], path);
				}
			}
			return (EndPts, cutlines);
		}


		/// <summary>
		/// A right-corner cut is dropped when its start or end lies within Tol() of a right point
		/// and that same point also lies within Tol() of an end of any acute or obtuse cut in the
		/// same path. All other right cuts pass through.
		/// </summary>
		internal static DataTree<Curve> CleanRightCut(
		DataTree<Point3d> right,
		DataTree<Curve> cut_right,
		DataTree<Curve> acuteCut,
		DataTree<Curve> obtuseCut
		)
		{
			var dataOut = new DataTree<Curve>();
			var mergedTree = new DataTree<Curve>();
			mergedTree.MergeTree(acuteCut);
			mergedTree.MergeTree(obtuseCut);
			foreach (var path in cut_right.Paths)
			{
				List<Point3d> rightPts = right.Branch(path);
				List<Curve> avoid = mergedTree.Branch(path);

				// When either branch lookup gives null, every curve in this branch of cut_right
				// passes through unchanged.
				if (rightPts == null || avoid == null)
				{
					foreach (var crv in cut_right.Branch(path))
						dataOut.Add(crv, path);
					continue;
				}
				double tol = Tol();

				foreach (var rawCrv in cut_right.Branch(path))
				{
					Point3d s = rawCrv.PointAtStart;
					Point3d e = rawCrv.PointAtEnd;
					bool foundMatch = false;
					foreach (var rp in rightPts)
					{
						if (s.DistanceTo(rp) < tol || e.DistanceTo(rp) < tol)
						{
							foreach (var acr in avoid)
							{
								Point3d sA = acr.PointAtStart;
								Point3d eA = acr.PointAtEnd;
								if (sA.DistanceTo(rp) < tol || eA.DistanceTo(rp) < tol)
								{
									foundMatch = true;
									break;
								}
							}
							if (foundMatch) break;
						}
					}
					if (!foundMatch)
					{
						dataOut.Add(rawCrv, path);
					}
				}
			}
			return dataOut;
		}




		/// <summary>
		/// Curves from BrepToLine are kept when they are not polylines. Polylines are kept when
		/// their point count is neither 4 nor 5 and IsSquareLike gives a null simplified curve. A
		/// polyline with 4 or 5 points is never kept.
		/// </summary>
		internal static DataTree<Curve> IsElseBrep(DataTree<Brep> input){
			DataTree<Curve> elseBrep_crv = new DataTree<Curve>();
			DataTree<Curve> input_crv = BrepToLine(input);
			foreach (var path in input_crv.Paths) {
				foreach (var crv in input_crv.Branch(path)) {
					if(!crv.TryGetPolyline(out Polyline poly)){
						elseBrep_crv.Add(crv, path);
					}else{
						if (poly.Count != 4 && poly.Count != 5) {
							IsSquareLike(poly, out Curve simplified);
							if (simplified == null){
								elseBrep_crv.Add(crv, path);
							}
						}
					}
				}
			}
			return (elseBrep_crv);
		}



		/// <summary>
		/// For each branch from UpperBranch, the cuts are looked up at the parent path, the same
		/// path without its last index. For example, {0;2} looks up {0}. Branches whose parent is
		/// missing from cutlines_new are skipped.
		/// </summary>
		internal static (DataTree<Curve> filteredCuts, DataTree<int> remapMap) ElseBrepCut(
			DataTree<Curve> elseBrep_crv,
			DataTree<Curve> cutlines_new)
		{
			var elseBrepCut = new DataTree<Curve>();
			var ElsebrepMapMixed = new DataTree<int>();
			var mergedElseBrep = UpperBranch(elseBrep_crv);

			foreach (var path in mergedElseBrep.Paths)	// {0} {1} {2}  Elsebrep
			{
				var curves = mergedElseBrep.Branch(path);	// 取得對應列表
				var parentPath = new GH_Path(path.Indices.Take(path.Indices.Length - 1).ToArray());
				if (!cutlines_new.PathExists(parentPath))
					continue;	//找cutlines

				var cutsList = cutlines_new.Branch(parentPath);

				foreach (var elseCurve in curves)		//從Elsebrep取出Curve進行處裡
				{
					if(elseCurve == null)
						continue;
					var matches = new List<Curve>();
					var matchIndices = new List<int>();

					for(int i = 0; i < cutsList.Count; i++)
					{
						var cut = cutsList[i];
						if(cut == null)
							continue;
						
						elseCurve.ClosestPoint(cut.PointAtStart, out double t0);
						elseCurve.ClosestPoint(cut.PointAt(cut.Domain.Mid), out double t1);
						elseCurve.ClosestPoint(cut.PointAtEnd, out double t2);

						double distElse0 = cut.PointAtStart.DistanceTo(elseCurve.PointAt(t0));
						double distElse1 = cut.PointAt(cut.Domain.Mid).DistanceTo(elseCurve.PointAt(t1));
						double distElse2 = cut.PointAtEnd.DistanceTo(elseCurve.PointAt(t2));
						// A cut counts as lying on the outline only when its start, middle and end
						// are all within Tol() of the curve. Touching the curve at one end is not
						// enough.
						if(distElse0 <= Tol() && distElse1 <= Tol() && distElse2 <= Tol()){
							matches.Add(cut);
							matchIndices.Add(i);
						}
					}

					//只留下平行的線
					if(matches.Count >= 2)
					{
						var parallelPairs = new List<(int, int)>();
						for(int i = 0; i < matches.Count; i++){
							for(int j = i + 1; j < matches.Count; j++){
								var dir1 = matches[i].PointAtEnd - matches[i].PointAtStart;
								var dir2 = matches[j].PointAtEnd - matches[j].PointAtStart;
								dir1.Unitize();
								dir2.Unitize();
								// Pairs whose directions are not parallel within Tol() are
								// skipped. Opposite directions such as (1,0,0) and (-1,0,0) give
								// an absolute dot product of 1 and still count as parallel.
								if(Math.Abs(Vector3d.Multiply(dir1,dir2)) < 1-Tol()){
									continue;
								}
								var mid =matches[i].PointAt(matches[i].Domain.Mid);
								var vec = matches[j].PointAt(matches[j].Domain.Mid) - mid;
								vec.Unitize();

								// The pair is kept only when the line joining their midpoints is
								// nearly perpendicular to their direction. Two X-direction lines
								// at y=0 and y=3 with aligned midpoints give a dot product of 0
								// and are kept. Two collinear lines give a dot product of 1 and
								// are rejected.
								if(!(Math.Abs(Vector3d.Multiply(dir1, vec)) > Tol())){
									parallelPairs.Add((i, j));
								}
								
							}
						}

						//只留下平行的線
						for(int k = 0; k < parallelPairs.Count; k++)
						{
							// k starts again at 0 for each outline curve, so pairs from different
							// outline curves in the same branch share the sub-paths path;0, path;1
							// and so on.
							var gp = path.AppendElement(k);
							var (m1, m2) = parallelPairs[k];
							elseBrepCut.Add(matches[m1], gp);
							elseBrepCut.Add(matches[m2], gp);
							// The map is flat under the unextended path. It gets two entries per
							// pair, in pair order, and these are indices into the parent path's
							// cut list.
							ElsebrepMapMixed.Add(matchIndices[m1], path);
							ElsebrepMapMixed.Add(matchIndices[m2], path);
						}
					}
				}
			}
			return (elseBrepCut, ElsebrepMapMixed);
		}	


	}
}

/*
 * Assigns fire-hydrant branch pipes to entry points along a wall and routes each one, then spaces
 * the finished routes apart. ChangePosition swaps the pipes held by two route units and reroutes
 * both against a shared obstacle map. It grows the caller's obstacle curves, map and pipePoints
 * records as it goes. RealRout builds one route unit per entry point, routes them one after
 * another against a shared map, draws the result and passes the list to DealRouts. DealRouts runs
 * MoveLines on every route, then pushes parallel segments apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Algorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
	public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
	{
		#region 换位置
		/// <summary>
		/// Swaps pipes between units i and j and reroutes both. Each unit keeps its own EnterPoint.
		/// It tries routing i first, then j against i's obstacles. If that fails, it routes j
		/// first, then i. Returns true only when both orders fail. On success it replaces both
		/// units in newUnitRoutClasses, adds their obstacle bounds to initialCurves and
		/// initialMapDataInfo, and records the point pairing in pipePoints.
		/// </summary>
		public bool ChangePosition(ref UnitRoutClass unitRoutClassi, ref UnitRoutClass unitRoutClassj, Wall wall, ref List<Curve> initialCurves, ref MapDataInfo initialMapDataInfo, ref List<UnitRoutClass> newUnitRoutClasses, ref Dictionary<string, List<XYZ>> pipePoints)
		{
			bool hasInfiniteLoop = false;

			var line = wall.GetCurve().GetLine();
			var dirNormal = line.Direction.GetNormal();

			// Snapshots are taken before the swap, because unitRoutClassi is overwritten next and
			// j must receive i's old pipes.
			var unitRoutClassiCopy = GetUnitRout(unitRoutClassi);
			var unitRoutClassjCopy = GetUnitRout(unitRoutClassj);

			unitRoutClassi.Pipe1 = unitRoutClassj.Pipe1;
			unitRoutClassi.Pipe2 = unitRoutClassj.Pipe2;
			unitRoutClassi.Pipe1Point = unitRoutClassj.Pipe1Point;
			unitRoutClassi.Pipe2Point = unitRoutClassj.Pipe2Point;

			unitRoutClassj.Pipe1 = unitRoutClassiCopy.Pipe1;
			unitRoutClassj.Pipe2 = unitRoutClassiCopy.Pipe2;
			unitRoutClassj.Pipe1Point = unitRoutClassiCopy.Pipe1Point;
			unitRoutClassj.Pipe2Point = unitRoutClassiCopy.Pipe2Point;
			// j's old route and grid no longer match its new pipe, so they are cleared. i's stale
			// values are replaced on every return path except the two-failure exit.
			unitRoutClassj.RoutCompareClass = null;
			unitRoutClassj.LinesGrids = null;


			RoutCompareClass compareClassi, compareClassjWithk;

			// The returned class supplies the lines used as obstacles, while the out class is what
			// gets stored on the unit as its RoutCompareClass.
			compareClassi = GetRoutCompareClass1(unitRoutClassi.EnterPoint, unitRoutClassi.Pipe1Point, initialMapDataInfo, wall,
				line, dirNormal, out compareClassjWithk);

			List<Curve> obstacleBoundsi =
				SafePath.SetObstacleBounds(compareClassi.lines, routClass.minClearWidth);

			List<Curve> obstacleBoundsiWithk = new List<Curve>();

			obstacleBoundsiWithk.AddRange(obstacleBoundsi);
			obstacleBoundsiWithk.AddRange(initialCurves);


			// The map for routing j is the initial map plus i's widened path (minClearWidth) plus
			// the existing curves, so j must avoid i.
			MapDataInfo mapDataInfoWithi = SafePath.SetMapData(initialMapDataInfo, obstacleBoundsiWithk, false);

			RoutCompareClass compareClassj, compareClassjWouldi;

			compareClassj = GetRoutCompareClass1(unitRoutClassj.EnterPoint, unitRoutClassj.Pipe1Point, mapDataInfoWithi, wall,
				line, dirNormal, out compareClassjWouldi);

			// -1 means no conflict; the count is only taken when j found a route.
			int fightCountjWithk = -1;
			if (compareClassjWouldi.lines.Count != 0)
				fightCountjWithk = FightCount(compareClassjWouldi.lines, compareClassjWithk.lines);


			// fightCountj 表示 交换两根管线后 unitRoutClassItrm 的走向 与 unitRoutClassj 走向的交叉重复部分数目
			if (compareClassj.lines.Count == 0 || fightCountjWithk != -1)
			{
				// Fallback: j is routed first on the untouched initial map. From here on, the
				// caller's initialCurves and initialMapDataInfo are changed even if this path
				// later fails.
				RoutCompareClass compareClassjNoi;
				compareClassj = GetRoutCompareClass1(unitRoutClassj.EnterPoint, unitRoutClassj.Pipe1Point, initialMapDataInfo, wall,
					line, dirNormal, out compareClassjNoi);

				var obstacleBoundsj = SafePath.SetObstacleBounds(compareClassj.lines, routClass.minClearWidth);
				//围墙 所走路径 +  unitRoutClassj所走路径
				initialCurves.AddRange(obstacleBoundsj);
				initialMapDataInfo = SafePath.SetMapData(initialMapDataInfo, initialCurves, false);

				RoutCompareClass compareClassiWitnj;

				compareClassi = GetRoutCompareClass1(unitRoutClassi.EnterPoint, unitRoutClassi.Pipe1Point, initialMapDataInfo, wall,
					line, dirNormal, out compareClassiWitnj);

				// Same test as for j, now checking i's route against j's route from this fallback.
				int fightCountiWouldh = -1;
				if (compareClassi.lines.Count != 0)
					fightCountiWouldh = FightCount(compareClassiWitnj.lines, compareClassjNoi.lines);

				// Both orders failed. The user is told (the message says "infinite loop, contact
				// the developer") and the method returns true with the units half-updated.
				if (compareClassi.lines.Count == 0 || fightCountiWouldh != -1)
				{
					userMessage.AddLine("死循环,请联系开发人员");
					hasInfiniteLoop = true;
					return hasInfiniteLoop;
				}


				// Drops every entry whose Pipe1 is either swapped pipe. Resetting i to -1 restarts
				// the scan from 0 after each removal, so adjacent or repeated matches are all
				// removed.
				for (int i = 0; i < newUnitRoutClasses.Count; i++)
				{
					if (newUnitRoutClasses[i].Pipe1.Id == unitRoutClassiCopy.Pipe1.Id || newUnitRoutClasses[i].Pipe1.Id == unitRoutClassjCopy.Pipe1.Id)
					{
						newUnitRoutClasses.RemoveAt(i);
						i = -1;
					}
				}

				obstacleBoundsi =
				SafePath.SetObstacleBounds(compareClassi.lines, routClass.minClearWidth);

				// In this order j was routed first, so j is appended before i.
				unitRoutClassi.RoutCompareClass = compareClassiWitnj;
				unitRoutClassi.LinesGrids = obstacleBoundsi;

				unitRoutClassj.RoutCompareClass = compareClassjNoi;
				unitRoutClassj.LinesGrids = obstacleBoundsj;
				newUnitRoutClasses.Add(unitRoutClassj);
				newUnitRoutClasses.Add(unitRoutClassi);

				initialCurves.AddRange(obstacleBoundsi);
				initialMapDataInfo = SafePath.SetMapData(initialMapDataInfo, initialCurves, false);


				// Keys are the string form of the point, so an entry is found again only when the
				// point prints the same. The point of the first-routed unit (j here) maps to the
				// list of points routed after it.
				if (pipePoints.ContainsKey(unitRoutClassj.Pipe1Point.ToString()))
				{
					pipePoints[unitRoutClassj.Pipe1Point.ToString()].Add(unitRoutClassi.Pipe1Point);
				}
				else
				{
					List<XYZ> unitRoutClassi_Pipe1Points = new List<XYZ>();
					unitRoutClassi_Pipe1Points.Add(unitRoutClassi.Pipe1Point);
					pipePoints.Add(unitRoutClassj.Pipe1Point.ToString(), unitRoutClassi_Pipe1Points);
				}
				return hasInfiniteLoop;
			}

			// Primary order succeeded: the same removal as in the fallback, with i added before j.
			for (int i = 0; i < newUnitRoutClasses.Count; i++)
			{
				if (newUnitRoutClasses[i].Pipe1.Id == unitRoutClassiCopy.Pipe1.Id || newUnitRoutClasses[i].Pipe1.Id == unitRoutClassjCopy.Pipe1.Id)
				{
					newUnitRoutClasses.RemoveAt(i);
					i = -1;
				}
			}

			unitRoutClassi.RoutCompareClass = compareClassjWithk;
			unitRoutClassi.LinesGrids = obstacleBoundsi;

			var obstacleBoundsj0 =
			SafePath.SetObstacleBounds(compareClassj.lines, routClass.minClearWidth);

			unitRoutClassj.RoutCompareClass = compareClassjWouldi;
			unitRoutClassj.LinesGrids = obstacleBoundsj0;
			newUnitRoutClasses.Add(unitRoutClassi);
			newUnitRoutClasses.Add(unitRoutClassj);

			//围墙 所走路径 +  unitRoutClassj所走路径
			obstacleBoundsiWithk.AddRange(obstacleBoundsj0);
			// obstacleBoundsiWithk now holds i's bounds, the old curves and j's bounds. The caller
			// gets a copy, so appending to it later does not change that local list.
			initialCurves = obstacleBoundsiWithk.CopyCurves<Curve>();
			initialMapDataInfo = SafePath.SetMapData(mapDataInfoWithi, obstacleBoundsiWithk, false);

			if (pipePoints.ContainsKey(unitRoutClassi.Pipe1Point.ToString()))
			{
				pipePoints[unitRoutClassi.Pipe1Point.ToString()].Add(unitRoutClassj.Pipe1Point);
			}
			else
			{
				List<XYZ> unitRoutClassj_Pipe1Points = new List<XYZ>();
				unitRoutClassj_Pipe1Points.Add(unitRoutClassj.Pipe1Point);
				pipePoints.Add(unitRoutClassi.Pipe1Point.ToString(), unitRoutClassj_Pipe1Points);
			}

			return hasInfiniteLoop;
		}
		#endregion

		/// <summary>
		/// Field-by-field copy into a new object, so later reassignments on the source unit do not
		/// reach the copy. RoutCompareClass and LinesGrids still refer to the same objects.
		/// </summary>
		public UnitRoutClass GetUnitRout(UnitRoutClass unitRoutClass)
		{
			UnitRoutClass unitRoutClass1 = new UnitRoutClass();
			unitRoutClass1.Pipe1 = unitRoutClass.Pipe1;
			unitRoutClass1.Pipe2 = unitRoutClass.Pipe2;
			unitRoutClass1.Pipe1Point = unitRoutClass.Pipe1Point;
			unitRoutClass1.Pipe2Point = unitRoutClass.Pipe2Point;
			unitRoutClass1.EnterPoint = unitRoutClass.EnterPoint;
			unitRoutClass1.RoutCompareClass = unitRoutClass.RoutCompareClass;
			unitRoutClass1.LinesGrids = unitRoutClass.LinesGrids;
			return unitRoutClass1;
		}

		/// <summary>
		/// 平行线往远处移
		/// </summary>
		/// <param name="lines"> curvesxx</param>
		/// <param name="curves"></param>
		/// <returns></returns>
		public List<Line> MoveLines(List<Line> lines, List<Line> curves)
		{
			// Works on a copy so the caller's list is untouched. Any exception is shown to the
			// user and the lines processed so far are returned.
			var returnLines = lines.CopyCurves<Line>();
			try
			{
				for (int index = 0; index < returnLines.Count; index++)
				{
					var line0 = returnLines[index];

					// Removes a segment shorter than 200 mm by shifting a neighbour over it.
					// Example: A runs 3 ft along +X, B runs 0.5 ft along +Y and C runs along +X. C
					// is moved 0.5 ft along −Y so it starts at A's end. The segment after C is
					// rebuilt to start at C's new end, and then B is removed.
					if (line0.Length < JtUnitConversion.MmToFoot(200))
					{
						Line line10, line11;
						// If there is no next segment, two dialogs are shown. The read on the next
						// line then throws into the outer catch, which ends the pass.
						try
						{
							line10 = returnLines[index + 1];
						}
						catch (Exception)
						{
							TaskDialog.Show("1", "\n" + index.ToString());
							TaskDialog.Show("1", "returnLines.Count\n" + returnLines.Count.ToString());
						}
						line11 = returnLines[index + 1];

						// The shifted copy is used only if it crosses none of the given curves.
						var line2 = line11.Move(line0.Direction.Negate(), line0.Length);
						var intersePoints = line2.GetLineIntersePoints(curves);
						if (intersePoints.Count == 0)

						{
							returnLines[index + 1] = line11.Move(line0.Direction.Negate(), line0.Length);

							// The last segment has no follower to reconnect.
							if (index + 1 != returnLines.Count - 1)
							{
								returnLines[index + 2] =
								Line.CreateBound(returnLines[index + 1].GetEndPoint(1), returnLines[index + 2].GetEndPoint(1));

							}
						}
						else
						{
							// Otherwise the previous segment is moved forward by the short length
							// and drawn as a curve in the document. For index 0 there is no
							// previous segment, and the outer catch ends the pass.
							var lineIndex1 = returnLines[index - 1];
							returnLines[index - 1] = lineIndex1.Move(line0.Direction, line0.Length); YjBaseCommand.Doc.CreateCurveByLines(returnLines[index - 1]);
						}

						// After a removal, setting index to -1 restarts the loop at 0. The scan
						// repeats until no segment under 200 mm is left.
						returnLines.RemoveAt(index);
						index = -1;
					}

				}

			}
			catch (Exception exception)
			{
				exception.ShowExceptionMessage();
			}

			return returnLines;
		}
		/// <summary>
		/// 调整拓展方向
		/// </summary>
		/// <param name="newUnitRoutClasses"></param>
		/// <param name="wall"></param>
		public void DealRouts(ref List<UnitRoutClass> newUnitRoutClasses, Wall wall)
		{
			// Each route is first cleaned by MoveLines against routClass.noxhsPipeLines, then sent
			// through a curve round-trip with HandleCurves.
			foreach (var item in newUnitRoutClasses)
			{
				var movedLines = MoveLines(item.RoutCompareClass.lines, routClass.noxhsPipeLines);
				var lines = WaterLine.GetCurvesByLines(movedLines);
				lines.HandleCurves();
				item.RoutCompareClass.lines = WaterLine.GetLinesByCurves(lines);

			}


			// Maps each unit to the segments that run too close to the previous unit's route. The
			// later loop reads entries by position to pair unit i with unit i-1.
			var test = new Dictionary<UnitRoutClass, List<LineDirClass>>();
			#region 和前面的管线方向相同且距离不远的两根管线需要单独处理
			//1.两根管线需要在同一个方向
			//2.在interRoutCompareClass 中距离很近

			for (int i = 0; i < newUnitRoutClasses.Count; i++)
			{

				if (i == 0)
				{
					test.Add(newUnitRoutClasses[i], null);

					Line wallLine = wall.GetCurve().GetLine();


					//在第一个判断是否合理
					var unit0 = test.First().Key;
					var tar0 = unit0.RoutCompareClass.lines;

					// The first unit is checked against the wall, not a previous route. Only its
					// second segment is measured.
					if (tar0.Count != 1)
					{
						//将管线向外移动 墙厚度 / 2
						var line01 = tar0[1];
						var moveDis = wallLine.GetDistance(line01);
						// Example: for a wall 200 mm thick, the required distance is 200 + 100 =
						// 300 mm. A segment 120 mm from the wall line is pushed 180 mm further
						// out.
						var standardDis = JtUnitConversion.MmToFoot(200) + wall.Width / 2;

						if (moveDis < standardDis)
						{
							var moveVec = wallLine.ToLineVector(line01);

							var moveBasicDis = standardDis - moveDis;
							tar0[1] = line01.Move(moveVec, moveBasicDis);

							// The neighbours are rebuilt so the polyline stays joined at the moved
							// segment's ends.
							tar0[0] = Line.CreateBound(tar0[0].GetEndPoint(0), tar0[1].GetEndPoint(0));

							if (tar0.Count > 2)
							{
								tar0[2] = Line.CreateBound(tar0[1].GetEndPoint(1), tar0[2].GetEndPoint(1));

							}

							test.First().Key.RoutCompareClass.lines = tar0;
						}
					}


					continue;
				}
				var lineDirs = new List<LineDirClass>();

				//判断当前管线与前一根管线的距离
				var lastUnitTar = newUnitRoutClasses[i - 1].RoutCompareClass.lines;
				// Each segment of the current route is compared with each segment of the previous
				// one. Only parallel segments that overlap and are under 195 mm apart are
				// recorded, together with the direction from the previous line to the current one.
				for (int k = 0; k < newUnitRoutClasses[i].RoutCompareClass.lines.Count; k++)
				{
					var curLine = newUnitRoutClasses[i].RoutCompareClass.lines[k];

					for (int r = 0; r < lastUnitTar.Count; r++)
					{
						var lastLine = lastUnitTar[r];

						if (curLine.IsParallel(lastLine))
						{

							var item = WaterLine.GetOverlappingLine2(curLine, lastLine);
							if (item != null)
							{
								var distance = curLine.GetDistance(lastLine);
								if (distance < JtUnitConversion.MmToFoot(195))
								{
									var lineDir = new LineDirClass(k, r, lastLine.ToLineVector(curLine), distance);
									lineDirs.Add(lineDir);
								}
							}

						}
					}


				}

				test.Add(newUnitRoutClasses[i], lineDirs);

			}


			// The previous route's lines are read after it has been adjusted itself, so each route
			// is spaced against the already-moved one before it.
			for (int i = 0; i < test.Count; i++)
			{
				if (i == 0)
					continue;
				var item = test.ElementAt(i);

				var tarUnit = test.ElementAt(i - 1).Key.RoutCompareClass.lines;
				var curUnit = item.Key.RoutCompareClass.lines;

				foreach (var dir in item.Value)
				{
					var curLine = curUnit[dir.CurLineIndex];
					var tarLine = tarUnit[dir.BaseLineIndex];

					// The direction is measured again, because an earlier move in this loop may
					// have put the line on the other side.
					var curLineVec = tarLine.ToLineVector(curLine);
					double moveDis = 0.0;
					if (curLineVec.IsEqual(dir.MoveDir, coefficient: 0.001))
					{
						// Same side: the gap grows to 200 mm. Example: a recorded gap of 120 mm
						// moves the line by 80 mm.
						moveDis = JtUnitConversion.MmToFoot(200) - dir.MoveDis;
					}
					else
					{
						// Line has crossed over: it is moved the current gap plus 200 mm in the
						// recorded direction.
						moveDis = tarLine.GetDistance(curLine) + JtUnitConversion.MmToFoot(200);
					}


					curUnit[dir.CurLineIndex] = curLine.Move(dir.MoveDir, moveDis);

					// Reconnects the previous and next segments to the moved one. The previous
					// segment is always rebuilt, which needs a segment before CurLineIndex.
					curUnit[dir.CurLineIndex - 1] = Line.CreateBound(curUnit[dir.CurLineIndex - 1].GetEndPoint(0), curUnit[dir.CurLineIndex].GetEndPoint(0));

					if (dir.CurLineIndex != curUnit.Count - 1)
					{
						curUnit[dir.CurLineIndex + 1] = Line.CreateBound(curUnit[dir.CurLineIndex].GetEndPoint(1), curUnit[dir.CurLineIndex + 1].GetEndPoint(1));

					}
				}

				item.Key.RoutCompareClass.lines = curUnit;
			}

			#endregion

			// The caller's list is rebuilt from the dictionary keys in the order they were added.
			newUnitRoutClasses.Clear();
			foreach (var item in test)
			{
				newUnitRoutClasses.Add(item.Key);
			}


		}

		/// <summary>
		/// Linear search with a 0.001 tolerance. Returns the first matching index, or -1 if none
		/// matches.
		/// </summary>
		public int GetPointIndex(XYZ basePoint, List<XYZ> getPoints)
		{
			int index = -1;

			for (int i = 0; i < getPoints.Count; i++)
			{

				if (basePoint.IsEqual(getPoints[i], coefficient: 0.001))
				{
					index = i;
					break;
				}
			}

			return index;
		}

		/// <summary>
		/// Builds the final route units. newUnitRoutClasses must not be empty. realEnterPoints and
		/// realEnterPoints2 are parallel lists: the same index picks a point in each.
		/// </summary>
		public List<UnitRoutClass> RealRout(Wall wall, List<Pipe> getPipes, List<XYZ> realEnterPoints, List<XYZ> realEnterPoints2, List<UnitRoutClass> newUnitRoutClasses, XYZ enterWaterPoint, List<Curve> evaluationCurves, int minClearWidth)
		{
			var line = wall.GetCurve().GetLine();

			List<XYZ> RealEnterPoints = new List<XYZ>();
			List<XYZ> RealEnterPoints2 = new List<XYZ>();
			// If the first unit does not start at enterWaterPoint, both point lists are used in
			// reverse. Otherwise the caller's lists are used directly.
			if (newUnitRoutClasses[0].EnterPoint.IsEqual(enterWaterPoint, coefficient: 0.001))
			{
				RealEnterPoints = realEnterPoints;
				RealEnterPoints2 = realEnterPoints2;
			}
			else
			{
				for (int i = realEnterPoints.Count - 1; i >= 0; i--)
				{
					RealEnterPoints.Add(realEnterPoints[i]);
				}
				for (int i = realEnterPoints2.Count - 1; i >= 0; i--)
				{
					RealEnterPoints2.Add(realEnterPoints2[i]);
				}
			}

			List<UnitRoutClass> interRoutCompareClass = new List<UnitRoutClass>();

			#region 去掉与主管线汇集的支管线

			// Only units that carry a second pipe are routed separately here.
			foreach (var item in newUnitRoutClasses)
			{

				if (item.Pipe2 != null)
				{
					interRoutCompareClass.Add(item);
				}
			}

			#endregion

			#region 用户处理
			Dictionary<UnitRoutClass, List<UnitRoutClass>> RealEnterPointsOfUnitRouts2 =
				new Dictionary<UnitRoutClass, List<UnitRoutClass>>();
			foreach (var item in interRoutCompareClass)
			{
				var mapDataInfoUser = routClass.pointGroups1.CopyMapData();
				var curvesUser = evaluationCurves.CopyCurves<Curve>();
				var mapDataInfoUser1 = routClass.pointGroups1.CopyMapData();
				var curvesUser1 = evaluationCurves.CopyCurves<Curve>();
				var unitRoutClasses = new List<UnitRoutClass>();
				// The two pipes are routed against fresh copies of the map and the evaluation
				// curves. They use the first two entry points as given, not the reordered ones.
				unitRoutClasses.Add(new UnitRoutClass(item.Pipe1, item.Pipe1Point, realEnterPoints[0]));
				unitRoutClasses.Add(new UnitRoutClass(item.Pipe2, item.Pipe2Point, realEnterPoints[1]));
				var items = new List<UnitRoutClass>();
				GetRouts(unitRoutClasses, ref items, wall,
					ref curvesUser, ref mapDataInfoUser, minClearWidth, curvesUser1, mapDataInfoUser1);
				RealEnterPointsOfUnitRouts2.Add(item, items);
			}

			// With a single unit, the point order is chosen again from where its own route starts.
			if (newUnitRoutClasses.Count == 1 && RealEnterPointsOfUnitRouts2.Count != 0)
			{
				RealEnterPoints = new List<XYZ>();
				RealEnterPoints2 = new List<XYZ>();
				var firstUnitRout = RealEnterPointsOfUnitRouts2.First().Value.First();
				if (firstUnitRout.EnterPoint.IsEqual(enterWaterPoint, coefficient: 0.001))
				{
					RealEnterPoints = realEnterPoints;
					RealEnterPoints2 = realEnterPoints2;
				}
				else
				{
					for (int i = realEnterPoints.Count - 1; i >= 0; i--)
					{
						RealEnterPoints.Add(realEnterPoints[i]);
					}
					for (int i = realEnterPoints2.Count - 1; i >= 0; i--)
					{
						RealEnterPoints2.Add(realEnterPoints2[i]);
					}
				}
			}
			#endregion

			List<UnitRoutClass> unitRoutClass = new List<UnitRoutClass>();

			#region 综上处理每个unti所走的路线
			// k walks through RealEnterPoints. A two-pipe unit uses two consecutive points.
			// Example: units A, B (two pipes), C take points 0, then 1 and 2, then 3. So the list
			// needs one point per unit plus one per two-pipe unit.
			int k = -1;
			foreach (var item in newUnitRoutClasses)
			{
				k++;
				var interRoutClasses = new List<UnitRoutClass>();
				foreach (var item1 in RealEnterPointsOfUnitRouts2)
				{
					if (item.Pipe1.Id == item1.Key.Pipe1.Id)
					{
						interRoutClasses = item1.Value;
						break;
					}
				}

				// The first and last results of that unit's separate routing take the two points.
				if (interRoutClasses.Count != 0)
				{
					UnitRoutClass unitRout1 = interRoutClasses[0];
					unitRoutClass.Add(new UnitRoutClass(unitRout1.Pipe1, unitRout1.Pipe1Point, RealEnterPoints[k]));
					k++;
					UnitRoutClass unitRout2 = interRoutClasses[interRoutClasses.Count - 1];
					unitRoutClass.Add(new UnitRoutClass(unitRout2.Pipe1, unitRout2.Pipe1Point, RealEnterPoints[k]));
				}
				else
				{
					unitRoutClass.Add(new UnitRoutClass(item.Pipe1, item.Pipe1Point, RealEnterPoints[k]));
				}
			}


			MapDataInfo mapDataInfoSys = routClass.pointGroups1.CopyMapData();

			var curvesSys = evaluationCurves.CopyCurves<Curve>();

			foreach (var item3 in unitRoutClass)
			{
				UnitRoutClass unitRout = item3;
				RoutCompareClass routCompareClass = null;
				// The map and curves are passed by ref and shared, so each route's call to
				// TwoPointRout receives the map and curves as the previous call left them.
				TwoPointRout(ref unitRout, wall, ref mapDataInfoSys, ref curvesSys, minClearWidth, ref routCompareClass);
				item3.RoutCompareClass = routCompareClass;
				item3.LinesGrids = unitRout.LinesGrids;
			}
			#endregion

			#region 创建
			foreach (var item in unitRoutClass)
			{
				ElectricCreateClass.CreateDetailCurve(YjBaseCommand.Doc, item.RoutCompareClass.lines
			, "", null, false, true);
				// The entry point is looked up in the list as the caller passed it, to draw a line
				// at the matching point of realEnterPoints2.
				int _index = GetPointIndex(item.EnterPoint, realEnterPoints);
				var point = realEnterPoints2[_index];
				YjBaseCommand.Doc.CreateLineByPoints(point);
			}
			#endregion

			#region 方向调整
			// Spacing is applied after drawing, so the detail curves show the routes before
			// adjustment.
			DealRouts(ref unitRoutClass, wall);
			#endregion
			return unitRoutClass;
		}

		/// <summary>
		/// Routes one pipe to the wall with everything flattened to wallLevelz. Returns the
		/// segments, and gives the start point on the wall and the pipe's start point through the
		/// out parameters.
		/// </summary>
		public List<Line> UnitNoWallRou(Wall wall, Pipe pipe, double wallLevelz,
	out XYZ stPoint, out XYZ endPoint)
		{
			stPoint = new XYZ();
			endPoint = new XYZ();

			var routs = new List<Line>();

			var wallElement = wall;
			var wallFootLine = wallElement.GetCurve().GetLine();

			// The first point from GetPoints is the default start. It is replaced by the pipe's
			// projection onto the wall line when that projection lies within the wall segment.
			var joinLinePoints = GetPoints(wallFootLine, false, 200);

			var pipePoint1 = joinLinePoints[0].UniteZ(wallLevelz);
			var pipePoint2 = pipe.GetCurve().GetEndPoint(0).UniteZ(wallLevelz);
			var projectionPoint = pipePoint2.GetProject(wallFootLine).UniteZ(wallLevelz);
			if (projectionPoint.IsInLine(wallFootLine))
				pipePoint1 = projectionPoint;

			// The 400 mm test always uses the projection point, even when the default start point
			// was kept.
			if (projectionPoint.DistanceTo(pipePoint2) < JtUnitConversion.MmToFoot(400))
			{//管线如果距离投影点太近则直接连接
				routs.Add(Line.CreateBound(pipePoint1, pipePoint2));
			}
			else
			{
				routs = InitialRous(pipePoint1, pipePoint2, routClass);
			}

			stPoint = pipePoint1;
			endPoint = pipePoint2;
			return routs;
		}
	}
}

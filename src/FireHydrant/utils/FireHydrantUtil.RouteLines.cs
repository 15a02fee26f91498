/*
 * Routing helpers for fire-hydrant pipe paths in Revit: they parse door angles, pick a clamped
 * pipe width from line outlines, and fit a polyline route between a start and an end point.
 * SetRoute handles routes of one segment and of several segments differently, and both paths trim
 * short legs and insert 250 mm stubs. SetFirstLine and SetLastLine adjust the route's ends. Each
 * candidate route is tested with IsExit against wall and box outlines, and with
 * GsPipesCmd.FightCount against pipe boxes, where -1 counts as no clash. GetLastLines ranks
 * finished candidates by length, then segment count, then clash count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils {
	public static partial class FireHydrantUtil {
		/// <summary>A door's opening angle (开启角度) from its display string, the unit symbol left out.</summary>
		public static double ParseAngle(string valueString) {
			// Keeps only digits, '.', ',' and '-', so "90°" parses as 90; the kept comma is read
			// by double.Parse under the current culture.
			return double.Parse(new string(valueString.Where(c => char.IsDigit(c) || c == '.' || c == ',' || c == '-').ToArray()));
		}

		public static int GetMinWidth(List<Line> lines) {
			double firstWidth = lines.GetMinClearWidth();
			Dictionary<List<Line>, double> dicLines = new Dictionary<List<Line>, double>();
			dicLines.Add(lines, firstWidth);
			var lineDic = lines.CombinationLine();
			// Sub-outlines are sorted by enclosed area, smallest first, so that the loop can leave
			// out the largest one.
			lineDic = lineDic.OrderBy(x => x.GetCurvesByLines().GetCalculateArea()).ToList();
			for (int i = 0; i < lineDic.Count; i++) {
				// The last entry, which has the largest area, is skipped; with one combination or
				// none, the whole outline alone decides the width.
				if (i == lineDic.Count - 1) {
					break;
				}
				double calculateArea = lineDic[i].GetMinClearWidth();
				dicLines.Add(lineDic[i], calculateArea);
			}

			dicLines = dicLines.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
			// The smallest clear width wins, after FootToMm, rounding by Convert.ToInt32 and
			// subtracting 2, clamped to 50–200. For example, 152.4 gives 152 - 2 = 150, and 303
			// becomes 200.
			int width = Convert.ToInt32(dicLines.First().Value.FootToMm()) - 2;
			if (width > 200) width = 200;
			if (width < 50) width = 50;
			return width;
		}


		public static PointGroupType GetPointGroupType(
			this Dictionary<PointGroupType, List<PointGroupResultData>> getPointGroupTypePath) {
			// Returns the first key present in a fixed priority order; AddStart is the fallback
			// even when that key is absent, which includes an empty dictionary.
			PointGroupType pointGroupType;
			if (getPointGroupTypePath.ContainsKey(PointGroupType.AddFirstAndLAst)) {
				pointGroupType = PointGroupType.AddFirstAndLAst;
			} else if (getPointGroupTypePath.ContainsKey(PointGroupType.AddStartAndEndPoint)) {
				pointGroupType = PointGroupType.AddStartAndEndPoint;
			} else if (getPointGroupTypePath.ContainsKey(PointGroupType.NoAdd)) {
				pointGroupType = PointGroupType.NoAdd;
			} else if (getPointGroupTypePath.ContainsKey(PointGroupType.AddEnd)) {
				pointGroupType = PointGroupType.AddEnd;
			} else {
				pointGroupType = PointGroupType.AddStart;
			}

			return pointGroupType;
		}

		/// <summary>
		/// Rewrites lines by ref into a route from startPoint to enPoint. newLine1 and newLine2 are
		/// inserted as legs only when a single segment can't be made clear; otherwise only their
		/// lengths decide how the ends are joined.
		/// </summary>
		public static void SetRoute(this Line newLine1, Line newLine2, XYZ startPoint, XYZ enPoint,
			Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeBoxLines, ref List<Line> lines) {
			if (lines.Count == 1) {
				var line1Copy = lines.CopyLines();
				WaterLine.SetLinesFirstAndlast(ref line1Copy, startPoint, enPoint);
				bool isExitWall1 = IsExit(line1Copy, wallAndBoxLines);
				int fightCount1 = GsPipesCmd.FightCount(line1Copy, pipeBoxLines);
				// The stretched copy is accepted only when no endpoint falls inside a wall or box
				// outline and FightCount reports -1.
				if (!isExitWall1 && fightCount1 == -1) {
					lines = new List<Line>();
					lines.AddRange(line1Copy);
				} else {
					var line2Copy = new List<Line>();
					// Reverses both the segment order and each segment's direction, so the copy
					// runs from enPoint back to startPoint before it is stretched.
					for (int i = lines.Count - 1; i >= 0; i--) {
						line2Copy.Add(Line.CreateBound(lines[i].GetEndPoint(1), lines[i].GetEndPoint(0)));
					}

					WaterLine.SetLinesFirstAndlast(ref line2Copy, enPoint, startPoint);
					bool isExitWall2 = IsExit(line2Copy, wallAndBoxLines);
					int fightCount2 = GsPipesCmd.FightCount(line2Copy, pipeBoxLines);
					if (!isExitWall2 && fightCount2 == -1) {
						lines = new List<Line>();
						lines.AddRange(line2Copy);
					} else {
						// If both tries fail, the original segment is kept between the two given
						// legs; the resulting three segments pass through the return below
						// unchanged.
						lines.Insert(0, newLine1);
						lines.Add(newLine2);
					}
				}

				if (lines.Count > 2) {
					return;
				}

				Line mainLine = null;
				Line otherLine = null;
				// The segment whose tessellated points include startPoint becomes mainLine and any
				// other becomes otherLine; when several match, the last one wins.
				foreach (var line in lines) {
					if (JtXYZ.IsContains(startPoint, line.Tessellate().ToList())) {
						mainLine = line;
					} else {
						otherLine = line;
					}
				}
				// A start leg shorter than 240 mm is rebuilt as a 250 mm leg along the other
				// line's direction, so the elbow sits clear of the start point. A single line
				// containing startPoint leaves otherLine null and is kept as is.
				if (mainLine.Length < 240.MmToFoot() && otherLine != null) {
					var extendPoint = JtXYZ.GetExtendPoint(otherLine.GetEndPoint(0), otherLine.Direction, 250.MmToFoot());
					mainLine = Line.CreateBound(startPoint, extendPoint);
					otherLine = Line.CreateBound(extendPoint, enPoint);
				}
				
				// If the far leg is under 240 mm, the elbow moves 250 mm back along mainLine from
				// its end, which lengthens the final leg.
				if (lines.Count == 2) {
					if (otherLine.Length < 240.MmToFoot()) {
						var extendPoint = JtXYZ.GetExtendPoint(mainLine.GetEndPoint(1), mainLine.Direction.Negate(), 250.MmToFoot());
						mainLine = Line.CreateBound(startPoint, extendPoint);
						otherLine = Line.CreateBound(extendPoint, enPoint);
					}
				}

				// The rebuilt list puts mainLine first, even when the reversed copy was the one
				// accepted.
				lines = new List<Line>();
				lines.Add(mainLine);
				if (otherLine != null) {
					lines.Add(otherLine);
				}
			} else {
				// For several segments, a true result from SetFirstLine means its adjusted copy
				// passed both tests, and that copy then replaces the route.
				bool isInterfere = SetFirstLine(lines, startPoint, wallAndBoxLines, pipeBoxLines, out List<Line> line1Copy);
				if (isInterfere) {
					lines = new List<Line>();
					lines.AddRange(line1Copy);
				} else {
					if (lines.First().Length < 240.MmToFoot()) {
						lines.Remove(lines.First());
					}

					// With a lead-in longer than 240 mm, startPoint is projected onto the first
					// segment. If the projection is off startPoint, the segment is cut there and a
					// leg from startPoint is prepended.
					if (newLine1.Length > 240.MmToFoot()) {
						XYZ point = JtXYZ.GetProject(startPoint, lines.First());
						if (!JtXYZ.IsEqual(point, startPoint)) {
							lines[0] = Line.CreateBound(point, lines.First().GetEndPoint(1));
							lines.Insert(0, Line.CreateBound(startPoint, point));
						}
					} else {
						// With a short lead-in, a 250 mm stub is measured along the first segment
						// from its start; startPoint joins the stub's end, and the segment now
						// begins there.
						var extendPoint = JtXYZ.GetExtendPoint(lines.First().GetEndPoint(0), lines.First().Direction,
							250.MmToFoot());
						newLine1 = Line.CreateBound(startPoint, extendPoint);
						lines[0] = Line.CreateBound(extendPoint,
							lines.First().GetEndPoint(1));
						lines.Insert(0, newLine1);
					}
				}

				// The end is handled after the start and works on its result, so any copy accepted
				// at the start is what SetLastLine tests.
				bool isInterfereEnd = SetLastLine(lines, enPoint, wallAndBoxLines, pipeBoxLines, out List<Line> line2Copy);
				if (isInterfereEnd) {
					lines = new List<Line>();
					lines.AddRange(line2Copy);
				} else {
					if (lines.Last().Length < 240.MmToFoot()) {
						lines.Remove(lines.Last());
					}

					if (newLine2.Length > 240.MmToFoot()) {
						XYZ point = JtXYZ.GetProject(enPoint, lines.Last());
						if (!JtXYZ.IsEqual(point, enPoint)) {
							lines[lines.Count - 1] = Line.CreateBound(lines.Last().GetEndPoint(0), point);
							lines.Add(Line.CreateBound(point, enPoint));
						}
					} else {
						var extendPoint = JtXYZ.GetExtendPoint(lines.Last().GetEndPoint(1), lines.Last().Direction.Negate(),
							250.MmToFoot());
						newLine2 = Line.CreateBound(extendPoint, enPoint);
						lines[lines.Count - 1] = Line.CreateBound(lines.Last().GetEndPoint(0),
							extendPoint);
						lines.Add(newLine2);
					}
				}
			}
		}

		/// <summary>
		/// Returns true once an endpoint of any segment lies inside any outline; the break leaves
		/// only the inner loop, but the flag stays set. An empty input gives false.
		/// </summary>
		public static bool IsExit(this List<Line> getLines, Dictionary<ElementId, List<Line>> wallAndBoxLines) {
			bool isExit = false;
			foreach (var line in getLines) {
				var startPoint = line.GetEndPoint(0);
				var enPoint = line.GetEndPoint(1);
				foreach (var lines in wallAndBoxLines) {
					if (startPoint.IsInPolygon(lines.Value.GetCurvesByLines()) ||
					    enPoint.IsInPolygon(lines.Value.GetCurvesByLines())) {
						isExit = true;
						break;
					}
				}
			}
			return isExit;
		}
		
		/// <summary>
		/// Fits a copy's first segment to startPoint and tests only the first two segments. A true
		/// result means the copy is clear; if pipeBoxLines is null, only the wall test applies.
		/// </summary>
		public static bool SetFirstLine(List<Line> lines, XYZ startPoint, Dictionary<ElementId,List<Line>> wallAndBoxLines, List<Line> pipeBoxLines,out List<Line> line1Copy) {
			bool isInterfere = false;
			line1Copy = lines.CopyLines();
			WaterLine.SetLinesByFirst(line1Copy.FirstOrDefault(), line1Copy, startPoint);
			var exitLines = new List<Line>();
			exitLines.Add(line1Copy.First());
			if (line1Copy.Count >= 2) exitLines.Add(line1Copy[1]);
			bool isExitWall1 = IsExit(exitLines, wallAndBoxLines);
			int fightCount1 = -1;
			if (pipeBoxLines != null) {
				fightCount1 = GsPipesCmd.FightCount(exitLines, pipeBoxLines);
			}
			// Pass only when FightCount is -1 (no clash), as in SetLastLine.
			if (!isExitWall1 && fightCount1 == -1) {
				isInterfere = true;
			}
			return isInterfere;
		}

		/// <summary>
		/// Mirrors SetFirstLine on the last segment and enPoint, testing the last two segments of
		/// the copy.
		/// </summary>
		public static bool SetLastLine(List<Line> lines, XYZ enPoint,Dictionary<ElementId,List<Line>> wallAndBoxLines, List<Line> pipeBoxLines,
			out List<Line> line1Copy) {
			bool isInterfere = false;
			line1Copy = lines.CopyLines();
			WaterLine.SetLinesByLast(line1Copy.Last(), line1Copy, enPoint);
			var exitLines = new List<Line>();
			exitLines.Add(line1Copy.Last());
			if (line1Copy.Count >= 2) exitLines.Add(line1Copy[line1Copy.Count - 2]);
			bool isExitWall1 = IsExit(exitLines, wallAndBoxLines);
			int fightCount1 = -1;
			if (pipeBoxLines != null) {
				fightCount1 = GsPipesCmd.FightCount(exitLines, pipeBoxLines);
			}
			if (!isExitWall1 && fightCount1 == -1) {
				isInterfere = true;
			}

			return isInterfere;
		}

		/// <summary>
		/// True when any interior segment, not the first or last, is under 240 mm. For example,
		/// lengths of 300, 200 and 300 mm give true, while 200 and 300 mm give false.
		/// </summary>
		public static bool IsLessLine(this List<Line> lines) {
			var isLess = false;
			if (lines.Count > 1) {
				for (int i = 1; i < lines.Count; i++) {
					if (i == lines.Count - 1) {
						break;
					}
					if (lines[i].Length < 240.MmToFoot()) {
						isLess = true;
						break;
					}

				}
			}

			return isLess;
		}
		
		/// <summary>
		/// Needs at least one candidate; lines receives the chosen candidate's own Lines list.
		/// </summary>
		public static void GetLastLines(this List<entity.SelectLinesClass> selectLines, ref List<Line> lines) {
			selectLines = selectLines.OrderBy(x => x.Lengths).ToList();
			double length = selectLines.First().Lengths;
			List<entity.SelectLinesClass> selectLinesClasses = new List<entity.SelectLinesClass>();
			foreach (var VARIABLE in selectLines) {
				// Candidates within 0.2 of the shortest Lengths count as ties: a shortest of 10.0
				// keeps 10.15 but not 10.3.
				if (VARIABLE.Lengths == length  || Math.Abs(VARIABLE.Lengths-length)<0.2) {
					selectLinesClasses.Add(VARIABLE);
				}
			}

			if (selectLinesClasses.Count == 1) {
				lines = selectLinesClasses.First().Lines;
			} else {
				selectLinesClasses = selectLinesClasses.OrderBy(x => x.Count).ToList();
				int count = selectLinesClasses.First().Count;
				List<entity.SelectLinesClass> selectLinesClasses2 = new List<entity.SelectLinesClass>();
				foreach (var VARIABLE in selectLinesClasses) {
					if (VARIABLE.Count == count) {
						selectLinesClasses2.Add(VARIABLE);
					}
				}

				if (selectLinesClasses2.Count == 1) {
					lines = selectLinesClasses2.First().Lines;
				} else {
					// After the fewest segments, the lowest FightCount decides; OrderBy is stable,
					// so the remaining ties keep their earlier order.
					selectLinesClasses2 = selectLinesClasses2.OrderBy(x => x.FightCount).ToList();
					int fightCount = selectLinesClasses2.First().FightCount;
					List<entity.SelectLinesClass> selectLinesClasses3 = new List<entity.SelectLinesClass>();
					foreach (var VARIABLE in selectLinesClasses2) {
						if (VARIABLE.FightCount == fightCount) {
							selectLinesClasses3.Add(VARIABLE);
						}	
					}
					lines = selectLinesClasses3.First().Lines;
				}
			}
		}

	
	}
}

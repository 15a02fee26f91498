/*
 * Places water-supply risers, one waste riser with a vent cap, and per-floor floor drains inside
 * pipe-well rooms of a Revit model. DoWork runs an external progress window fed by a one-second
 * timer, loads three families, reads stored partition data into selectWaterRoomPartitionInfos and
 * calls CreateRiserPipe inside one transaction group. CreateRiserPipe does nothing when a water
 * room in the active view already holds a non-horizontal supply pipe. Otherwise it gets room
 * polygons, asks NoAndLine for riser points along three walls, builds risers, drains and tees, and
 * stores basement drain pipe ids through RevitDateSet. Problems are collected in errorMessage and
 * userMessage and shown in dialogs.
 */
namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Architecture;
	using Autodesk.Revit.DB.ExtensibleStorage;
	using Autodesk.Revit.DB.Plumbing;
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.UI;
	using ObnoRex.RevitCommon.Command;
	using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
	using ObnoRex.RevitCommon.ExpansionModule;
	using ObnoRex.RevitCommon.ExternalEventHelper;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
	using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
	using ObnoRex.RevitCommon.LogHelper;
	using ObnoRex.RevitCommon.ProgressBar.Core;
	using ObnoRex.ResidentialWaterMonomer.BuildPath;
	using ObnoRex.ResidentialWaterMonomer.CreatePipes.form;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Timers;
	using FunctionCommon = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
	using RevitEnum = ObnoRex.RevitCommon.Entity.RevitEnum;

	/// <summary>
	/// Manual mode lets DoWork and CreateRiserPipe open their own transaction group, transactions
	/// and sub-transactions.
	/// </summary>
	[TransactionAttribute(TransactionMode.Manual)]
	public class PipeWellRiserBranchCmd : YjBaseCommand
	{
		public static Autodesk.Revit.ApplicationServices.Application app;

		#region 创建管瓶立管

		/// <summary>
		///     doc对象
		/// </summary>
		public Document doc = null;
		public ExternalEventHandlerBase external = null;
		/// <summary>
		///     获取的房间放置管井信息
		/// </summary>
		public object form = null; // the PretreatmentForm window (typed object: the field is never set, and a WPF-typed field keeps the command from loading where WPF is absent)
		/// <summary>
		/// DoWork fills this with StoreDateInfoRepair.RevitDateGet. CreateRiserPipe keeps only the
		/// entries whose waterRoomId belongs to a room stacked vertically with the current pipe
		/// well, and turns those entries into supply zones. If the list is empty, DoWork stops
		/// before CreateRiserPipe runs.
		/// </summary>
		public List<DFWaterRoomPartitionInfo> selectWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();

		/// <summary>
		/// Collects problems from DoWork, CreateRiserPipe and the helpers they call. A non-empty
		/// builder is shown in a dialog after DoWork's work ends; in the creation branch it is also
		/// logged and shown by CreateRiserPipe.
		/// </summary>
		private readonly StringBuilder errorMessage = new StringBuilder();
		/// <summary>
		/// Collects notices for the user, such as doors whose room lacks unit info or messages from
		/// elbow creation. It is shown in its own dialog after DoWork.
		/// </summary>
		private readonly StringBuilder userMessage = new StringBuilder();

		/// <summary>
		/// Chooses which family of MEP curve types AllPipeType collects.
		/// </summary>
		public enum Profession
		{
			Architecture,
			Structure,
			Water,
			HVAC,
			Electric,
		}

		/// <summary>
		/// Chooses which set of system-name fragments AllSystemType matches.
		/// </summary>
		public enum WaterSystemType
		{
			Water,
			SprinklerSystem,
			FireFightingSystem,
		}
		/// <summary>
		///     获得所有专业管道类型
		/// </summary>
		/// <param name="profession">专业</param>
		/// <param name="Doc">文档</param>
		/// <returns>符合条件的管道类型</returns>
		public static List<MEPCurveType> AllPipeType(Profession profession, Document Doc)
		{
			// Stays null for Architecture, Structure and any unlisted value, so a caller that
			// filters the result needs one of the other three cases. Water and HVAC both collect
			// PipeType elements, and Electric collects cable tray types.
			List<MEPCurveType> MEPCurveTypes = null;
			switch (profession)
			{
				case Profession.Architecture:
					break;
				case Profession.Structure:
					break;
				case Profession.Water:
					MEPCurveTypes = new FilteredElementCollector(Doc).OfClass(typeof(MEPCurveType)).Where(x => x is PipeType).Cast<MEPCurveType>().ToList();
					break;
				case Profession.HVAC:
					MEPCurveTypes = new FilteredElementCollector(Doc).OfClass(typeof(MEPCurveType)).Where(x => x is PipeType).Cast<MEPCurveType>().ToList();
					break;
				case Profession.Electric:
					MEPCurveTypes = new FilteredElementCollector(Doc).OfClass(typeof(MEPCurveType)).Where(x => x is Autodesk.Revit.DB.Electrical.CableTrayType).Cast<MEPCurveType>().ToList();
					break;
				default:
					break;
			}

			return MEPCurveTypes;
		}

		/// <summary>
		///     获取该系统下的所有系统类型
		/// </summary>
		/// <param name="waterSystemType">系统</param>
		/// <param name="Doc">文档</param>
		/// <returns>系统下的所有系统类型</returns>
		public static List<MEPSystemType> AllSystemType(WaterSystemType waterSystemType, Document Doc)
		{
			// Reads every MEPSystemType in the document once, then filters by name substring. A
			// type is kept if its name merely contains a fragment, so longer or prefixed names
			// still match.
			List<MEPSystemType> AllMEPSystemTypes = new FilteredElementCollector(Doc).OfClass(typeof(MEPSystemType)).Cast<MEPSystemType>().ToList();
			List<string> systemNames = new List<string>();
			switch (waterSystemType)
			{
				case WaterSystemType.Water:
					systemNames.Add("J1区给水");
					systemNames.Add("J2区给水");
					systemNames.Add("J3区给水");
					systemNames.Add("J4区给水");
					systemNames.Add("J5区给水");
					systemNames.Add("家用热水");
					systemNames.Add("家用冷水");
					systemNames.Add("通气管");
					systemNames.Add("WS污水");
					systemNames.Add("FS废水");
					systemNames.Add("Y雨水");
					systemNames.Add("Z中水");
					systemNames.Add("N冷凝水");
					systemNames.Add("YF压力废水");

					break;
				case WaterSystemType.SprinklerSystem:
					systemNames.Add("PL喷淋");
					systemNames.Add("湿式消防系统");
					systemNames.Add("干式消防系统");
					systemNames.Add("其他消防系统");
					break;
				// Sprinkler and fire-fighting share three fragments, so one system type can appear
				// in both results.
				case WaterSystemType.FireFightingSystem:
					systemNames.Add("湿式消防系统");
					systemNames.Add("干式消防系统");
					systemNames.Add("其他消防系统");
					systemNames.Add("XHS消火栓");
					systemNames.Add("预作用消防系统");
					systemNames.Add("GXHS消火栓");
					systemNames.Add("DXHS消火栓");
					break;
				default:
					break;
			}

			List<MEPSystemType> MEPSystemTypes = new List<MEPSystemType>();
			// A type is kept when its name contains any fragment. The Contains check on the result
			// list stops a type that matches two fragments from being added twice. When nothing
			// matches, the result is an empty list, not null.
			foreach (MEPSystemType mEPSystemType in AllMEPSystemTypes)
			{
				foreach (string name in systemNames)
				{
					if (mEPSystemType.Name.Contains(name) && !MEPSystemTypes.Contains(mEPSystemType))
					{
						MEPSystemTypes.Add(mEPSystemType);
					}
				}
			}

			return MEPSystemTypes;
		}

		/// <summary>
		///     将立管和管道连接起来
		/// </summary>
		public static void PipeConToInstance(XYZ point, Autodesk.Revit.DB.Plumbing.Pipe pipe, FamilyInstance instance)
		{
			// Each side is narrowed to the connector whose origin lies closest to point. Because
			// the test is strict, a tie keeps the first connector seen. If either element yields
			// no connector, nothing is joined. Callers pass the pipe's top end, where the instance
			// was placed, so the two nearest connectors are the pair meant to meet.
			Connector pipeConnector = null;
			double pipeDistanceLast = double.MaxValue;

			Connector instanceConnector = null;
			double instanceDistanceLast = double.MaxValue;

			foreach (Connector connector in pipe.ConnectorManager.Connectors)
			{
				if (connector.Origin.DistanceTo(point) < pipeDistanceLast)
				{
					pipeConnector = connector;
					pipeDistanceLast = connector.Origin.DistanceTo(point);
				}
			}

			foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
			{
				if (connector.Origin.DistanceTo(point) < instanceDistanceLast)
				{
					instanceConnector = connector;
					instanceDistanceLast = connector.Origin.DistanceTo(point);
				}
			}

			if (pipeConnector != null && instanceConnector != null)
			{
				pipeConnector.ConnectTo(instanceConnector);
			}
		}

		/// <summary>
		///     获取房间范围内的管道
		/// </summary>
		/// <param name="room"> 管道所在区域房间  </param>
		/// <param name="Doc">文档</param>
		/// <param name="view">平面视图</param>
		/// <returns>房间范围内的管道</returns>
		public static List<Element> PipeInsideTheRoomBoundary(Element room, Document Doc, View view)
		{
			// The room's box in the given view sets the X/Y extent. Z comes from the view's level,
			// not the room, and spans 3 feet (Revit internal units) below to 3 feet above the
			// level elevation. Example: a level at 30 ft gives a 27–33 ft slab, so a riser passing
			// through that floor intersects it, while pipes lying on other floors do not. The view
			// needs a GenLevel, and only Pipe elements visible in that view are returned.
			BoundingBoxXYZ roomBoundingBoxXYZ = room.get_BoundingBox(view);

			Level level = view.GenLevel;
			double viewHeight = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();

			XYZ zhengCeMin = new XYZ(roomBoundingBoxXYZ.Min.X, roomBoundingBoxXYZ.Min.Y, viewHeight - 3);
			XYZ zhengCeMax = new XYZ(roomBoundingBoxXYZ.Max.X, roomBoundingBoxXYZ.Max.Y, viewHeight + 3);
			Outline outline = new Outline(zhengCeMin, zhengCeMax);

			BoundingBoxIntersectsFilter zhengCeFilter = new BoundingBoxIntersectsFilter(outline);

			FilteredElementCollector zhengCeCollector = new FilteredElementCollector(Doc, view.Id);
			List<Element> zhengCeElements = zhengCeCollector.WherePasses(zhengCeFilter).Where(x => x is Autodesk.Revit.DB.Plumbing.Pipe).ToList();

			return zhengCeElements;
		}

		/// <summary>
		/// Computes riser positions along three walls of a rectangular pipe well, keyed 1, 2, 3… in
		/// placement order. Starting from the door wall (the room line nearest the door centre), it
		/// walks a U shape. First comes a side wall touching the door wall, oriented away from the
		/// door; then the back wall, starting where that side wall ends; then the remaining side
		/// wall, running back toward the door. Points are inset from each wall and spaced by radius
		/// plus 80 mm. If no side wall is found, the method fills problem and returns an empty
		/// dictionary. isOK is only ever set to false here.
		/// </summary>
		public static Dictionary<int, XYZ> NoAndLine(FamilyInstance door, List<Curve> curves, List<Curve> roomcurveList, XYZ fireHydrantPipe, ref StringBuilder problem, ref bool isOK)
		{
			List<MEPCurveType> MEPCurveTypes = AllPipeType(Profession.Water, YjBaseCommand.Doc);
			List<MEPSystemType> AllMEPSystemTypes = AllSystemType(WaterSystemType.Water, YjBaseCommand.Doc);
			MEPCurveType pipeType = MEPCurveTypes.Where(x => x.Name.Contains("镀锌钢")).FirstOrDefault();
			MEPSystemType systemType = AllMEPSystemTypes.Where(x => x.Name.Contains("J4区给水")).FirstOrDefault();
			Autodesk.Revit.DB.Plumbing.Pipe pipe = null;
			// Creates a throwaway pipe of the J4 supply type and the first pipe type containing
			// 镀锌钢, sets its diameter to ToFoot(70) and commits it, so that 外径 reports the outer
			// size for that diameter. The second transaction deletes the pipe again. radius
			// therefore holds the outer diameter as read, not half of it. If either type is
			// absent, its .Id dereference throws before Pipe.Create runs.
			using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "创建管道后回滚"))
			{
				transaction.Start();
				XYZ start = new XYZ(1, 1, 0);
				XYZ end = new XYZ(1, 1, 3);
				pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, systemType.Id, pipeType.Id, YjBaseCommand.Doc.ActiveView.GenLevel.Id, start, end);
				pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(70));
				transaction.Commit();
			}
			double radius = pipe.GetParameter("外径").AsDouble();
			using (Transaction transaction1 = new Transaction(YjBaseCommand.Doc, "创建管道后回滚"))
			{
				transaction1.Start();
				YjBaseCommand.Doc.Delete(pipe.Id);
				transaction1.Commit();
			}
			Dictionary<int, Line> curveLines = new Dictionary<int, Line>();

			Dictionary<int, XYZ> points = new Dictionary<int, XYZ>();

			List<Line> lines = new List<Line>();
			foreach (var curve in curves)
			{
				lines.Add(curve.GetLine());
			}
			XYZ doorCenter = door.GetPoint();
			List<Line> roomLines = new List<Line>();
			foreach (Curve curve in roomcurveList)
			{
				roomLines.Add(curve.GetLine());
			}
			// The wall nearest the door centre is treated as the door wall. Removing it leaves the
			// three walls the walk uses.
			Line doorParallelLine = GetNearLine(doorCenter, roomLines);
			for (int i = 0; i < roomLines.Count; i++)
			{
				if (roomLines[i].IsEqual(doorParallelLine, 0.01))
				{
					roomLines.Remove(roomLines[i]);
				}
				else
					continue;
			}
			XYZ startPint = doorParallelLine.GetEndPoint(0);
			XYZ endPoint = doorParallelLine.GetEndPoint(1);

			//门对面的线的左右线
			List<Line> doorParallelLineRight = new List<Line>();
			// Split lines that share an end with the door wall, within a 0.001 tolerance, are the
			// side-wall candidates.
			foreach (Line line in lines)
			{
				XYZ lineStart = line.GetEndPoint(0);
				XYZ lineEnd = line.GetEndPoint(1);
				if (lineStart.IsEqual(startPint, 0.001) || lineEnd.IsEqual(startPint, 0.001) || lineStart.IsEqual(endPoint, 0.001) || lineEnd.IsEqual(endPoint, 0.001))
				{
					doorParallelLineRight.Add(line);
				}
				else
					continue;
			}

			XYZ firstPoint = null;
			Line nearLine = null;
			if (doorParallelLineRight != null && doorParallelLineRight.Count > 0)
			{
				// A candidate counts only when it also equals a room boundary line, so split lines
				// inside the room are ignored. The break leaves only the inner loop and the outer
				// loop goes on, so when two candidates both match room lines, the later one wins.
				foreach (Line line in doorParallelLineRight)
				{
					foreach (Line line1 in roomLines)
					{
						if (line.IsEqual(line1, 0.01))
						{
							nearLine = line;
							break;
						}
					}
				}
			}
			else
				problem.Append("没有找到门旁边的线");

			// Without a side wall the walk has no start, so the dictionary is returned still
			// empty.
			if (nearLine == null)
			{
				JtString.AddLine(problem, "该管井对应的管井先和管井门有问题，请检查");
				return points;
			}
			XYZ nearLineStart = nearLine.GetEndPoint(0);
			XYZ nearLineEnd = nearLine.GetEndPoint(1);
			XYZ doorCenter1 = door.GetPoint();
			// nearLine is rebuilt to start at its end nearer the door, so its Direction points
			// away from the door. firstPoint is its far end, the corner shared with the back wall.
			if (doorCenter1.DistanceTo(nearLineStart) > doorCenter1.DistanceTo(nearLineEnd))
			{
				nearLine = Line.CreateBound(nearLineEnd, nearLineStart);
				firstPoint = nearLineStart;
			}
			else
			{
				nearLine = Line.CreateBound(nearLineStart, nearLineEnd);
				firstPoint = nearLineEnd;
			}
			for (int i = 0; i < roomLines.Count; i++)
			{
				if (roomLines[i].IsEqual(nearLine, 0.01))
				{
					roomLines.Remove(roomLines[i]);
				}
			}

			Line nearLine2 = null;
			XYZ farPoint = null;
			// The back wall is the remaining room line that touches firstPoint. farPoint is its
			// other corner, where the last side wall starts.
			foreach (Line roomLine in roomLines)
			{
				XYZ nearLine1Start = roomLine.GetEndPoint(0);
				XYZ nearLine1End = roomLine.GetEndPoint(1);
				if (firstPoint.IsEqual(nearLine1Start, 0.001))
				{
					nearLine2 = roomLine;
					farPoint = nearLine1End;
					break;
				}
				if (firstPoint.IsEqual(nearLine1End, 0.001))
				{
					nearLine2 = roomLine;
					farPoint = nearLine1Start;
					break;
				}
			}
			XYZ nearLine2Start = nearLine2.GetEndPoint(0);
			XYZ nearLine2End = nearLine2.GetEndPoint(1);
			// The back wall is oriented to start at firstPoint, so its Direction continues the
			// walk from the first side wall.
			if (nearLine2Start.IsEqual(firstPoint, 0.001))
			{
				nearLine2 = Line.CreateBound(nearLine2Start, nearLine2End);
			}
			else
			{
				nearLine2 = Line.CreateBound(nearLine2End, nearLine2Start);
			}
			for (int i = 0; i < roomLines.Count; i++)
			{
				if (roomLines[i].IsEqual(nearLine2, 0.01))
				{
					roomLines.Remove(roomLines[i]);
				}
			}
			//另外一条线
			Line nearLine3 = null;
			// After three removals, a four-line boundary leaves exactly one line. Any other count
			// is reported and nearLine3 stays null, which leaves curveLines without entries.
			if (roomLines != null)
			{
				if (roomLines.Count == 1)
				{
					nearLine3 = roomLines.First();
					XYZ nearLine3Start = nearLine3.GetEndPoint(0);
					XYZ nearLine3End = nearLine3.GetEndPoint(1);
					if (nearLine3Start.IsEqual(farPoint, 0.001))
					{
						nearLine3 = Line.CreateBound(nearLine3Start, nearLine3End);
					}
					else
					{
						nearLine3 = Line.CreateBound(nearLine3End, nearLine3Start);
					}

				}
				else
					problem.Append("获取线时判断有误");
			}
			else
				problem.Append("获取线时判断有误");

			if (nearLine != null && nearLine2 != null && nearLine3 != null)
			{
				curveLines.Add(1, nearLine);
				curveLines.Add(2, nearLine2);
				curveLines.Add(3, nearLine3);
			}

			// When the first side wall is longer than the back wall, its door end is cut back by
			// ToFoot(700), so points on that wall begin farther from the door. The cut grows to
			// ToFoot(750) when the hydrant point lies within ToFoot(200) of that end. The
			// dictionary is then rebuilt with the shortened line under key 1.
			if (nearLine.Length > nearLine2.Length)
			{
				Line nearLine1 = null;
				Dictionary<int, Line> curveLinesTemp = new Dictionary<int, Line>();
				// 向内移动尺寸
				foreach (KeyValuePair<int, Line> keyValue in curveLines)
				{
					double dist = UnitConversion.ToFoot(700);
					if (fireHydrantPipe != null)
					{
						XYZ projectPoint = nearLine.Project(fireHydrantPipe).XYZPoint;
						if (projectPoint != null)
						{
							isOK = false;
						}
						if (nearLine.GetEndPoint(0).DistanceTo(fireHydrantPipe) < UnitConversion.ToFoot(200))
						{
							dist = UnitConversion.ToFoot(750);
						}

					}

					if (keyValue.Key == 1)
					{
						// 计算向内偏移的量
						XYZ dir = keyValue.Value.Direction;
						XYZ lhPoint = keyValue.Value.GetEndPoint(0) + dist * dir;
						nearLine1 = Line.CreateBound(lhPoint, keyValue.Value.GetEndPoint(1));
					}
					else
					{
						curveLinesTemp.Add(keyValue.Key, keyValue.Value);
					}

				}
				curveLines.Clear();
				foreach (KeyValuePair<int, Line> keyValue in curveLinesTemp)
				{
					curveLines.Add(keyValue.Key, keyValue.Value);
				}

				curveLines.Add(1, nearLine1);

			}
			// 点排序
			curveLines = curveLines.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);

			// kk is shared by all three walls, so point keys run on without restarting; for
			// example, 1–4 on the first wall and 5–6 on the back wall.
			int kk = 1;

			foreach (var directionLine in curveLines.Values)
			{
				// normalLine runs through the door centre, parallel to this wall. Projecting the
				// wall's evaluated point onto it gives line1Direction, the unit vector from the
				// wall into the room. qidian starts at the wall start, shifted inward by radius/2
				// plus 80 mm (80 / 304.8 feet).
				var dir = directionLine.Direction;
				var points1 = directionLine.GetEvaluate();
				XYZ del = doorCenter + 10 * dir;
				Line normalLine = Line.CreateBound(doorCenter, del);
				normalLine.MakeUnbound();
				var normalpoint = normalLine.Project(points1).XYZPoint;
				var startPoint = directionLine.GetEndPoint(0);
				var endPoint1 = directionLine.GetEndPoint(1);
				double xnum = radius / 2 + 80 / 304.8;
				double num = 0;
				XYZ line1Direction = Line.CreateBound(points1, normalpoint).Direction;
				// pipNum caps the number of attempts at the wall length divided by the spacing
				// (radius plus 80 mm), truncated to an integer.
				int pipNum = (int)(directionLine.Length / (radius + 80 / 304.8));

				//起始点位到第一个管井的距离
				XYZ qidian = startPoint + xnum * line1Direction;
				// juli1 is the clearance that must remain to the wall end: radius + 80 mm + 150 mm
				// normally. On the last side wall, recognised by its evaluated point, it is only
				// radius/2 + 80 mm, so that wall can be filled closer to its end.
				double juli1 = radius + 80 / 304.8 + 150 / 304.8;
				if (JtXYZ.IsEqual(JtCurve.GetEvaluate(directionLine), JtCurve.GetEvaluate(nearLine3), 0.001))
				{
					juli1 = radius / 2 + 80 / 304.8;
				}
				int sw1 = 0;

				// Trace without a hydrant, reading ToFoot arguments as millimetres, with radius 80
				// mm and a 1000 mm wall. The first pipePoint is qidian itself; its foot is the
				// wall start, so it fails the 100 mm end margin and is skipped, and the step stays
				// 120 mm. Points are then kept at 120, 280, 440 and 600 mm, the step becoming 160
				// mm after each kept point. At 760 mm, under 310 mm (juli1) remains to the end, so
				// the loop breaks.
				for (int j = 0; j < pipNum; j++)
				{
					XYZ pipePoint = qidian + num * dir;
					num = radius / 2 + 80 / 304.8;
					if (fireHydrantPipe != null)
					{
						// With a hydrant point, a candidate closer than radius + 200 mm to it is
						// not kept. On the first clash, qidian jumps to the hydrant's foot on this
						// wall, pushed inward by radius + 100 mm, and stepping resumes from the
						// hydrant's place along the wall. On later clashes, qidian simply advances
						// to the rejected point.
						if (pipePoint.DistanceTo(endPoint1) >= juli1)
						{
							if (pipePoint.DistanceTo(fireHydrantPipe) >= radius + 200 / 304.8)
							{
								qidian = pipePoint;
								directionLine.UniteZ(pipePoint.Z);
								var points2 = directionLine.Project(pipePoint).XYZPoint;
								if (JtXYZ.IsInLine(points2, directionLine, false))
								{
									// A point is kept only when its foot lies inside the wall and
									// more than ToFoot(100) from both ends. Only after a kept
									// point does the step grow from radius/2 + 80 mm to the full
									// spacing.
									if (directionLine.GetEndPoint(1).DistanceTo(points2) > UnitConversion.ToFoot(100) && directionLine.GetEndPoint(0).DistanceTo(points2) > UnitConversion.ToFoot(100))
									{
										points.Add(kk, pipePoint);
										num = radius + 80 / 304.8;
										kk++;

									}
								}
							}
							else
							{
								if (sw1 == 0)
								{
									sw1++;
									qidian = fireHydrantPipe;
									qidian = qidian.UniteZ(directionLine.GetEvaluate().Z);
									XYZ startFoot = qidian.GetProject(directionLine);
									var towardStart = Line.CreateBound(startFoot, qidian).Direction;
									qidian = startFoot + (radius + 100 / 304.8) * towardStart;
								}
								else
								{
									qidian = pipePoint;
								}

							}
						}
						else
						{
							// Once the clearance to the wall end is lost, this wall is finished
							// and the walk moves to the next one.
							break;
						}
					}
					else
					{
						//最后一条墙
						if (pipePoint.DistanceTo(endPoint1) >= juli1)
						{

							qidian = pipePoint;
							directionLine.UniteZ(pipePoint.Z);
							var points2 = directionLine.Project(pipePoint).XYZPoint;
							if (JtXYZ.IsInLine(points2, directionLine, false))
							{
								if (directionLine.GetEndPoint(1).DistanceTo(points2) > UnitConversion.ToFoot(100) && directionLine.GetEndPoint(0).DistanceTo(points2) > UnitConversion.ToFoot(100))
								{
									points.Add(kk, pipePoint);
									num = radius + 80 / 304.8;
									kk++;

								}
							}

						}
						else
						{
							break;
						}
					}
				}

			}
			return points;
		}

		/// <summary>
		///     获取最近的线
		/// </summary>
		/// <param name="point">点位</param>
		/// <param name="Lines">线集合</param>
		/// <returns>最近的线</returns>
		public static Line GetNearLine(XYZ point, List<Line> Lines)
		{
			// A linear scan keeps the line with the smallest Distance to point; on a tie the first
			// line wins, and an empty list returns null. Bound lines measure to their segment, so
			// a wall's extension beyond its ends does not bring it closer.
			Line nearLine = null;
			double distance = double.MaxValue;
			foreach (Line line in Lines)
			{
				if (line.Distance(point) < distance)
				{
					nearLine = line;
					distance = line.Distance(point);
				}
				else
					continue;
			}
			return nearLine;
		}
		#endregion

		/// <summary>
		/// Holds the hydrant location for the pipe well being processed. It is set from a 消防 pipe
		/// in the room (at Z = 0) or from a stored hydrant point inside the room polygon, passed to
		/// NoAndLine, and cleared after each room so the next room starts without one.
		/// </summary>
		private Autodesk.Revit.DB.XYZ fireHydrantPipe = null;
		/// <summary>
		/// Collects drain pipes created on basement levels. After all rooms, RevitDateSet writes
		/// their ids to project information.
		/// </summary>
		public List<Autodesk.Revit.DB.Plumbing.Pipe> undergroundPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
		/// <summary>
		///     创建管井立管
		/// </summary>
		/// <param name="commandData">命令所有者</param>
		/// <param name="elements">在调用这些命令的过程中发生选择错误时要显示的元素集</param>
		/// <param name="message">在命令失败时要显示给用户的错误消息</param>
		/// <returns>指示命令是否已成功完成</returns>
		public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// The progress window is a separate executable. The timer's Elapsed handler, theout,
			// sends elapsed-time text to it every second until rs becomes AfterRunning.
			try
			{
				string exePath12 = BPath.ProgramPath + "\\ProgressUtil\\app\\YJMsgApp.exe";
				System.Drawing.Point po = ProcessObject.ScreenCentre(); // the centre of the primary screen's working area
				ProcessObject.OpenProcess(po, 200, 100, exePath12);
				timer1 = new System.Timers.Timer(1 * 1000);
				//到达时间的时候执行事件；
				timer1.Elapsed += new ElapsedEventHandler(theout);
				timer1.AutoReset = true;
				//设置是执行一次（false）还是一直执行(true)；
				timer1.Enabled = true;
				//是否执行System.Timers.Timer.Elapsed事件；
				rs = RunningStatus.InService;
				proMessage = "运行中,请等待";

				// Every transaction opened by CreateRiserPipe runs inside this group, and
				// Assimilate merges them into one undo step. If an exception skips Assimilate,
				// disposing the still-started group rolls back everything it holds.
				using (TransactionGroup transactionGroup = new TransactionGroup(YjBaseCommand.Doc, "管井立管"))
				{
					transactionGroup.Start();

					//建筑内包围盒
					Level zuBieLevel = new FilteredElementCollector(YjBaseCommand.Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().Where(x => x.Elevation == 0).FirstOrDefault();
					View testView = JtElement.GetViewPlan(zuBieLevel, YjBaseCommand.Doc, null, "给排水建模平面", null);

					// Each family load reports problems through its out builder. Those problems
					// are collected rather than stopping the run. CreateRiserPipe later finds the
					// loaded symbols by family-name substring.
					JtFamily.Load(YjBaseCommand.Doc, "通气帽", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\通气帽.rfa", out StringBuilder comsg);
					if (comsg.Length > 0)
					{
						JtString.AddLine(errorMessage, comsg);
					}

					JtFamily.Load(YjBaseCommand.Doc, "排气阀", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\排气阀.rfa", out StringBuilder paiqimsg);
					if (paiqimsg.Length > 0)
					{
						JtString.AddLine(errorMessage, paiqimsg);
					}
					JtFamily.Load(YjBaseCommand.Doc, "地漏", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\地漏.rfa", out StringBuilder dilossg);
					if (dilossg.Length > 0)
					{
						JtString.AddLine(errorMessage, dilossg);
					}

					//找出用户设定的分区信息
					StoreDateInfoRepair.RevitDateGet(YjBaseCommand.Doc, selectWaterRoomPartitionInfos);
					// An empty or null partition result ends the run with an error instead of
					// placing risers.
					if (selectWaterRoomPartitionInfos == null || selectWaterRoomPartitionInfos.Count == 0)
					{
						JtString.AddLine(errorMessage, "没有获得分区信息，请检查");

					}
					else
					{
						CreateRiserPipe();
					}
					transactionGroup.Assimilate();
				}

			}
			catch (Exception e)
			{
				// Only the stack trace is recorded; execution then continues to the dialogs.
				JtString.AddLine(errorMessage, e.StackTrace);

			}
			finally
			{
				// Setting AfterRunning makes the next timer tick reset and disable the timer.
				// timess holds the text from the last tick, which is what the completion dialog
				// shows.
				rs = RunningStatus.AfterRunning;
				ProcessObject.CloseProcess(-1);

				Autodesk.Revit.UI.TaskDialog.Show("提示", "完成,用时" + timess);

			}

			if (userMessage.Length > 0)
			{
				Autodesk.Revit.UI.TaskDialog.Show("a", userMessage.ToString());
			}
			if (errorMessage.Length > 0)
			{
				Autodesk.Revit.UI.TaskDialog.Show("a", errorMessage.ToString());
			}

			// Succeeded is returned even when errors were collected; problems reach the user only
			// through the dialogs above.
			return Result.Succeeded;
		}



		public void CreateRiserPipe()
		{
			//开始管井的计时
			StopWatchUtil.Start();
			// Hydrant points from every stored AutoPlaceFireHydrantEntity are flattened into one
			// list, which is later tested against each pipe-well polygon.
			List<XYZ> xYZs = new List<XYZ>();
			//独立函数区域 数据：消火栓点位信息
			List<AutoPlaceFireHydrantEntity> xyzAndSystemSList = new List<AutoPlaceFireHydrantEntity>();
			StoreDateInfoRepair.RevitDateGet(YjBaseCommand.Doc, xyzAndSystemSList);
			foreach (var item in xyzAndSystemSList)
			{
				foreach (var xyzandsystem in item.XyzAndSystem)
				{
					xYZs.Add(xyzandsystem.XYZ);
				}
			}

			// Water rooms are picked by name: any room in the active view whose name contains 水, S
			// or s.
			List<Room> waterRooms = new FilteredElementCollector(YjBaseCommand.Doc, YjBaseCommand.Doc.ActiveView.Id).WherePasses(new RoomFilter()).ToElements().Where(x => x.Name.Contains("水") || x.Name.Contains("S") || x.Name.Contains("s")).Cast<Room>().ToList();
			bool allIsOk = false;
			int isIsOkNum = 0;
			View currentView = YjBaseCommand.Doc.ActiveView;
			// A room counts as already served when it holds a pipe whose 系统类型 text contains 给水 and
			// whose end Z values, rounded to two decimals, differ, meaning the pipe is not
			// horizontal. Finding one in any room sets allIsOk, which skips all creation below;
			// isIsOkNum counts such rooms.
			foreach (var item in waterRooms)
			{
				List<Element> elements = utils.PipeInsideTheRoomBoundaryUtil.PipeInsideTheRoomBoundary(item, YjBaseCommand.Doc, currentView);
				if (elements != null && elements.Count > 0)
				{
					foreach (var item1 in elements)
					{
						if (item1 is Autodesk.Revit.DB.Plumbing.Pipe)
						{
							Autodesk.Revit.DB.Plumbing.Pipe Pipe = (item1 as Autodesk.Revit.DB.Plumbing.Pipe);
							if (Pipe.GetParameter("系统类型").AsValueString().Contains("给水"))
							{
								Line line = Pipe.GetCurve().GetLine();
								XYZ startPoint = line.GetEndPoint(0);
								XYZ endPoint = line.GetEndPoint(1);
								if (Math.Round(startPoint.Z, 2) - Math.Round(endPoint.Z, 2) == 0)
								{
									continue;
								}
								else
								{
									allIsOk = true;
									isIsOkNum++;
									break;
								}
							}
							else
							{
								continue;
							}
						}
						else
							continue;
					}
				}
				else
				{
					continue;
				}
			}
			if (!allIsOk)
			{
				//进房间管井边界获取方式
				DebugLog debugLog = new DebugLog("管井立管", SoftWareType.Warm);
				// Both builders are passed in as null and read right after the call, so
				// GetWaterRoomPolygonsMethod has to assign them.
				StringBuilder userGetWaterRoomPolygonsMethod = null;
				StringBuilder errorGetWaterRoomPolygonsMethod = null;
				//独立函数区域 数据：房间集合
				List<RouteGenerationInfo> resultList = GetWaterRoomPolygons.GetWaterRoomPolygonsMethod(YjBaseCommand.Doc, ref userGetWaterRoomPolygonsMethod, ref errorGetWaterRoomPolygonsMethod);
				if (userGetWaterRoomPolygonsMethod.Length > 0)
				{
					JtString.AddLine(userMessage, userGetWaterRoomPolygonsMethod);
				}
				if (errorGetWaterRoomPolygonsMethod.Length > 0)
				{
					JtString.AddLine(errorMessage, errorGetWaterRoomPolygonsMethod);
				}
				if (resultList != null && resultList.Count > 0)
				{
					//更新房间的几何信息
					StoreDateInfoRepair.RevitDateSet(YjBaseCommand.Doc, resultList);
					//过滤位置信息，只要水相关的房间
					resultList = GetWaterRoomPolygons.GetWaterRoomPolygonsByMajor(resultList, "水");

					if (resultList.First().resultCurve == null || resultList.First().resultCurve.Count == 0)
					{
						Autodesk.Revit.UI.TaskDialog.Show("a", "是空的");

					}

					// 停止计时
					StopWatchUtil.Stop();
					if (!allIsOk || (isIsOkNum != waterRooms.Count && isIsOkNum != 0))
					{
						if (resultList.First().resultCurve != null && resultList.First().resultCurve.Count > 0)
						{
							//独立函数完成：获取所有标高
							List<Element> levelResultSq = JtLevel.GetLevels(YjBaseCommand.Doc);
							List<Level> levelList = new List<Level>();
							foreach (Element item in levelResultSq)
							{
								Level level = YjBaseCommand.Doc.GetElement(item.Id) as Level;
								double levelZhi = JtElement.GetParameter(level, "立面").AsDouble();
								if (levelZhi < 0 || level.Name.Contains("屋顶") || level.Name.Contains("造型标高") || level.Name.Contains("屋面") || level.Name.Contains("机房") || level.Name.Contains("女儿"))
								{
									continue;
								}
								else
								{
									levelList.Add(level);
								}
							}
							//独立函数完成：过滤所有标高(由大到小)
							levelList = levelList.OrderByDescending(x => x.GetParameter("立面").AsDouble()).ToList();

							//构建类型
							List<FamilySymbol> familySymbols = new FilteredElementCollector(YjBaseCommand.Doc).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
							FamilySymbol page = null;
							FamilySymbol drainage = null;
							FamilySymbol tongQiMao = null;
							using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "载入族"))
							{
								//开启事务
								transaction.Start();
								foreach (FamilySymbol fSymbol in familySymbols)
								{
									if (fSymbol.FamilyName.Contains("排气阀"))
									{
										page = fSymbol;
									}
									if (fSymbol.FamilyName.Contains("地漏"))
									{
										drainage = fSymbol;
									}
									if (fSymbol.FamilyName.Contains("通气帽"))
									{
										tongQiMao = fSymbol;
									}
								}
								if (page != null)
								{
									if (!page.IsActive)
										page.Activate();
								}
								if (drainage != null)
								{
									if (!drainage.IsActive)
										drainage.Activate();
								}
								if (tongQiMao != null)
								{
									if (!tongQiMao.IsActive)
										tongQiMao.Activate();
								}
								transaction.Commit();
							}

							//管道类型筛选(构建类型其中的一种)
							List<MEPSystemType> MEPSystemTypss = AllSystemType(WaterSystemType.Water, YjBaseCommand.Doc);
							MEPSystemType messType1 = MEPSystemTypss.Where(x => x.Name.Contains("J1区给水")).FirstOrDefault();
							MEPSystemType messType2 = MEPSystemTypss.Where(x => x.Name.Contains("J2区给水")).FirstOrDefault();
							MEPSystemType messType3 = MEPSystemTypss.Where(x => x.Name.Contains("J3区给水")).FirstOrDefault();
							MEPSystemType messType4 = MEPSystemTypss.Where(x => x.Name.Contains("J4区给水")).FirstOrDefault();
							List<MEPCurveType> MEPCurveTypes = AllPipeType(Profession.Water, YjBaseCommand.Doc);
							MEPCurveType pipeTypesPPR = MEPCurveTypes.Where(x => x.Name.Contains("PP-R")).FirstOrDefault();
							//管道类型筛选(废水立管)
							List<PipingSystemType> pipingSystemTypes = new FilteredElementCollector(YjBaseCommand.Doc).OfCategory(BuiltInCategory.OST_PipingSystem).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>().Where(x => x.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM).AsString().Contains("其他")).ToList();
							PipingSystemType pipingSystemType = pipingSystemTypes.Where(x => x.Name.Contains("FS废水")).FirstOrDefault();
							double mixElevation = double.MaxValue;

							Level minLeve = null;
							// mixElevation ends as the lowest elevation among levels named with
							// 屋顶, 屋面 or 机房, and minLeve as that level. If there is none, minLeve
							// stays null and the waste riser is not created.
							foreach (Element item in levelResultSq)
							{

								if (item.Name.Contains("屋顶") || item.Name.Contains("屋面") || item.Name.Contains("机房"))
								{
									double dx = JtElement.GetParameter(item, "立面").AsDouble();
									if (dx < mixElevation)
									{
										mixElevation = dx;
										minLeve = item as Level;
									}
								}
							}

							foreach (RouteGenerationInfo routGenerationInfo in resultList)
							{
								if (routGenerationInfo.resultCurve != null && routGenerationInfo.resultCurve.Count > 0)
								{
									//房间名字之类信息
									Room room = routGenerationInfo.waterRoom;

									Dictionary<string, DFWaterRoomPartitionInfo> dic = new Dictionary<string, DFWaterRoomPartitionInfo>();

									XYZ roopAndDoorXyz = room.GetPoint();
									// Rooms stacked at this pipe well's point form the vertical
									// shaft. If any water-named room in the shaft already holds a
									// non-horizontal 给水 pipe, the whole shaft is skipped.
									List<Room> nextDeleteRoom1 = JtRoom.GetVerticalRooms(YjBaseCommand.Doc, roopAndDoorXyz);
									//判断竖向房间内是否已有给水立管
									bool isAll = false;
									foreach (Room item in nextDeleteRoom1)
									{
										if (item.Name.Contains("S") || item.Name.Contains("s") || item.Name.Contains("水"))
										{
											View currentView1 = YjBaseCommand.Doc.ActiveView;
											List<Element> elements = PipeInsideTheRoomBoundary(item, YjBaseCommand.Doc, currentView1);
											if (elements != null && elements.Count > 0)
											{
												foreach (Element item1 in elements)
												{
													if (item1 is Autodesk.Revit.DB.Plumbing.Pipe)
													{
														Autodesk.Revit.DB.Plumbing.Pipe Pipe = (item1 as Autodesk.Revit.DB.Plumbing.Pipe);

														if (Pipe.GetParameter("系统类型").AsValueString().Contains("给水"))
														{
															Line line = Pipe.GetCurve().GetLine();
															XYZ startPoint = line.GetEndPoint(0);
															XYZ endPoint = line.GetEndPoint(1);
															if (Math.Round(startPoint.Z, 2) - Math.Round(endPoint.Z, 2) == 0)
															{
																continue;
															}
															else
															{
																isAll = true;
																break;
															}
														}
														else
														{
															continue;
														}
													}
													else
														continue;
												}
											}
											else
											{
												continue;
											}
											if (isAll)
											{
												break;
											}
										}
									}
									if (isAll)
									{
										continue;
									}

									List<ElementId> elementIds = new List<ElementId>();
									nextDeleteRoom1.ForEach(x => elementIds.Add(x.Id));

									List<DFWaterRoomPartitionInfo> dFWaterRoomPartitionInfos = new List<DFWaterRoomPartitionInfo>();
									// Keeps only the partition infos for rooms in this shaft,
									// ordered by endElevation, so zone numbers follow height.
									// Example: infos ending at 30, 60 and 90 with modes 市政给水, A给水
									// and B给水 become keys 市政给水, 第2分区 and 第3分区. Modes not
									// containing 给水 are ignored. A second exact 市政给水 entry makes
									// Add throw.
									foreach (DFWaterRoomPartitionInfo item in selectWaterRoomPartitionInfos)
									{
										if (elementIds.Contains(new ElementId(item.waterRoomId)))
										{
											dFWaterRoomPartitionInfos.Add(item);
										}
										else
										{
											continue;
										}
									}

									dFWaterRoomPartitionInfos = dFWaterRoomPartitionInfos.OrderBy(x => x.endElevation).ToList();
									int num = 2;
									foreach (DFWaterRoomPartitionInfo item in dFWaterRoomPartitionInfos)
									{
										if (item.supplyMode.Equals("市政给水"))
										{
											dic.Add("市政给水", item);
										}
										else if (item.supplyMode.Contains("给水"))
										{
											dic.Add("第" + num + "分区", item);
											num += 1;
										}
										else
										{
											continue;
										}
									}
									Level level = new FilteredElementCollector(YjBaseCommand.Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().Where(x => x.Name.Contains("B1")).FirstOrDefault();

									//管井的边界线
									Dictionary<Room, List<Curve>> roomCurveDictionary = new Dictionary<Room, List<Curve>>();
									// Merges the room's boundary loops into one curve list and
									// passes it to SplitRectangle.HandleCurves before the
									// four-line test below.
									roomCurveDictionary.Add(routGenerationInfo.waterRoom, routGenerationInfo.resultCurve);
									List<List<Curve>> roomCurveLoops = JtRoom.GetCurve(roomCurveDictionary.Keys.First());
									List<Curve> roomCurves = JtElementId.MergeCollection<Curve>(roomCurveLoops);
									SplitRectangle.HandleCurves<Curve>(roomCurves);
									StringBuilder problemMessage = new StringBuilder();

									//门所在的空间
									View roomViewPlan = JtElement.GetViewPlan(room, YjBaseCommand.Doc, null, "给排水建模平面", null);
									List<Element> roomElements = utils.PipeInsideTheRoomBoundaryUtil.PipeInsideTheRoomBoundary(room, YjBaseCommand.Doc, roomViewPlan);
									bool ispd = false;

									// A non-horizontal 家用冷水 pipe (by 系统分类) marks the room as
									// already served, and the room is skipped. A 消防 pipe records
									// its evaluated point at Z = 0 as the hydrant location.
									if (roomElements != null && roomElements.Count > 0)
									{
										foreach (Element item1 in roomElements)
										{
											if (item1 is Autodesk.Revit.DB.Plumbing.Pipe)
											{
												Autodesk.Revit.DB.Plumbing.Pipe Pipe = (item1 as Autodesk.Revit.DB.Plumbing.Pipe);
												if (Pipe.GetParameter("系统分类").AsString().Contains("家用冷水"))
												{
													Curve curve = Pipe.GetCurve();
													if (Math.Round(curve.GetEndPoint(0).Z, 2) != Math.Round(curve.GetEndPoint(1).Z, 2))
													{
														ispd = true;
														break;
													}
												}
												else if (Pipe.GetParameter("系统分类").AsString().Contains("消防"))
												{

													fireHydrantPipe = (item1 as Autodesk.Revit.DB.Plumbing.Pipe).GetCurve().GetEvaluate();
													fireHydrantPipe = fireHydrantPipe.UniteZ(0);
												}
												else
												{
													continue;
												}
											}
										}
									}
									if (ispd)
									{
										continue;
									}
									Autodesk.Revit.DB.Plumbing.Pipe fsPipe = null;

									//立管顶部连接楼层
									FamilyInstance door1 = JtRoom.GetDoors(room, YjBaseCommand.Doc).FirstOrDefault();
									int num2 = 0;
									string unitInfo = JtElement.GetParameter(room, "单元信息").AsString();
									View viewPlan = JtElement.GetViewPlan(room, YjBaseCommand.Doc, null, "给排水建模平面", null);
									List<FamilyInstance> familyInstances = new FilteredElementCollector(YjBaseCommand.Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_Doors).
										OfClass(typeof(FamilyInstance)).Where(x => JtElement.GetParameter(x, "所属户型") != null && JtElement.GetParameter(x, "所属户型").AsString() != null).Cast<FamilyInstance>().ToList();
									// Looks at each door in the room's plan that has a 所属户型 value
									// and reads 单元信息 from its to-room, or else its from-room. num2
									// counts doors in the same unit as this room. Each door whose
									// room has no value adds a user message.
									string s = null;
									foreach (FamilyInstance item1 in familyInstances)
									{
										if (item1.ToRoom != null)
										{
											s = JtElement.GetParameter(item1.ToRoom, "单元信息").AsString();
										}
										else if (item1.FromRoom != null)
										{
											s = JtElement.GetParameter(item1.FromRoom, "单元信息").AsString();
										}
										else
											continue;
										if (s == null)
										{

											JtString.AddLine(userMessage, room.Id?.ToString() + "该房间没有单元信息信息，请检查");
										}
										else
										{
											if (s.Equals(unitInfo))
											{
												num2 += 1;
											}
										}
									}
									Dictionary<int, XYZ> pointsList = null;
									if (door1 != null)
									{
										bool isOks = true;
										Autodesk.Revit.DB.Plumbing.Pipe pipe = null;

										// Repeats NoAndLine's create, measure and delete sequence
										// with the J4 system type and the PP-R pipe type, but
										// halves the outer diameter here.
										using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "创建管道后回滚"))
										{
											transaction.Start();
											XYZ start = new XYZ(1, 1, 0);
											XYZ end = new XYZ(1, 1, 3);
											pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, messType4.Id, pipeTypesPPR.Id, YjBaseCommand.Doc.ActiveView.GenLevel.Id, start, end);
											pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(70));
											transaction.Commit();
										}
										double radius = pipe.GetParameter("外径").AsDouble() / 2;
										using (Transaction transaction1 = new Transaction(YjBaseCommand.Doc, "创建管道后回滚"))
										{
											transaction1.Start();
											YjBaseCommand.Doc.Delete(pipe.Id);
											transaction1.Commit();
										}
										// Only a boundary of exactly four lines gets risers;
										// anything else is reported.
										if (roomCurves.Count == 4)
										{
											door1 = JtRoom.GetDoors(roomCurveDictionary.First().Key, YjBaseCommand.Doc).First();
											if (roomCurveDictionary.First().Value != null && roomCurves != null)
											{
												// The first stored hydrant point that lies inside
												// the room polygon, tested at the boundary's height,
												// replaces any point taken from a 消防 pipe.
												foreach (XYZ hydrantPoint in xYZs)
												{
													if (JtXYZ.IsInPolygon<Curve>(JtXYZ.UniteZ(hydrantPoint, JtCurve.GetEvaluate(roomCurves.First()).Z), roomCurves, false))
													{
														fireHydrantPipe = hydrantPoint;
														break;
													}
												}
												//进房间墙壁
												pointsList = NoAndLine(door1, roomCurveDictionary.First().Value, roomCurves, fireHydrantPipe, ref problemMessage, ref isOks);
												pointsList = pointsList.OrderByDescending(o => o.Key).ToDictionary(p => p.Key, o => o.Value);
											}

											Line curveLine = JtFamilyInstance.GetWinDoorLine(door1);
											Line lastParallelLine = null;
											double maxPointDistance = double.MinValue;
											XYZ firstWinDoorLinePoint = door1.GetPoint();
											XYZ directionPoint = curveLine.Direction;
											Line newAxisDirectionLine = null;
											Line parallelLine = null;
											Line verticalLine = null;
											// Splits the boundary lines into one parallel and one
											// perpendicular to the door line, with the last of
											// each kind winning. Both must exist for the first
											// spacing check.
											foreach (Curve curve in roomCurves)
											{
												Line line = curve.GetLine();
												if (JtLine.IsParallel(line, curveLine))
												{
													parallelLine = line;
												}
												else
												{
													verticalLine = line;
												}
											}
											if (verticalLine != null && parallelLine != null)
											{
												// lastParallelLine is the split curve parallel to
												// the door that lies farthest from it. If its
												// distance from the door point exceeds ToFoot(650)
												// and there is at least one point, the axis is
												// anchored at the last riser point. If the distance
												// exceeds ToFoot(500), the axis is anchored
												// ToFoot(500) past that far line. Otherwise the
												// spacing is reported as too small.
												foreach (Curve curve in roomCurveDictionary.First().Value)
												{
													Line line = curve.GetLine();
													if (JtLine.IsParallel(curveLine, line))
													{
														if (JtLine.GetDistance(curveLine, line) > maxPointDistance)
														{
															maxPointDistance = JtLine.GetDistance(curveLine, line);
															lastParallelLine = line;
														}
														else
															continue;
													}
													else
														continue;
												}

												if (lastParallelLine != null)
												{
													lastParallelLine.MakeUnbound();
													if (pointsList.Count > 0 && lastParallelLine.Distance(firstWinDoorLinePoint) > UnitConversion.ToFoot(650))
													{
														XYZ lastPointKeyValue = pointsList.First().Value + UnitConversion.ToFoot(700) * directionPoint;
														newAxisDirectionLine = Line.CreateBound(pointsList.First().Value, lastPointKeyValue);
														newAxisDirectionLine.MakeUnbound();
													}
													else if (lastParallelLine.Distance(firstWinDoorLinePoint) > UnitConversion.ToFoot(500))
													{
														XYZ projectOnlyCurvePoint = lastParallelLine.Project(firstWinDoorLinePoint).XYZPoint;
														XYZ lineDirection = Line.CreateBound(firstWinDoorLinePoint, projectOnlyCurvePoint).Direction;
														XYZ checkXYZ = projectOnlyCurvePoint + UnitConversion.ToFoot(500) * lineDirection;
														XYZ lastPointKeyValue = checkXYZ + UnitConversion.ToFoot(700) * directionPoint;
														newAxisDirectionLine = Line.CreateBound(checkXYZ, lastPointKeyValue);
														newAxisDirectionLine.MakeUnbound();

													}

													else
														problemMessage.Append(">" + room.Id?.ToString() + "管井之间的间距太小，立管无法放置，请检查");
												}
											}
											else
											{
												problemMessage.Append(">" + room.Id?.ToString() + "管井内没有找到与管井门垂直的管线，可能存在问题，请检查");
											}

											// Runs the same spacing test again on the current
											// lastParallelLine, but this time offsets from the far
											// line toward the door. A null line is reported as a
											// problem with the line opposite the door.
											if (lastParallelLine != null)
											{
												lastParallelLine.MakeUnbound();
												if (pointsList.Count > 0 && lastParallelLine.Distance(firstWinDoorLinePoint) > UnitConversion.ToFoot(650))
												{
													XYZ lastPointKeyValue = pointsList.First().Value + UnitConversion.ToFoot(700) * directionPoint;
													newAxisDirectionLine = Line.CreateBound(pointsList.First().Value, lastPointKeyValue);
													newAxisDirectionLine.MakeUnbound();
												}
												else if (lastParallelLine.Distance(firstWinDoorLinePoint) > UnitConversion.ToFoot(500))
												{
													XYZ projectOnlyCurvePoint = lastParallelLine.Project(firstWinDoorLinePoint).XYZPoint;
													XYZ lineDirection = Line.CreateBound(projectOnlyCurvePoint, firstWinDoorLinePoint).Direction;
													XYZ checkPoint = projectOnlyCurvePoint + UnitConversion.ToFoot(500) * lineDirection;
													XYZ lastPointKeyValue = checkPoint + UnitConversion.ToFoot(700) * directionPoint;
													newAxisDirectionLine = Line.CreateBound(checkPoint, lastPointKeyValue);
													newAxisDirectionLine.MakeUnbound();
												}

												else
													problemMessage.Append(">" + room.Id?.ToString() + "管井之间的间距太小，立管无法放置，请检查");
											}
											else
											{
												problemMessage.Append(">" + room.Id?.ToString() + "内门对面的平行线存在问题，请检查");

											}

											//管线插入点获取方式
											pointsList = pointsList.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);

											// 生成立管
											dic = dic.OrderBy(o => o.Value.startElevation).ToDictionary(p => p.Key, o => o.Value);
											// j is the key of the next free point. Each supply
											// riser takes point j and then increments it; the
											// waste riser takes point j without incrementing.
											// Example: zones 市政给水 and 第2分区 use points 1 and 2, and
											// the waste riser uses 3. A key whose point j does not
											// exist creates nothing, and a zone that breaks out on
											// a missing type leaves its point to the next key.
											int j = 1;
											using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "创建"))
											{
												transaction.Start();
												dic.Add("废水", null);
												foreach (var key in dic.Keys)
												{
													foreach (var index in pointsList.Keys)
													{
														XYZ xyz1 = pointsList[index];
														if (index == j)
														{

															// Every riser starts at Z = ToFoot(-500), at the X/Y
															// of its point.
															XYZ firstPoint = new XYZ(xyz1.X, xyz1.Y, UnitConversion.ToFoot(-500));
															if (key.Equals("废水"))
															{
																if (minLeve != null && (mixElevation != 0 || mixElevation != double.MaxValue))
																{
																	// The waste riser rises to 2200 mm above the lowest
																	// roof-type level and gets diameter ToFoot(75). A
																	// 通气帽 vent cap is placed at its top on the pipe's
																	// start level and joined by PipeConToInstance.
																	// fsPipe records the riser for the drain work below.
																	XYZ twoPoint = new XYZ(xyz1.X, xyz1.Y, mixElevation + JtUnitConversion.MmToFoot(2200));
																	Autodesk.Revit.DB.Plumbing.Pipe pip1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipingSystemType.Id, pipeTypesPPR.Id, YjBaseCommand.Doc.ActiveView.GenLevel.Id, firstPoint, twoPoint);
																	pip1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
																	FamilyInstance familyInstance = YjBaseCommand.Doc.Create.NewFamilyInstance(twoPoint, tongQiMao, YjBaseCommand.Doc.GetElement(pip1.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM).AsElementId()), StructuralType.NonStructural);
																	JtElement.GetParameter(familyInstance, "公称半径").Set(UnitConversion.ToFoot(70));
																	PipeWellRiserBranchCmd.PipeConToInstance(twoPoint, pip1, familyInstance);
																	fsPipe = pip1;
																}
																else
																{
																	problemMessage.Append(">获取屋顶层时出现问题，请检查");
																}
																break;
															}

															List<int> dfprootLevels = dic[key].systemLevels;
															List<Level> dfproot = new List<Level>();
															foreach (int item3 in dfprootLevels)
															{
																Level levelLy = YjBaseCommand.Doc.GetElement(new ElementId(item3)) as Level;
																dfproot.Add(levelLy);
															}
															dfproot = dfproot.OrderBy(x => JtElement.GetParameter(x, "立面").AsDouble()).ToList();
															MEPSystemType messType = null;
															// Keys beyond 第4分区 match no system type; such a
															// zone is reported and gets no riser.
															if (key.Contains("市政"))
															{
																messType = messType1;
															}
															else if (key.Contains("第2分区"))
															{
																messType = messType2;
															}
															else if (key.Contains("第3分区"))
															{
																messType = messType3;
															}
															else if (key.Contains("第4分区"))
															{
																messType = messType4;
															}
															if (messType == null)
															{
																problemMessage.Append(">" + room.Id?.ToString() + "没有找到" + key + "对应的给水系统类型，请检查");
																break;
															}


															// The zone's top is found from its endElevation. If
															// a level sits at exactly that elevation, the riser
															// stops 500 mm below the level GetTopLevel returns
															// for it; otherwise it rises 2200 mm above
															// endElevation. The comparison is exact equality, so
															// a tiny mismatch finds no level. Example: end level
															// 29.53 ft and next level 39.37 ft give a top of
															// 39.37 − 1.64 = 37.73 ft.
															Level maxLevel1 = null;
															List<Level> dflowerLevels = new List<Level>();
															foreach (int item3 in dic[key].systemLevels)
															{

																Level levelLy = YjBaseCommand.Doc.GetElement(new ElementId(item3)) as Level;
																dflowerLevels.Add(levelLy);
															}
															dflowerLevels = dflowerLevels.OrderByDescending(x => JtElement.GetParameter(x, "立面").AsDouble()).ToList();
															maxLevel1 = dflowerLevels.First();
															double messEleva = dic[key].endElevation;
															Level resultLeve = null;
															List<Element> resL = JtLevel.GetLevels(YjBaseCommand.Doc);
															foreach (Element element in resL)
															{
																Level lvv = element as Level;
																if (lvv.Elevation == messEleva)
																{
																	resultLeve = JtLevel.GetTopLevel(lvv, YjBaseCommand.Doc);
																}
															}
															double maxHight = 0;
															if (resultLeve == null || resultLeve.Id == null)
															{
																maxHight = dic[key].endElevation + JtUnitConversion.MmToFoot(2200);
															}
															else
															{
																maxHight = resultLeve.Elevation - JtUnitConversion.MmToFoot(500);
															}

															XYZ topPoint = new XYZ(firstPoint.X, firstPoint.Y, maxHight);
															Autodesk.Revit.DB.Plumbing.Pipe pip2 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, messType.Id, pipeTypesPPR.Id, YjBaseCommand.Doc.ActiveView.GenLevel.Id, firstPoint, topPoint);
															pip2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(70));
															//排气阀
															FamilyInstance valveInstance = YjBaseCommand.Doc.Create.NewFamilyInstance(topPoint, page, YjBaseCommand.Doc.GetElement(pip2.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM).AsElementId()), StructuralType.NonStructural);
															using (SubTransaction subTransaction = new SubTransaction(YjBaseCommand.Doc))
															{
																subTransaction.Start();
																Line rotateAxis = Line.CreateBound(topPoint, new XYZ(topPoint.X, topPoint.Y - 1, topPoint.Z));
																ElementTransformUtils.RotateElement(YjBaseCommand.Doc, valveInstance.Id, rotateAxis, 1.5707970000000002);
																subTransaction.Commit();
															}
															if (JtElement.GetParameter(valveInstance, "公称直径") != null)
															{
																JtElement.GetParameter(valveInstance, "公称直径").Set(JtUnitConversion.MmToFoot(70));
															}
															PipeWellRiserBranchCmd.PipeConToInstance(topPoint, pip2, valveInstance);
															j++;
															break;

														}
													}
												}
												// Reports when the well produced fewer points than
												// the keys plus one. Whatever was placed is still
												// committed.
												if (pointsList.Count < dic.Count + 1)
												{
													problemMessage.Append(">" + room.Id?.ToString() + "管井内缺少分区得放置点位，放置完毕后请检查");
												}

												transaction.Commit();
											}
										}
										else
										{
											problemMessage.Append(">" + room.Id?.ToString() + "管井属于不规则区域或者没有处理掉共线，请检查");
										}
									}
									else
									{
										problemMessage.Append(">" + room.Id?.ToString() + "管井门存在问题，请检查");

									}
									if (problemMessage.Length > 0)
									{
										JtString.AddLine(errorMessage, problemMessage);
									}

									//废水横管与地漏
									List<Autodesk.Revit.DB.Plumbing.Pipe> branchPipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
									if (fsPipe != null)
									{
										using (Transaction transaction = new Transaction(YjBaseCommand.Doc, "afsd"))
										{
											transaction.Start();
											// Boundary intersection points are flattened to Z = 0.
											// fsDirectionLine runs from the waste riser's
											// evaluated point toward the boundary point chosen by
											// WaterXyz.GetFarPointByPoint, and gives the drain's
											// default direction.
											List<List<XYZ>> boundaryIntersections = JtRoom.GetBoundaryIntersection(room, YjBaseCommand.Doc);
											List<XYZ> boundaryPoints = new List<XYZ>();
											foreach (XYZ intersection in JtElementId.MergeCollection<XYZ>(boundaryIntersections))
											{
												XYZ boundaryPoint = intersection;
												boundaryPoint = JtXYZ.UniteZ(boundaryPoint, 0);
												boundaryPoints.Add(boundaryPoint);
											}
											XYZ fsCenter = JtCurve.GetEvaluate(JtElement.GetCurve(fsPipe));
											fsCenter = JtXYZ.UniteZ(fsCenter, boundaryPoints.First().Z);
											XYZ farPoint = WaterXyz.GetFarPointByPoint(fsCenter, boundaryPoints);
											Line fsDirectionLine = Line.CreateBound(fsCenter, new XYZ(farPoint.X, farPoint.Y, fsCenter.Z));
											// fsIndex is the key just before the riser point that
											// matches the waste riser, meaning the previous riser
											// in placement order. previousPoint is that
											// neighbouring riser.
											int fsIndex = 0;
											foreach (KeyValuePair<int, XYZ> keyValue in pointsList)
											{
												fsCenter = JtXYZ.UniteZ(fsCenter, keyValue.Value.Z);
												if (keyValue.Value.IsAlmostEqualTo(fsCenter))
												{
													fsIndex = keyValue.Key;
													fsIndex--;
													break;
												}
											}
											XYZ previousPoint = null;
											foreach (KeyValuePair<int, XYZ> keyValue in pointsList)
											{
												if (keyValue.Key == fsIndex)
												{
													previousPoint = keyValue.Value;
												}
												else
												{
													continue;
												}
											}
											previousPoint = JtXYZ.UniteZ(previousPoint, fsDirectionLine.GetEndPoint(0).Z);
											XYZ projectPoint = JtXYZ.GetProject(previousPoint, fsDirectionLine);
											// The drain sits ToFoot(300) from the waste riser
											// along fsDirectionLine, unless the neighbouring riser
											// lies within 200 mm of that line. In that case the
											// direction bends toward a point 100 mm from the
											// neighbour toward the line. Example: a neighbour 150
											// mm off the line gives a target 50 mm short of the
											// line, beside that neighbour.
											XYZ drainPoint = null;
											if (JtXYZ.IsInLine(projectPoint, fsDirectionLine, false))
											{
												if (projectPoint.DistanceTo(previousPoint) > 200 / 304.8)
												{
													drainPoint = fsCenter + UnitConversion.ToFoot(300) * fsDirectionLine.Direction;
												}
												else
												{
													XYZ offsetDirection = Line.CreateBound(previousPoint, projectPoint).Direction;
													XYZ offsetPoint = previousPoint + 100 / 304.8 * offsetDirection;
													offsetPoint = JtXYZ.UniteZ(offsetPoint, fsCenter.Z);
													XYZ drainDirection = Line.CreateBound(fsCenter, offsetPoint).Direction;
													drainPoint = fsCenter + UnitConversion.ToFoot(300) * drainDirection;
												}
											}
											else
											{
												drainPoint = fsCenter + UnitConversion.ToFoot(300) * fsDirectionLine.Direction;
											}
											Line fsLine = JtCurve.GetLine(JtElement.GetCurve(fsPipe));
											int levelIndex = 1;
											using (SubTransaction subTransaction = new SubTransaction(YjBaseCommand.Doc))
											{
												subTransaction.Start();
												Connector drainConnector = null;
												XYZ drainOrigin = null;
												// Each remaining floor level, highest first, gets a
												// drain at drainPoint on its elevation with a
												// ToFoot(75) outlet. The drain's first connector is
												// treated as its outlet.
												foreach (Level floorLevel in levelList)
												{
													double floorElevation = JtElement.GetParameter(floorLevel, "立面").AsDouble();
													//创建地漏
													FamilyInstance floorDrain = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, new XYZ(drainPoint.X, drainPoint.Y, floorElevation), drainage, floorLevel, 0);
													JtElement.GetParameter(floorDrain, "出口直径").Set(UnitConversion.ToFoot(75));
													foreach (Connector connector in floorDrain.MEPModel.ConnectorManager.Connectors)
													{
														drainConnector = connector;
														drainOrigin = drainConnector.Origin;
														break;
													}
													// Runs once, on the first (highest) floor. It builds
													// basement drains for water-named rooms in the same
													// shaft whose level elevation is negative.
													if (levelIndex == 1)
													{
														//地下室楼层
														List<Room> verticalRoom = JtRoom.GetVerticalRooms(YjBaseCommand.Doc, roopAndDoorXyz);
														List<Level> verticalLevel = new List<Level>();
														List<Level> horizontalLevel = new List<Level>();
														foreach (Room roomTemp in verticalRoom)
														{
															if (roomTemp.Name.Contains("水") || roomTemp.Name.Contains("s") || roomTemp.Name.Contains("S"))
															{
																Level level1 = roomTemp.Level;
																horizontalLevel.Add(level1);
															}
														}

														foreach (Level levelTemp in horizontalLevel)
														{
															if (JtElement.GetParameter(levelTemp, "立面").AsDouble() < 0)
															{
																verticalLevel.Add(levelTemp);
															}
															else
															{
																continue;
															}
														}
														Autodesk.Revit.DB.Plumbing.Pipe pipeLince = null;
														// With several basement levels, the top one gets a
														// drain at the waste riser's start X/Y, feeding a
														// pipe down to 400 mm below the lowest basement
														// level. Each other basement drain drops 200 mm and
														// runs horizontally to that main pipe's X/Y, where
														// an elbow joins the two. A tee is added when a
														// collected pipe spans that height. The lowest pipe
														// by midpoint becomes pipeLince.
														if (verticalLevel != null && verticalLevel.Count > 1)
														{
															List<Autodesk.Revit.DB.Plumbing.Pipe> pipes = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
															verticalLevel = verticalLevel.OrderByDescending(x => JtElement.GetParameter(x, "立面").AsDouble()).ToList();
															double topNum = JtElement.GetParameter(verticalLevel.First(), "立面").AsDouble();
															double lowNum = JtElement.GetParameter(verticalLevel.Last(), "立面").AsDouble();
															XYZ startPoint = fsLine.GetEndPoint(0);
															XYZ polint = new XYZ(startPoint.X, startPoint.Y, topNum);
															XYZ polint1 = new XYZ(startPoint.X, startPoint.Y, lowNum - JtUnitConversion.MmToFoot(400));
															FamilyInstance familyInstance = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, polint, drainage, verticalLevel.First(), 0);
															familyInstance.GetParameter("出口直径").Set(UnitConversion.ToFoot(75));

															Connector conn = null;
															foreach (Connector outletConnector in familyInstance.MEPModel.ConnectorManager.Connectors)
															{
																conn = outletConnector;
																break;
															}
															Autodesk.Revit.DB.Plumbing.Pipe pip1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipeTypesPPR.Id, verticalLevel.First().Id, conn, polint1);
															pip1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipingSystemType.Id);
															pip1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
															pipes.Add(pip1);
															foreach (Level level11 in verticalLevel)
															{
																if (level11.Id == verticalLevel.First().Id)
																{
																	continue;
																}
																double polintHight = JtElement.GetParameter(level11, "立面").AsDouble();
																//创建地漏
																FamilyInstance familyInstance11 = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, new XYZ(drainPoint.X, drainPoint.Y, polintHight), drainage, level11, 0);
																familyInstance11.GetParameter("出口直径").Set(UnitConversion.ToFoot(75));
																foreach (Connector outletConnector in familyInstance11.MEPModel.ConnectorManager.Connectors)
																{
																	XYZ originllxx = new XYZ(drainPoint.X, drainPoint.Y, polintHight - JtUnitConversion.MmToFoot(200));
																	var pip11 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipeTypesPPR.Id, level11.Id, outletConnector, originllxx);
																	pip11.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipingSystemType.Id);
																	pip11.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
																	double cException = polintHight - JtUnitConversion.MmToFoot(200);
																	XYZ cExceptionPoint = new XYZ(polint1.X, polint1.Y, cException);
																	Autodesk.Revit.DB.Plumbing.Pipe pip13 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipingSystemType.Id, pipeTypesPPR.Id, YjBaseCommand.Doc.ActiveView.GenLevel.Id, originllxx, cExceptionPoint);
																	pip13.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipingSystemType.Id);
																	pip13.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
																	WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, pip11, pip13, out StringBuilder riserElbowError, out StringBuilder riserElbowUser);
																	if (riserElbowError.Length > 0)
																	{
																		JtString.AddLine(errorMessage, riserElbowError);
																	}
																	if (riserElbowUser.Length > 0)
																	{
																		JtString.AddLine(userMessage, riserElbowUser);
																	}
																	foreach (Autodesk.Revit.DB.Plumbing.Pipe existPipe in pipes)
																	{
																		XYZ existStart = JtCurve.GetLine(JtElement.GetCurve(existPipe)).GetEndPoint(0);
																		XYZ existEnd = JtCurve.GetLine(JtElement.GetCurve(existPipe)).GetEndPoint(1);
																		if ((existStart.Z > cExceptionPoint.Z && existEnd.Z < cExceptionPoint.Z) || (existStart.Z < cExceptionPoint.Z && existEnd.Z > cExceptionPoint.Z))
																		{
																			MEPCurve teePipe = null;
																			MEPCurve mainPipe = pip1;
																			MEPCurve branchPipe = pip13;
																			MEPCurveLinkUtils.NewTeeFitting(YjBaseCommand.Doc, ref mainPipe, branchPipe, ref teePipe);
																			pipes.Add(teePipe as Autodesk.Revit.DB.Plumbing.Pipe);
																			break;
																		}
																	}
																	break;
																}
																pipes = pipes.OrderBy(x => JtCurve.GetEvaluate(JtElement.GetCurve(x)).Z).ToList();
																pipeLince = pipes.First();
															}
														}
														else if (verticalLevel != null && verticalLevel.Count == 1)
														{
															double polintHight = JtElement.GetParameter(verticalLevel.First(), "立面").AsDouble();
															//创建地漏
															FamilyInstance familyInstance11 = WaterFamilyInstance.CreateInstance(YjBaseCommand.Doc, new XYZ(drainPoint.X, drainPoint.Y, polintHight), drainage, verticalLevel.First(), 0);
															familyInstance11.GetParameter("出口直径").Set(UnitConversion.ToFoot(75));
															foreach (Connector outletConnector in familyInstance11.MEPModel.ConnectorManager.Connectors)
															{
																XYZ z = new XYZ(0, 0, 1);
																XYZ origin11 = outletConnector.Origin;
																XYZ originllxx = origin11 - JtUnitConversion.MmToFoot(200) * z;
																var pip11 = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipeTypesPPR.Id, verticalLevel.First().Id, outletConnector, originllxx);
																pip11.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(pipingSystemType.Id);
																pip11.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
																pipeLince = pip11;
															}
														}
														// Records the chosen basement pipe for RevitDateSet.
														// The levelIndex increment keeps this block from
														// running for later floors.
														if (pipeLince != null && pipeLince.Id != null)
														{
															undergroundPipes.Add(pipeLince);
														}
														levelIndex++;
													}
													// On each floor, the drain outlet drops 400 mm and
													// then runs horizontally to the waste riser's
													// evaluated X/Y at that height; an elbow joins the
													// two pipes. The horizontal pipe is kept for the tee
													// step.
													XYZ drainBottom = new XYZ(drainOrigin.X, drainOrigin.Y, floorElevation - UnitConversion.ToFoot(400));
													Autodesk.Revit.DB.Plumbing.Pipe verticalPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipingSystemType.Id, pipeTypesPPR.Id, floorLevel.Id, drainConnector.Origin, drainBottom);
													verticalPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
													foreach (Connector pipeConnector in verticalPipe.ConnectorManager.Connectors)
													{
														if (JtXYZ.IsEqual(pipeConnector.Origin, drainConnector.Origin, 0.001))
														{
															pipeConnector.ConnectTo(drainConnector);
															break;
														}
													}
													XYZ fsPoint = JtCurve.GetEvaluate(fsLine);
													fsPoint = JtXYZ.UniteZ(fsPoint, drainBottom.Z);
													Autodesk.Revit.DB.Plumbing.Pipe horizontalPipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(YjBaseCommand.Doc, pipingSystemType.Id, pipeTypesPPR.Id, floorLevel.Id, drainBottom, fsPoint);
													horizontalPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(UnitConversion.ToFoot(75));
													WaterPipe.CreateElbowInstance(YjBaseCommand.Doc, verticalPipe, horizontalPipe, out StringBuilder elbowError, out StringBuilder elbowUser);
													if (elbowError.Length > 0)
													{
														JtString.AddLine(errorMessage, elbowError);
													}
													if (elbowUser.Length > 0)
													{
														JtString.AddLine(userMessage, elbowUser);
													}
													branchPipes.Add(horizontalPipe);
												}
												subTransaction.Commit();
											}
											// Each branch is teed into the waste riser in its own
											// sub-transaction. A failing tee is swallowed and its
											// sub-transaction still commits, so the remaining
											// branches are still tried. mainCurve is set to fsPipe
											// anew for each branch, since it is passed by ref.
											try
											{
												foreach (Autodesk.Revit.DB.Plumbing.Pipe horizontal in branchPipes)
												{
													using (SubTransaction teeTransaction = new SubTransaction(YjBaseCommand.Doc))
													{
														teeTransaction.Start();
														MEPCurve teeFitting = null;
														MEPCurve mainCurve = fsPipe;
														MEPCurve branchCurve = horizontal;
														try
														{
															MEPCurveLinkUtils.NewTeeFitting(YjBaseCommand.Doc, ref mainCurve, branchCurve, ref teeFitting);
														}
														catch (Exception)
														{
														}
														teeTransaction.Commit();
													}
												}
											}
											catch (Exception ex)
											{
												JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex, null));
											}
											transaction.Commit();
										}
									}
									else
									{
										JtString.AddLine(errorMessage, "<创建废水立管时出现错误，请检查");
									}
									fireHydrantPipe = null;
								}
								else
								{
									JtString.AddLine(errorMessage, "分割线未生成出来");
								}
							}
						}
						else
						{
							JtString.AddLine(errorMessage, "分割线未生成出来");
						}
						// Errors are logged and shown here; DoWork later shows dialogs from the
						// same builders.
						if (errorMessage.Length > 0)
						{
							debugLog.Error(errorMessage.ToString());
							JtTaskDialog.Show(YjBaseCommand.TaskDialog, errorMessage.ToString());
						}

						if (userMessage.Length > 0)
						{
							JtTaskDialog.Show(YjBaseCommand.TaskDialog, userMessage.ToString());
						}
					}
				}
				//将管线信息保存
				if (undergroundPipes != null && undergroundPipes.Count > 0)
				{
					// Saving runs only on the creation path. All basement pipe ids go into one
					// RevitDateSet call.
					List<PipelineData> pipelineDataslist = new List<PipelineData>();
					foreach (Autodesk.Revit.DB.Plumbing.Pipe undergroundPipe in undergroundPipes)
					{
						PipelineData pipelineData = new PipelineData();
						pipelineData.id = undergroundPipe.Id.ToString();
						pipelineDataslist.Add(pipelineData);
					}
					RevitDateSet(YjBaseCommand.Doc, pipelineDataslist);
				}
			}
			else
			{
				// One non-horizontal supply pipe in any water room is enough to skip the whole run
				// with this notice.
				JtString.AddLine(userMessage, "立管在管井中已经存在");
			}
		}



		/// <summary>
		/// 往revit中保存管线信息
		/// </summary>
		/// <param name="Doc">文档</param>
		///<param name="pitRelatedDatas">所有管线信息</param>
		public static void RevitDateSet(Document Doc, List<PipelineData> pitRelatedDatas)
		{
			// Writes the pipe ids to extensible storage on the ProjectInformation element, with
			// public read and vendor write access. Each pipe becomes a Map entry named DoorInfo
			// plus a 1-based counter, holding one String field, id; two pipes give DoorInfo1 and
			// DoorInfo2. All entries are passed to SetStoreDataEnitys in a single call.
			ProjectInfo info = Doc.ProjectInformation;
			StoreDataSetting setting = new StoreDataSetting();
			setting.SetDocumentation = "pitRelatedDatas";
			setting.EntityName = "PipelineData";
			setting.SetReadAccessLevel = AccessLevel.Public;
			setting.SetWriteAccessLevel = AccessLevel.Vendor;
			int num = 0;
			List<ModelData> modelDatasX = new List<ModelData>();
			//这里处理所给参数内的值，先添加管线集合数据

			foreach (PipelineData ssData in pitRelatedDatas)
			{
				num++;
				List<ModelData> xyzDataList = new List<ModelData>();

				xyzDataList.Add(new ModelData()
				{
					ParameterName = "id",
					DateToStore = ssData.id,
					SimpleType = RevitEnum.SimpleType.String
				});

				ModelData dSDataParent = new ModelData()
				{
					ParameterName = "DoorInfo" + num.ToString(),
					SubModelDatas = xyzDataList,
					SimpleType = RevitEnum.SimpleType.Map
				};

				modelDatasX.Add(dSDataParent);
			}

			JtExtensibleStorage.SetStoreDataEnitys(Doc, info, modelDatasX, setting);
		}

		/// <summary>
		/// Runs every second on a thread-pool thread, since System.Timers.Timer is used without a
		/// synchronizing object. It formats second into timess: above 60 it splits into minutes and
		/// seconds, so 125 gives 2分钟,5s and 120 gives 2分钟, while 60 gives 60s. It sends that text
		/// with proMessage and proMessageFenShu to the progress window and counts up. Once rs is
		/// AfterRunning, it resets the counter, stops the timer and clears both texts.
		/// </summary>
		public void theout(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (second > 60)
			{
				int min = Convert.ToInt32(second / 60);
				int s = second - (min * 60);
				timess = min.ToString() + "分钟";
				if (s > 0)
				{
					timess = timess + "," + s.ToString() + "s";
				}

			}
			else
			{
				timess = (second) + "s";
			}
			ProcessObject.SendMsg(proMessage + "(" + timess + ")  " + proMessageFenShu, -1);
			second++;
			if (rs == RunningStatus.AfterRunning)
			{
				second = 1;
				timer1.Enabled = false;
				proMessage = "";
				proMessageFenShu = "";

			}
		}
		/// <summary>
		/// Holds the seconds shown on the next tick. It starts at 1, so the first tick reads 1s,
		/// and goes back to 1 when the run ends.
		/// </summary>
		private int second = 1;
		/// <summary>
		/// DoWork's finally sets this to AfterRunning, and theout checks it on each tick to stop
		/// the timer.
		/// </summary>
		private RunningStatus rs = RunningStatus.InService;
		/// <summary>
		/// Holds the last formatted elapsed time, which DoWork's completion dialog reads.
		/// </summary>
		private string timess = "";
		public string proMessage = "";
		/// <summary>
		/// Text appended after the elapsed time in each progress message.
		/// </summary>
		public string proMessageFenShu = "";
		private System.Timers.Timer timer1 = null;
	}
}

/*
 * Holds helpers for a manual-transaction Revit command whose DoWork runs an empty try block and
 * then returns Succeeded. GetFirePlacePoints walks long wall segments of a room and offers hydrant
 * points whose 700 × 240 mm footprint clears every door box. The routing helpers work as a chain:
 * GetRouings calls MoveLines for each hot line, MoveLines works out a shift from the nearest cold
 * line and room curve, and SetLines moves that segment and trims, drops or bridges its neighbours
 * in the same list. GetRouings then scores the result by its crossings with cold pipes and by its
 * turning points. Other helpers collect room-intersecting elements, read styled lines or solid
 * edges from family geometry, merge collinear lines and build a tee from a parallel pair plus one
 * branch.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so any helper here that edits
    /// the model has to open its own Transaction or TransactionGroup.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class TestClassZ : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // An exception is only shown in a dialog; the method still falls through to return
                // Succeeded.
                TaskDialog.Show("a", ex.ExceptionMessage());
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// 获取点位
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="basePoint"></param>
        /// <param name="moveDis"></param>
        /// <param name="roomCurveAndWallEntities"></param>
        /// <returns></returns>
        public Dictionary<XYZ, XYZ> GetFirePlacePoints(Document Doc, Autodesk.Revit.DB.Architecture.Room room, XYZ basePoint, double moveDis, out List<RoomCurveAndWallEntity> roomCurveAndWallEntities)
        {
            // Each key is a candidate hydrant point and its value is a companion point 500 mm
            // further along the same wall segment (950 − 450 mm), and the two move forward
            // together. A repeated key would make Add throw.
            Dictionary<XYZ, XYZ> PlacePointAndDir = new Dictionary<XYZ, XYZ>();
            Level level = room.Level;
            // Doors and windows are collected only from the level's plan view found by this name
            // (water supply and drainage modelling plan), so elements hidden from that view are
            // never seen.
            ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面");
            double floatElevation = level.Elevation;
            BuiltInCategory[] builtIns = new BuiltInCategory[]
                {
                    BuiltInCategory.OST_Windows,
                    BuiltInCategory.OST_Doors
                };
            // Every element of the door and window categories must be a FamilyInstance, or the
            // Cast throws.
            List<FamilyInstance> doorAndWindows = Doc.GetFilter(builtIns, viewPlan.Id).Cast<FamilyInstance>().ToList();

            List<FamilyInstance> openingPoints = room.GetDoorWindows(doorAndWindows);

            // Only door outlines become obstacle lines for the candidate footprints. Windows stay
            // in openingPoints and go on to the wall segmentation.
            List<FamilyInstance> doors = room.GetDoors(openingPoints);

            List<Line> openingLines = new List<Line>();
            foreach (FamilyInstance familyInstance in doors)
            {
                openingLines.AddRange(familyInstance.GetBoxLines(Doc));
            }

            // Picks out the lift families by their name parts: passenger, freight, hospital and
            // residential lift.
            List<FamilyInstance> instances = new FilteredElementCollector(Doc, viewPlan.Id).OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("客梯") || x.Symbol.FamilyName.Contains("货梯") || x.Symbol.FamilyName.Contains("医梯") || x.Symbol.FamilyName.Contains("住宅梯")).ToList();

            // The host walls of these lifts are handed to FillRoomCurveAndWallEntity as walls to
            // ignore.
            List<ElementId> ingorWallIds = new List<ElementId>();
            foreach (var item in instances)
            {
                // A lift instance without a host is skipped.
                if (item.Host == null) continue;
                ingorWallIds.Add(item.Host.Id);
            }
            // The same segmentation goes back through the out parameter, so a caller sees exactly
            // the wall entities that were searched.
            roomCurveAndWallEntities = FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, room, openingPoints, ingorWallIds, floatElevation);
            Dictionary<RoomCurveAndWallEntity, double> wallAndDistance = new Dictionary<RoomCurveAndWallEntity, double>();
            // Each wall entity that is not flagged liftOnWall is ranked by the distance from
            // basePoint of its first remaining curve that is at least 1000 mm long, with 0.01 ft
            // of slack. For example, curves of 800 mm and then 1500 mm give the 1500 mm curve's
            // distance. An entity with no such curve drops out.
            foreach (var roomCurveAndWallEntity in roomCurveAndWallEntities)
            {
                if (roomCurveAndWallEntity.liftOnWall)
                {
                    continue;
                }
                foreach (var curve in roomCurveAndWallEntity.RemainCurves)
                {
                    if (curve.Length - 1000.MmToFoot() < -0.01)
                    {
                        continue;
                    }
                    else
                    {
                        wallAndDistance.Add(roomCurveAndWallEntity, curve.Distance(basePoint));
                        break;
                    }
                }
            }
            // Rebuilds the map in ascending distance order, so the walls nearest basePoint are
            // walked first and their points enter PlacePointAndDir first.
            wallAndDistance = wallAndDistance.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);

            foreach (var TT in wallAndDistance)
            {
                var item = TT.Key;
                // Every remaining curve of a ranked wall is walked here, not only the curve that
                // set its rank.
                foreach (var curve in item.RemainCurves)
                {
                    // Each curve is drawn through CreateCurveByLines before the length check, so
                    // short curves are drawn too.
                    Doc.CreateCurveByLines(curve);
                    if (curve.Length - 1000.MmToFoot() < -0.01)
                    {
                        continue;
                    }
                    XYZ startP = curve.GetEndPoint(0);
                    XYZ endP = curve.GetEndPoint(1);
                    XYZ basePoint1 = startP;
                    // correctDire runs along the segment. wallDire runs from the segment start to
                    // its projection on the location line of the entity's first wall, so its
                    // negation points away from that wall.
                    XYZ correctDire = curve.GetLine().Direction.GetNormal();
                    XYZ projectPoint1 = startP.GetProject(Doc.GetElement(item.Walls.First()).GetCurve().GetLine());
                    // UniteZ gives both ends the projection's Z, which keeps wallDire horizontal.
                    XYZ wallDire = Line.CreateBound(startP.UniteZ(projectPoint1.Z), projectPoint1).Direction.GetNormal();
                    // The first candidate sits 450 mm from the segment start, and its companion
                    // sits 950 mm from the start.
                    XYZ extendPoint = basePoint1.GetExtendPoint(correctDire, 450.MmToFoot());
                    XYZ extendPoint1 = basePoint1.GetExtendPoint(correctDire, 950.MmToFoot());
                    // Candidates advance by moveDis until the next step would leave the curve or
                    // come within 400 mm of its end. For a 3000 mm curve with moveDis of 500 mm,
                    // the points are 450, 950, 1450, 1950 and 2450 mm; the step to 2950 mm would
                    // sit 50 mm from the end, so the loop stops. moveDis must be positive, or the
                    // point never advances.
                    while (true)
                    {
                        // Builds the hydrant footprint as a closed rectangle, 700 mm along the
                        // wall and centred on the candidate, reaching 240 mm away from the wall.
                        List<Line> lines = new List<Line>();
                        XYZ endP1 = extendPoint.GetExtendPoint(correctDire, 350.MmToFoot());
                        XYZ endP2 = extendPoint.GetExtendPoint(correctDire.Negate(), 350.MmToFoot());
                        XYZ startP1 = endP1.GetExtendPoint(wallDire.Negate(), 240.MmToFoot());
                        XYZ startP2 = endP2.GetExtendPoint(wallDire.Negate(), 240.MmToFoot());
                        lines.Add(Line.CreateBound(endP1, endP2));
                        lines.Add(Line.CreateBound(startP1, startP2));
                        lines.Add(Line.CreateBound(endP1, startP1));
                        lines.Add(Line.CreateBound(endP2, startP2));
                        // The footprint is moved to the height of the first door box line, so the
                        // intersection test compares lines in one plane.
                        lines.SetCurvesZ(openingLines.First().GetEndPoint(0).Z);
                        // A footprint edge that crosses any door box line rejects the candidate.
                        bool flag1 = lines.IsIntersetLines(openingLines);
                        if (!flag1)
                        {
                            // When no edge crosses, the candidate is still rejected if it lies
                            // inside any polygon built from a group that CombinationLine makes out
                            // of the door lines.
                            List<List<Line>> combinationLines = openingLines.CombinationLine();
                            foreach (var addLines in combinationLines)
                            {
                                if (extendPoint.IsInPolygon(addLines.GetCurvesByLines()))
                                {
                                    flag1 = true;
                                    break;
                                }
                            }
                        }
                        bool widthMin = false;
                        // Only rooms whose names contain "shared", "common" or "fire lift lobby"
                        // get the extra width check, which uses a 240 mm depth and a 2390 mm clear
                        // width.
                        if (room.GetName().Contains("合用") || room.GetName().Contains("共用") || room.GetName().Contains("消防电梯前室"))
                        {
                            widthMin = FireHydrantUtil.IsMinWidth(extendPoint, wallDire, roomCurveAndWallEntities, 240.MmToFoot(), item, 2390.MmToFoot());
                        }
                        // A candidate is kept only when it clears the doors and, where checked,
                        // the width rule.
                        if (!(flag1 || widthMin))
                        {
                            PlacePointAndDir.Add(extendPoint, extendPoint1);
                        }
                        // The step is taken whether or not the candidate was kept.
                        XYZ wan = extendPoint.GetExtendPoint(correctDire, moveDis);
                        if (wan.IsInLine(curve) && wan.DistanceTo(endP) >= 400.MmToFoot())
                        {
                            // The companion point moves by the same step, so it stays 500 mm ahead
                            // of the candidate.
                            extendPoint1 = extendPoint1.GetExtendPoint(correctDire, moveDis);
                            extendPoint = wan;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return PlacePointAndDir;
        }

        /// <summary>
        /// 获取房间内的所有管线
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public List<Pipe> GetAllPipeInRoom(Autodesk.Revit.DB.Architecture.Room room)
        {
            // Keeps only the Pipe instances among all elements whose geometry meets the room's
            // solid.
            List<Pipe> pipes = new List<Pipe>();
            List<Element> intersectElement = GetAllElementIntersectByElement(room);
            pipes = intersectElement.Where(x => x is Pipe).Cast<Pipe>().ToList();
            return pipes;
        }

        /// <summary>
        /// 获取与房间相交的构件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public List<Element> GetAllElementIntersectByElement<T>(T t)
        {
            // Uses the class's Doc member rather than a parameter. Only a SpatialElement, such as
            // a room or space, can produce geometry here, because the as cast gives null for any
            // other type.
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(Doc);
            SpatialElementGeometryResults results = calculator.CalculateSpatialElementGeometry(t as SpatialElement);
            // GetGeometry returns the room's volume as a single solid, which then serves as the
            // filter shape.
            Solid solid = results.GetGeometry();

            // The collector covers the whole document with no view or category limit, so walls,
            // floors, pipes and any other element meeting the solid are returned.
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(Doc);
            ElementIntersectsSolidFilter filter =
                new ElementIntersectsSolidFilter(solid);

            var collection = filteredElementCollector.WherePasses(filter);

            return collection.ToList();
        }

        /// <summary>
        /// 判断距离墙的宽度是否满足要求
        /// </summary>
        /// <param name="placeXyz"></param>
        /// <param name="correctDire"></param>
        /// <param name="roomCurveAndWallEntities"></param>
        /// <param name="width"></param>
        /// <param name="roomCurveAndWallEntity"></param>
        /// <returns></returns>
        public bool IsMinWidth(XYZ placeXyz, XYZ correctDire, List<RoomCurveAndWallEntity> roomCurveAndWallEntities, double width, RoomCurveAndWallEntity roomCurveAndWallEntity)
        {
            bool isMinWidth = false;
            // The probe runs 50 feet, in Revit internal units and without conversion, from the
            // point against correctDire.
            XYZ endP = placeXyz.GetExtendPoint(correctDire.Negate(), 50);
            Line pathLine = Line.CreateBound(placeXyz.UniteZ(endP.Z), endP);
            XYZ intersectPlace = null;
            double distance = double.MaxValue;
            foreach (var rcae in roomCurveAndWallEntities)
            {
                // Entities that have the same walls as the current entity are skipped, so the
                // probe never measures against its own wall.
                if (JtElementId.IsEquals(roomCurveAndWallEntity.Walls, rcae.Walls))
                    continue;
                // Both the probe and each boundary line are set to the probe's Z, so they can be
                // intersected in one plane.
                XYZ intersectPlace1 = pathLine.GetInterPoint(rcae.Line.UniteZ(endP.Z));
                if (intersectPlace1 != null)
                {
                    // Keeps the nearest crossing, measured horizontally from the candidate point.
                    double startD = intersectPlace1.UniteZ(placeXyz.Z).DistanceTo(placeXyz);
                    if (startD < distance)
                    {
                        distance = startD;
                        intersectPlace = intersectPlace1;
                    }
                }
            }

            // When the probe meets no other boundary line, the width counts as sufficient and the
            // result is false.
            if (intersectPlace != null)
            {
                // Here width is read in millimetres and halved. For example, a width of 240 mm and
                // an opposite wall 2400 mm away give 2400 − 120 = 2280 mm, which is below 2390 mm,
                // so the space is too narrow.
                if ((distance - width.MmToFoot() / 2) < 2390.MmToFoot())
                {
                    isMinWidth = true;
                }
            }
            return isMinWidth;
        }

        /// <summary>
        /// 根据组别明获取辅助线线条
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="instance">实例</param>
        /// <param name="lineStyleNames">线样式</param>
        /// <param name="parmeterName"></param>
        /// <returns></returns>
        public List<Line> GetFamilySymbolSideLineByLineStyleName(Document Doc, FamilyInstance instance, List<string> lineStyleNames, string parmeterName = "辅助线")
        {
            // By default this reads the instance parameter named "auxiliary line", which is taken
            // as a switch for showing the helper lines.
            List<Parameter> parameters = instance.GetParameters(parmeterName).ToList();
            List<Line> lines = new List<Line>();
            // The group wraps a temporary parameter change that RollBack at the end undoes. A
            // TransactionGroup cannot start while a Transaction is open, so this must be called
            // outside one.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
            {
                transactionGroup.Start();
                if (parameters != null && parameters.Count > 0)
                {
                    // When the switch reads 0, it is set to 1 and committed in its own
                    // transaction, so the geometry read afterwards contains the helper lines.
                    if (parameters.First().AsInteger() == 0)
                    {
                        using (Transaction trans = new Transaction(Doc, "开启"))
                        {
                            trans.Start();
                            parameters.First().Set(1);
                            trans.Commit();
                        }
                    }
                }
                // The geometry is read for the active view, including objects that are not
                // visible, so lines hidden in that view are still found.
                Options options = new Options()
                {
                    IncludeNonVisibleObjects = true,
                    ComputeReferences = true,
                    View = Doc.ActiveView
                };
                var geometryElement = instance.get_Geometry(options);
                foreach (GeometryObject item in geometryElement)
                {
                    if (item is GeometryInstance)
                    {
                        GeometryInstance geometryInstance = item as GeometryInstance;
                        GeometryElement inst = geometryInstance.GetInstanceGeometry();
                        foreach (GeometryObject item1 in inst)
                        {
                            if (item1 is Line)
                            {
                                // A line without a graphics style has no style name to match, so
                                // it is skipped.
                                if (item1.GraphicsStyleId == ElementId.InvalidElementId)
                                {
                                    continue;
                                }
                                string name = Doc.GetElement(item1.GraphicsStyleId).Name;
                                // Matching is by exact style name through List.Contains. Only
                                // lines inside nested GeometryInstance objects are examined.
                                if (lineStyleNames.Contains(name))
                                {
                                    lines.Add(item1 as Line);
                                }
                            }
                        }
                    }
                }
                // Rolling back restores the parameter to its earlier value, while the lines
                // already collected stay in the list.
                transactionGroup.RollBack();
            }
            return lines;
        }

        /// <summary>
        /// 获取向量
        /// </summary>
        /// <param name="getLine1"></param>
        /// <param name="getLine2"></param>
        /// <returns></returns>
        public XYZ GetVectorByLines(Line getLine1, Line getLine2)
        {
            //创建一个z相同的线
            double z = getLine1.GetEndPoint(0).Z;
            // getLine2 is brought to the Z of getLine1's start, so the angle is measured between
            // lines in one plane.
            getLine2 = getLine2.UniteZ(z);
            XYZ vector = null;
            double angle = getLine1.GetAngle(getLine2);
            // Near-perpendicular lines, within 5 of 90, evaluate getLine1's direction against
            // getLine2's. Other lines use the reverse order of arguments.
            if (JtMath.IsEquals(angle, 90, 5))
            {
                //垂直
                vector = getLine1.Direction.GetNormal().GetEvaluateVector(getLine2.Direction.GetNormal());
            }
            else
            {
                vector = getLine2.Direction.GetNormal().GetEvaluateVector(getLine1.Direction.GetNormal());
            }
            return vector;
        }

        /// <summary>
        /// 获取实例线条的外部轮廓
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <returns></returns>
        public List<Curve> GetInstanceEdgs(FamilyInstance familyInstance)
        {
            List<Curve> curves = new List<Curve>();
            Options options = new Options();
            options.ComputeReferences = true;
            options.DetailLevel = ViewDetailLevel.Fine;
            options.IncludeNonVisibleObjects = true;
            GeometryElement geometryElement = familyInstance.get_Geometry(options);
            // flag turns true at the first edge of the first solid that has edges, and both breaks
            // then stop the walk, so only that one solid's edges come back.
            bool flag = false;
            foreach (GeometryObject geometryObject in geometryElement)
            {
                if (geometryObject is GeometryInstance)
                {
                    GeometryElement geometryElement1 = (geometryObject as GeometryInstance).GetInstanceGeometry();
                    foreach (GeometryObject item in geometryElement1)
                    {
                        if (item is Solid)
                        {
                            if ((item as Solid).Edges.Size > 0)
                            {
                                foreach (Edge item1 in (item as Solid).Edges)
                                {
                                    // Arc edges are added as they are.
                                    if (item1.AsCurve() is Arc)
                                    {
                                        curves.Add(item1.AsCurve());
                                    }
                                    flag = true;
                                    Line line1 = item1.AsCurve().GetLine();
                                    if (line1 != null)
                                    {
                                        // Edges whose direction has |Z| between 0.99 and 1 are
                                        // vertical and are dropped. For example, (0,0,1) is
                                        // dropped and (1,0,0) is kept, so the result is the plan
                                        // outline.
                                        if (1 >= Math.Abs(line1.Direction.Z) && 0.99 <= Math.Abs(line1.Direction.Z))
                                        {
                                            continue;
                                        }
                                        curves.Add(line1);
                                    }
                                }
                            }
                        }
                        if (flag)
                        {
                            break;
                        }
                    }
                }
                if (flag)
                {
                    break;
                }
            }
            return curves;
        }

        /// <summary>
        /// 移动线段
        /// </summary>
        /// <param name="moveDis"></param>
        /// <param name="st"></param>
        /// <param name="en"></param>
        /// <param name="dir"></param>
        /// <param name="index"></param>
        /// <param name="moveLines"></param>
        public void SetLines(double moveDis, XYZ st, XYZ en, XYZ dir, int index, List<Line> moveLines)
        {
            // lineP is the segment at its old place and line1 is the same segment moved moveDis
            // along dir. Neighbours are matched against lineP and refitted to line1.
            Line lineP = Line.CreateBound(st, en);
            XYZ startP = st.GetExtendPoint(dir, moveDis);
            XYZ endP = en.GetExtendPoint(dir, moveDis);
            Line line1 = Line.CreateBound(startP, endP);
            Dictionary<Line, int> lines = new Dictionary<Line, int>();
            Dictionary<Line, int> lines1 = new Dictionary<Line, int>();
            Curve lineP1 = line1;
            for (int i = 0; i < moveLines.Count; i++)
            {
                Curve item = moveLines[i];
                if (item.GetEndPoint(0).IsEqual(st, 0.001) && item.GetEndPoint(1).IsEqual(en, 0.001))
                {
                    continue;
                }
                if (st.IsContains(item.Tessellate().ToList()))
                {
                    lines.Add(item as Line, i);
                }
                if (en.IsContains(item.Tessellate().ToList()))
                {

                    lines1.Add(item as Line, i);
                }
            }

            for (int i = 0; i < moveLines.Count; i++)
            {
                Line moveLine = moveLines[i];
                // The segment being moved is recognised by its two endpoints, to 0.001, and is
                // left for the final assignment.
                if (moveLine.GetEndPoint(0).IsEqual(st, 0.001) && moveLine.GetEndPoint(1).IsEqual(en, 0.001))
                {
                    continue;
                }
                // A bounded intersection with the old segment shows whether this neighbour touches
                // it.
                moveLine.Intersect(lineP, out IntersectionResultArray intersectionResultArray);
                // For a crossing neighbour that is not parallel, both lines are made unbound, and
                // the neighbour's touching end moves to where it meets the moved line. For
                // example, with old (0,0)-(10,0) moved to y = 1, the neighbour (0,0)-(0,5) becomes
                // (0,1)-(0,5).
                if (intersectionResultArray != null && !moveLine.IsParallel(lineP))
                {
                    XYZ intersectPoint = intersectionResultArray[0].XYZPoint;
                    Line line11 = moveLine.Clone() as Line;
                    line11.MakeUnbound();
                    Line line22 = lineP1.Clone() as Line;
                    line22.MakeUnbound();
                    line11.Intersect(line22, out IntersectionResultArray intersectionResultArray11);
                    {
                        //填充有重复线的问题
                        if (intersectionResultArray11 == null)
                        {
                            continue;
                        }
                        XYZ intersectPoint1 = intersectionResultArray11[0].XYZPoint;
                        if (intersectPoint.IsAlmostEqualTo(moveLine.GetEndPoint(0)))
                        {
                            // When the new meeting point equals the neighbour's far end, the
                            // neighbour would shrink to nothing, so it is removed. For example,
                            // (0,0)-(0,1) is removed when the segment moves to y = 1.
                            if (intersectPoint1.IsAlmostEqualTo(moveLine.GetEndPoint(1)))
                            {
                                moveLines.Remove(moveLine);
                                // A removal before index shifts the moved segment one place left,
                                // so index follows it.
                                if (i < index) index--;
                            }
                            else
                            {
                                moveLines[i] = Line.CreateBound(intersectPoint1, moveLine.GetEndPoint(1));
                            }
                        }
                        else if (intersectPoint.IsAlmostEqualTo(moveLine.GetEndPoint(1)))
                        {
                            if (intersectPoint1.IsAlmostEqualTo(moveLine.GetEndPoint(0)))
                            {
                                moveLines.Remove(moveLine);
                                if (i < index) index--;
                            }
                            else
                            {
                                moveLines[i] = Line.CreateBound(moveLine.GetEndPoint(0), intersectPoint1);
                            }
                        }
                    }
                }
                else if (intersectionResultArray != null && moveLine.IsCollinear(lineP))
                {
                    XYZ start = moveLine.GetEndPoint(0);
                    XYZ end = moveLine.GetEndPoint(1);
                    XYZ startM = lineP1.GetEndPoint(0);
                    XYZ endM = lineP1.GetEndPoint(1);
                    if (start.IsAlmostEqualTo(st) || start.IsAlmostEqualTo(en))
                    {
                        Line line2 = Line.CreateBound(start, start.IsAlmostEqualTo(st) ? startM : endM);//线1
                        moveLines.Insert(i + 1, line2);
                        // An insertion at or before index shifts the moved segment right, so index
                        // follows it.
                        if (i + 1 <= index) index++;
                    }
                    else if (end.IsAlmostEqualTo(st) || end.IsAlmostEqualTo(en))
                    {
                        Line line2 = Line.CreateBound(end, end.IsAlmostEqualTo(st) ? startM : endM);//线1
                        moveLines.Insert(i + 1, line2);
                        if (i + 1 <= index) index++;
                    }
                }
            }
            // index is kept in step with insertions and removals made before it, so it still
            // points at the moved line.
            moveLines[index] = line1;
        }

        /// <summary>
        /// 移动要走的线段
        /// </summary>
        /// <param name="coldPipeLines">管道集合</param>
        /// <param name="direction">热水方向</param>
        /// <param name="hotLine"></param>
        /// <param name="roomCurves"></param>
        /// <param name="hotLinePoint"></param>
        /// <param name="hotLinePoint1"></param>
        /// <param name="leftDirection"></param>
        /// <param name="index"></param>
        /// <param name="hotLeftLines"></param>
        public void MoveLines(List<Line> coldPipeLines, XYZ direction, Line hotLine,
            List<Curve> roomCurves, XYZ hotLinePoint, XYZ hotLinePoint1, XYZ leftDirection, int index, List<Line> hotLeftLines)
        {
            #region 获取左边第一条线
            // Collects the cold pipe lines running in the given direction and finds the one
            // nearest the hot line. The reference parameter returns its distance as distanceLeft.
            List<Line> leftLineLeft = new List<Line>();
            foreach (Line coldPipeLine in coldPipeLines)
            {
                if (direction.IsVectorsEqual(coldPipeLine.Direction.GetNormal()))
                {
                    leftLineLeft.Add(coldPipeLine);
                }
            }
            double distanceLeft = 0;
            Line pathLine = WaterLine.GetNearLineByLine(hotLine, leftLineLeft, ref distanceLeft);
            #endregion
            #region 获取右边第一条线
            // Does the same for the room boundary curves, which gives the nearest wall-side line
            // and its distance as distanceRight.
            List<Line> leftLineRight = new List<Line>();
            foreach (Curve curve in roomCurves)
            {
                if (direction.IsVectorsEqual(curve.GetLine().Direction.GetNormal()))
                {
                    leftLineRight.Add(curve.GetLine());
                }
            }
            double distanceRight = 0;
            Line pathLine1 = WaterLine.GetNearLineByLine(hotLine, leftLineRight, ref distanceRight);
            #endregion
            // The direction from the hot line's start, projected onto the nearest cold line, back
            // to that start tells which side of the cold line the hot line is on.
            XYZ lastPoint = hotLinePoint.GetProject(pathLine);
            Line getPathLine = Line.CreateBound(lastPoint, hotLinePoint);
            XYZ normalVector = getPathLine.Direction.GetNormal();
            // When the hot line already lies on the leftDirection side, it is pushed to 100 mm
            // clearance. It moves away from the room curve when it is more than 90 mm from the
            // cold line but under 90 mm from the curve: 60 mm from the curve gives a 40 mm move.
            // Otherwise it moves away from the cold line: 30 mm from it gives a 70 mm move.
            if (normalVector.IsVectorsEqual(leftDirection, true, 0.01))
            {
                if (distanceLeft > 90.MmToFoot())
                {
                    if (distanceRight < 90.MmToFoot())
                    {
                        XYZ project = hotLinePoint.GetProject(pathLine1);
                        XYZ dir = Line.CreateBound(project, hotLinePoint).Direction.GetNormal();
                        SetLines(100.MmToFoot() - distanceRight, hotLinePoint, hotLinePoint1, dir, index, hotLeftLines);
                    }
                }
                else
                {
                    SetLines(100.MmToFoot() - distanceLeft, hotLinePoint, hotLinePoint1, normalVector, index, hotLeftLines);
                }
            }
            else
            {
                // On the other side, the line moves along leftDirection by its distance plus 100
                // mm, so it crosses the cold line. For example, 30 mm on the wrong side gives a
                // 130 mm move and ends 100 mm past the line.
                SetLines(100.MmToFoot() + distanceLeft, hotLinePoint, hotLinePoint1, leftDirection, index, hotLeftLines);
            }
        }

        /// <summary>
        /// 获取路由以及交叉数
        /// </summary>
        /// <param name="hotLines"></param>
        /// <param name="coldPipeLines"></param>
        /// <param name="roomCurves"></param>
        /// <param name="direction"></param>
        /// <param name="direction2"></param>
        /// <param name="rightOrLeftDir"></param>
        /// <param name="rightOrLeftDir2"></param>
        /// <param name="getRouingsEntities"></param>
        public void GetRouings(List<Line> hotLines, List<Line> coldPipeLines, List<Curve> roomCurves,
            XYZ direction, XYZ direction2, XYZ rightOrLeftDir, XYZ rightOrLeftDir2, ref List<GetRouingsEntity> getRouingsEntities)
        {
            // Works on a copy of the list, so the inserts and removes that SetLines makes leave
            // the caller's hotLines list unchanged.
            List<Line> lines = new List<Line>();
            lines.AddRange(hotLines);
            // lines.Count is read on each pass, so connectors that SetLines inserts are visited as
            // well. Each line's own position i tells SetLines which entry to replace.
            for (int i = 0; i < lines.Count; i++)
            {
                Line line = lines[i];
                XYZ lineDirection = line.Direction.GetNormal();
                XYZ startP = line.GetEndPoint(0);
                XYZ endP = line.GetEndPoint(1);
                // Lines running along direction use the first direction and side pair. All other
                // lines use the second pair.
                if (lineDirection.IsVectorsEqual(direction))
                {
                    MoveLines(coldPipeLines, direction, line, roomCurves, startP, endP, rightOrLeftDir, i, lines);
                }
                else
                {
                    MoveLines(coldPipeLines, direction2, line, roomCurves, startP, endP, rightOrLeftDir2, i, lines);
                }
            }

            #region  确定有无交叉点
            // Each crossing between a routed line and a cold pipe line is counted once, unless the
            // crossing point is one of the routed line's own tessellated points, such as an
            // endpoint.
            int isIntersect = 0;//是否相交
            foreach (var item in lines)
            {
                foreach (var item1 in coldPipeLines)
                {
                    XYZ ptIntsc;
                    bool intersect = CurveRelationUtil.IntersectCurve(item, item1, out ptIntsc, false, false, false);
                    if (intersect)
                    {
                        if (!(ptIntsc.IsContains(item.Tessellate().ToList())))
                        {
                            isIntersect++;
                        }
                    }
                }
            }
            #endregion
            #region  确定转折点
            // Both the crossing count and the turning-point count are stored with the routed
            // lines, so routes can be compared later.
            int turninNumber = GetTurningPoint(lines);
            #endregion
            #region  存储以及返回
            getRouingsEntities.Add(new GetRouingsEntity(lines, isIntersect, turninNumber));
            #endregion
        }

        /// <summary>
        /// 合并线段
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public List<Line> MergeLine(List<Line> lines)
        {
            List<Line> results = new List<Line>();
            try
            {
                List<List<Line>> resList = new List<List<Line>>();
                // Each line is grouped with every line collinear with it. A group is dropped when
                // any line already stored in a group belongs to it. For example, A and B collinear
                // with C apart give the groups {A,B} and {C}; the group built for B is {B,A} and
                // is skipped.
                for (int i = 0; i < lines.Count; i++)
                {
                    Line pLine = lines[i];
                    List<Line> li = new List<Line>();
                    li.Add(pLine);
                    for (int j = 0; j < lines.Count; j++)
                    {
                        if (i == j) continue;
                        else
                        {
                            Line p = lines[j];
                            if (pLine.IsCollinear(p))
                            {
                                li.Add(p);
                            }
                        }
                    }
                    bool flags = false;
                    foreach (List<Line> lineTemp in resList)
                    {
                        foreach (Line LineTemp in lineTemp)
                        {
                            if (JtLine.IsContains(li, LineTemp))
                            {
                                flags = true;
                                break;
                            }
                        }
                        if (flags) break;
                    }

                    if (!flags) resList.Add(li);
                }
                for (int k = 0; k < resList.Count; k++)
                {
                    List<Line> lineTempss = resList[k];
                    lineTempss.ToList<Curve>().LineGroupSorting<Curve>(null);
                    // Each collinear group is merged in place by WaterLine.MergeLine, and the
                    // merged lines are appended to the results.
                    WaterLine.MergeLine(ref lineTempss);
                    results.AddRange(lineTempss);
                }
            }
            catch (Exception ex)
            {
                // Any failure discards the partial results and returns an empty list after showing
                // the message.
                results = new List<Line>();
                TaskDialog.Show("1", ex.ExceptionMessage());
            }
            return results;
        }

        /// <summary>
        /// 获取转折点
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public int GetTurningPoint(List<Line> lines)
        {
            int number = 0;
            List<Line> lines1 = new List<Line>();
            lines1.AddRange(lines);
            List<XYZ> points = new List<XYZ>();
            foreach (var line in lines1)
            {
                // A Line tessellates to its two endpoints, so points holds every segment end.
                points.AddRange(line.Tessellate().ToList());
            }
            List<XYZ> sameXyz = new List<XYZ>();
            foreach (var p in points)
            {
                // Counts how many segment ends match p to 0.001, including p itself.
                int IPXX = 0;//右
                foreach (var p1 in points)
                {
                    if (p.IsEqual(p1,0.001))
                    {
                        IPXX++;
                    }
                }
                // A point found exactly twice is a joint where two segments meet. Free ends (1)
                // and points where three or more ends meet are not counted. For example, an L path
                // A-B, B-C has one turning point, B.
                if (IPXX == 2)
                {
                    // Both copies of a joint meet the count, so adding only new points counts each
                    // joint once.
                    if (!sameXyz.IsContains(p))
                    {
                        sameXyz.Add(p);
                    }
                }
            }
            number = sameXyz.Count;
            return number;
        }

        /// <summary>
        /// 获取重合线段
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public Line GetOverlappingLine(Line line1, Line line2)
        {
            // line1 is shifted by the distance between the two lines along the vector that points
            // to line2, and then the overlap of the shifted line with line2 is taken.
            var vector = line1.ToLineVector(line2);
            var distance = line1.GetDistance(line2);
            var moveLine = line1.Move(vector, distance);
            var resultLine = moveLine.GetOverlappingLine(line2);
            return resultLine;
        }

        /// <summary>
        /// 按新路线调整线段
        /// </summary>
        /// <param name="theCurves">房间线</param>
        /// <param name="pathLine">原路线</param>
        /// <param name="pathMove">新路线</param>
        /// <returns></returns>
        public List<Curve> MoveResultCurve(List<Curve> theCurves, Line pathLine, Line pathMove)
        {
            List<Curve> curveScai = new List<Curve>();
            try
            {
                // Each other curve is refitted to the moved path line the same way SetLines does,
                // but on a list of Curve with the path line matched by geometry, to 0.01.
                XYZ pathStarts = pathLine.GetEndPoint(0);
                XYZ pathEnds = pathLine.GetEndPoint(1);
                Line newPathMove1 = null;
                List<Curve> newPathMoves = new List<Curve>();
                for (int i = 0; i < theCurves.Count; i++)
                {
                    // A curve that is not a Line gives null here and throws. The catch below shows
                    // the message and returns the list as changed so far.
                    Line line = theCurves[i] as Line;
                    XYZ startP = line.GetEndPoint(0);
                    XYZ endP = line.GetEndPoint(1);
                    if (line.IsEqual(pathLine, 0.01)) continue;
                    line.Intersect(pathLine, out IntersectionResultArray intersectionResultArray);
                    if (intersectionResultArray != null && !line.IsParallel(pathLine))
                    {
                        XYZ intersectPoint = intersectionResultArray[0].XYZPoint;
                        Line line11 = line.Clone() as Line;
                        line11.MakeUnbound();
                        Line line22 = pathMove.Clone() as Line;
                        line22.MakeUnbound();
                        line11.Intersect(line22, out IntersectionResultArray intersectionResultArray11);
                        {
                            //填充有重复线的问题
                            if (intersectionResultArray11 == null)
                            {
                                continue;
                            }
                            XYZ intersectPoint1 = intersectionResultArray11[0].XYZPoint;
                            if (intersectPoint.IsAlmostEqualTo(line.GetEndPoint(0)))
                            {
                                if (intersectPoint1.IsAlmostEqualTo(line.GetEndPoint(1)))
                                {
                                    theCurves.Remove(line);
                                }
                                else
                                {
                                    theCurves[i] = Line.CreateBound(intersectPoint1, line.GetEndPoint(1));
                                }
                            }
                            else if (intersectPoint.IsAlmostEqualTo(line.GetEndPoint(1)))
                            {
                                if (intersectPoint1.IsAlmostEqualTo(line.GetEndPoint(0)))
                                {
                                    theCurves.Remove(line);
                                }
                                else
                                {
                                    theCurves[i] = Line.CreateBound(line.GetEndPoint(0), intersectPoint1);
                                }
                            }
                        }
                    }
                    else if (intersectionResultArray != null && line.IsCollinear(pathLine))
                    {
                        {
                            XYZ start = line.GetEndPoint(0);
                            XYZ end = line.GetEndPoint(1);
                            XYZ startM = pathMove.GetEndPoint(0);
                            XYZ endM = pathMove.GetEndPoint(1);
                            // Each collinear neighbour gets its own connector to the moved line.
                            newPathMove1 = null;
                            // Only the first of the four end pairings that matches makes a
                            // connector, from the neighbour's end to the matching end of pathMove.
                            if (start.IsAlmostEqualTo(pathStarts))
                            {
                                newPathMove1 = Line.CreateBound(start, startM);
                            }
                            else if (start.IsAlmostEqualTo(pathEnds))
                            {
                                newPathMove1 = Line.CreateBound(start, endM);
                            }
                            else if (end.IsAlmostEqualTo(pathStarts))
                            {
                                newPathMove1 = Line.CreateBound(end, startM);
                            }
                            else if (end.IsAlmostEqualTo(pathEnds))
                            {
                                newPathMove1 = Line.CreateBound(end, endM);
                            }
                            if (newPathMove1 != null)
                            {
                                newPathMoves.Add(newPathMove1);
                            }
                        }
                    }
                }
                // Connectors are appended after the loop, so they are never trimmed against the
                // path themselves.
                theCurves.AddRange(newPathMoves);
                for (int i = 0; i < theCurves.Count; i++)
                {
                    Curve curve = theCurves[i];
                    // Only the first curve equal to the old path is replaced by pathMove.
                    if (curve.IsEqual(pathLine, 0.01))
                    {
                        theCurves[i] = pathMove;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ShowExceptionMessage();
            }
            // The returned list is the same instance as theCurves, so the caller's list is changed
            // in place.
            curveScai = theCurves;
            return curveScai;
        }

        /// <summary>
        /// 获取风管三通
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="mEPCurves"></param>
        /// <returns></returns>
        public FamilyInstance NewTeeFitting(Document Doc, List<MEPCurve> mEPCurves)
        {
            FamilyInstance teeFitting = null;
            Dictionary<MEPCurve, MEPCurve> mEPCurveAndmEPCurveInnder = new Dictionary<MEPCurve, MEPCurve>();
            // Each curve is paired with the first other curve parallel to it. A curve already
            // recorded as someone's partner is skipped, so a parallel pair makes one entry. For
            // example, A and B parallel with C apart give A→B and C→null.
            for (int i = 0; i < mEPCurves.Count; i++)
            {
                bool isContains = false;
                foreach (var item in mEPCurveAndmEPCurveInnder)
                {
                    if (item.Value == null)
                        continue;
                    if (item.Value.Id == mEPCurves[i].Id)
                    {
                        isContains = true;
                        break;
                    }
                }
                if (isContains) continue;
                Line getLine = mEPCurves[i].GetCurve().GetLine();
                MEPCurve getmEPCurve = null;
                for (int j = 0; j < mEPCurves.Count; j++)
                {
                    if (i == j) continue;
                    Line line = mEPCurves[j].GetCurve().GetLine();
                    bool isParallerl = getLine.IsParallel(line);
                    if (isParallerl)
                    {
                        getmEPCurve = mEPCurves[j];
                        break;
                    }
                }
                // A null value marks a curve with no parallel partner, which is taken as the
                // branch.
                mEPCurveAndmEPCurveInnder.Add(mEPCurves[i], getmEPCurve);
            }
            MEPCurve mepCurve = null;
            MEPCurve mepCurveInside1 = null;
            MEPCurve mepCurveInside2 = null;
            // If several entries qualify, the last one wins: the last null-valued key becomes the
            // branch, and the last paired entry supplies the main curve and its partner.
            foreach (var item in mEPCurveAndmEPCurveInnder)
            {
                if (item.Value == null)
                {
                    mepCurveInside1 = item.Key;
                    continue;
                }
                mepCurve = item.Key;
                mepCurveInside2 = item.Value;
            }

            // The two parallel curves are passed by reference to MEPCurveLinkUtils.NewTeeFitting
            // together with the branch curve.
            teeFitting = MEPCurveLinkUtils.NewTeeFitting(Doc, ref mepCurve, mepCurveInside1, ref mepCurveInside2);
            return teeFitting;
        }
    }
}

/*
 * Places fittings on a room's riser pipe at each floor, then, in bathrooms, joins that riser to
 * its vent pipe with H connector fittings, splitting both pipes around every fitting. DoWork has
 * the user pick one room and calls CreateCheckpoints, which runs CreateConnector once its own
 * transaction group is closed. CreateCheckpoints fills the levels2 and sewagePipeList fields that
 * CreateConnector reads later, so the two must run in that order on the same instance.
 * InsertVPipeValve and the H pipe helper each cut a pipe into a lower and an upper piece around a
 * fitting and return the upper piece, so successive fittings at rising levels chain up the same
 * pipe.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.eh;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using System.Collections.Generic;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using static ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.SewageVentRiserCmd;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Line = Autodesk.Revit.DB.Line;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Revit程序生成构件的命令组件
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GenerationComponentsCmd : YjBaseCommand
    {
        /// <summary>
        /// Reset at the start of CreateCheckpoints and filled with each riser that gets fittings
        /// there.
        /// </summary>
        public List<Pipe> testPipeList = null;
        /// <summary>
        /// Filled in CreateCheckpoints with every level at or above elevation zero, and appended to
        /// on each call without being cleared. CreateConnector sorts a copy of it and drops the
        /// highest level.
        /// </summary>
        public List<Level> levels2 = new List<Level>();
        /// <summary>
        /// 排水立管集合
        /// </summary>
        public List<Pipe> sewagePipeList = new List<Pipe>();
        /// <summary>
        /// 地漏集合
        /// </summary>
        public List<FamilyInstance> familyInstanceList = new List<FamilyInstance>();
        /// <summary>
        /// 主命令方法
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The picked element is cast to Room, and this single room is the only one passed on
            // below.
            Room room = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "房间")) as Room;
            List<UnitTypeSum> creationRooms = UseRoomInfoUtil.GetRoomInfo(Doc);
            // Only the builders filled by CreateCheckpoints come back here. The builders from the
            // connector step stay inside CreateCheckpoints.
            CreateCheckpoints(Doc, new List<Room>{room}, creationRooms, out StringBuilder catchMessage, out StringBuilder userMessage);
            if (catchMessage.Length > 0)
            {
                TaskDialog.Show("a", catchMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                TaskDialog.Show("a", userMessage.ToString());
            }
            // Succeeded is returned whether or not any messages were shown.
            return Result.Succeeded;
        }

        /// <summary>
        /// 创建 立式检查口
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="rooms"></param>
        /// <param name="sumUnitTypes"></param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        public void CreateCheckpoints(Document Doc, List<Room> rooms, List<UnitTypeSum> sumUnitTypes, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Assimilate at the end merges the per fitting transactions started inside this group
            // into a single undo step.
            using (TransactionGroup tg = new TransactionGroup(Doc, "创建创建立式检查口"))
            {
                tg.Start();

                // 1000 mm converted to feet, Revit's internal length unit, which is about 3.2808
                // ft. It serves both as the minimum riser length and as the fitting's height above
                // a level.
                double unit1000 = JtUnitConversion.MmToFoot(1000);
                //立式检查口符号定义
                string path = BuildPath.BPath.ProgramPath + @"\FamilyLib\2018\GenerationComponentsFamily\立式检查口.rfa";
                // A load failure only adds a line to catchMessage, and the method goes on to look
                // up the symbol regardless.
                JtFamily.Load(Doc, "立式检查口", path, out StringBuilder message);
                if (message.Length > 0)
                {
                    JtString.AddLine(catchMessage, message);
                }
                FamilySymbol newFamilySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeFitting, "立式检查口");
                // A symbol has to be activated inside a transaction before instances of it can be
                // placed.
                using (Transaction t1 = new Transaction(Doc, "激活族"))
                {
                    t1.Start();
                    if (!newFamilySymbol.IsActive)
                        newFamilySymbol.Activate();
                    t1.Commit();
                }

                //获得所有标高
                List<Element> levelsEle = JtLevel.GetLevels(Doc);
                List<Level> levels = new List<Level>();
                levelsEle.ForEach(x => levels.Add(x as Level));
                Level topLevel = null;
                // Builds levels2 and chooses topLevel in a single pass over every level.
                foreach (Level level in levels)
                {
                    double elevation = level.Elevation;
                    // Levels below zero never reach levels2, so no fitting or connector is ever
                    // placed for them.
                    if (elevation < 0)
                    {
                        continue;
                    }
                    levels2.Add(level);
                    string levelName = level.Name;
                    if (!levelName.Contains("机房层") && !levelName.Contains("屋顶层") && !levelName.Contains("屋面层"))
                    {
                        // topLevel becomes the level below the last ordinary level whose next
                        // level up is a machine-room or roof floor, or that has no level above it
                        // (the highest level, in a project with no such floor).
                        Level topLevel2 = JtLevel.GetTopLevel(level, Doc);
                        if (topLevel2 == null || topLevel2.Name.Contains("机房层") || topLevel2.Name.Contains("屋顶层") || topLevel2.Name.Contains("屋面层"))
                        {
                            topLevel = JtLevel.GetBottomLevel(level, Doc);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                // topLevel must have been set by the loop above, so the project needs at least one
                // ordinary level that meets that condition.
                double bottomLevelElevation = topLevel.Elevation;

                //创建及放置管件
                StringBuilder sb3 = new StringBuilder();
                testPipeList = new List<Pipe>();
                // Every room is handled independently. A room is skipped on the wrong type, a
                // missing riser id, or a riser shorter than 3000 mm.
                foreach (Room room in rooms)
                {
                    string roomName = room.Name;
                    // && binds tighter than ||, so the 西厨 exclusion only applies to rooms matched
                    // by RoomUtil.IsCf. Balconies and bathrooms qualify whatever their name.
                    if (JtRoom.IsBalcony(room) || JtRoom.IsBathroom(room) || RoomUtil.IsCf(room) && !roomName.Contains("西厨"))
                    {
                        RoomPipingInformation roomInformation = new RoomPipingInformation();
                        // pipeId is read from roomInformation right after this call. A null pipeId
                        // sends the room to the else branch, which reports it unless the room is a
                        // balcony.
                        RevitDateGet(Doc,room.Id, roomInformation);
                        // The boundary intersection groups are flattened into one point list. It
                        // is used to orient each fitting away from the nearest of these points.
                        List<List<XYZ>> boundintersection = GetBoundaryIntersection(room, Doc);
                        List<XYZ> boundintersectionpoint = JtElementId.MergeCollection(boundintersection);
                        if (roomInformation.pipeId != null)
                        {
                            // The id is stored as text and parsed to an integer element id, so a
                            // non-numeric value throws here.
                            int ydlgId = int.Parse(roomInformation.pipeId);
                            Pipe ydlgPipe = Doc.GetElement(new ElementId(ydlgId)) as Pipe;
                            if (ydlgPipe != null && ydlgPipe.Id != null)
                            {
                                // Risers under 3000 mm (about 9.84 ft) are skipped without any
                                // message.
                                if (JtElement.GetCurve(ydlgPipe).Length < JtUnitConversion.MmToFoot(3000))
                                {
                                    continue;
                                }
                                XYZ pipeEndPoint = JtElement.GetCurve(ydlgPipe).GetEndPoint(1);
                                // The original riser goes into sewagePipeList before any split, so
                                // CreateConnector can match it by position later.
                                sewagePipeList.Add(ydlgPipe);
                                testPipeList.Add(ydlgPipe);
                                double ydlgPipeLength = JtElement.GetCurve(ydlgPipe).Length;
                                if (ydlgPipeLength > unit1000)
                                {
                                    // Both end heights are kept because the checks below treat the
                                    // riser the same whichever way it was drawn.
                                    double ydlgPipeTopZ = JtElement.GetCurve(ydlgPipe).GetEndPoint(1).Z;
                                    double ydlgPipeBottomZ = JtElement.GetCurve(ydlgPipe).GetEndPoint(0).Z;
                                    XYZ startPoint = JtElement.GetCurve(ydlgPipe).GetEndPoint(0);
                                    // levels2 is sorted ascending, so fittings are placed
                                    // bottom-up and each split works on the upper piece left by
                                    // the previous one.
                                    levels2 = levels2.OrderBy(x => x.Elevation).ToList();
                                    StringBuilder sb2 = new StringBuilder();
                                    foreach (Level level3 in levels2)
                                    {
                                        sb2.Append(level3.Name + ";");
                                    }
                                    bool isFirst = true;
                                    Pipe tjfPreceede = null;

                                    int kk = 0;
                                    foreach (Level level3 in levels2)
                                    {
                                        // No fitting is placed for the highest level in levels2.
                                        if (level3.Id == levels2.Last().Id)
                                        {
                                            continue;
                                        }
                                        // Fittings are positioned relative to the level
                                        // JtLevel.GetBottomLevel returns for level3, not relative
                                        // to level3 itself.
                                        double bottonLevelElevation3 = JtLevel.GetBottomLevel(level3, Doc).Elevation;
                                        // The level is used when either riser end lies above that
                                        // lower elevation.
                                        if (ydlgPipeTopZ > bottonLevelElevation3 || ydlgPipeBottomZ > bottonLevelElevation3)
                                        {
                                            // The fitting keeps the riser start's X and Y. For
                                            // example, a lower level at 3.0 ft gives Z = 3.0 +
                                            // 3.2808 = 6.2808 ft.
                                            XYZ insertionPoint = new XYZ(startPoint.X, startPoint.Y, bottonLevelElevation3 + unit1000);
                                            using (Transaction ts = new Transaction(Doc, "创建立式检查口"))
                                            {
                                                ts.Start();
                                                JtTransaction.HandleError(ts);
                                                // Skips a point above both ends of the riser.
                                                // Leaving the using block disposes ts without a
                                                // commit, which rolls it back before anything is
                                                // created.
                                                if (insertionPoint.Z > ydlgPipeTopZ && insertionPoint.Z > ydlgPipeBottomZ)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    //立式检查口的创建
                                                    FamilyInstance floorDrain = WaterFamilyInstance.CreateInstance(Doc, insertionPoint, newFamilySymbol,
                                                        level3,-1);
                                                    // 旋转立式检查口
                                                    XYZ handOrientation = floorDrain.HandOrientation;
                                                    // Boundary points are moved to the fitting's height
                                                    // so the nearest-point search and the direction
                                                    // below are purely horizontal.
                                                    List<XYZ> intersectionpoint2 = new List<XYZ>();
                                                    foreach (XYZ point in boundintersectionpoint)
                                                    {
                                                        XYZ cy2 = point;
                                                        cy2 = JtXYZ.UniteZ(cy2, insertionPoint.Z);
                                                        intersectionpoint2.Add(cy2);
                                                    }
                                                    XYZ nearpoint = XYZHelp.GetNearPointByPoint(insertionPoint, intersectionpoint2);
                                                    nearpoint = JtXYZ.UniteZ(nearpoint, insertionPoint.Z);
                                                    // The direction points from the nearest boundary
                                                    // point toward the fitting. CreateBound needs the
                                                    // two points to be apart, so the insertion point
                                                    // must not coincide with a boundary point.
                                                    XYZ direction1 = Line.CreateBound(insertionPoint, nearpoint).Direction.Negate();
                                                    // The angle between the target direction and the
                                                    // fitting's hand orientation is converted to
                                                    // radians. The fitting is then turned about a 1 ft
                                                    // vertical axis through its insertion point.
                                                    double angle1 = JtXYZ.GetAngle(direction1, handOrientation, true);
                                                    ElementTransformUtils.RotateElement(Doc, floorDrain.Id,
                                                        Line.CreateBound(insertionPoint,
                                                            new XYZ(insertionPoint.X, insertionPoint.Y, insertionPoint.Z + 1)),
                                                        JtUnitConversion.AngleToRadian(angle1));
                                                    double min = double.MaxValue;
                                                    // The first fitting on a riser splits the riser
                                                    // itself. Later fittings split the piece returned by
                                                    // the previous split, which is the piece above the
                                                    // last fitting.
                                                    if (tjfPreceede == null)
                                                    {
                                                        tjfPreceede = ydlgPipe;
                                                    }
                                                    if (tjfPreceede != null)
                                                    {
                                                        // The returned upper piece becomes the pipe for the
                                                        // next, higher fitting and is also added to
                                                        // sewagePipeList.
                                                        MEPCurve MEP4 = PipeUtils.InsertHPipeValve(tjfPreceede, Doc, floorDrain, true);
                                                        tjfPreceede = MEP4 as Pipe;
                                                        sewagePipeList.Add(tjfPreceede);
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }

                                                    // Each fitting is committed in its own transaction,
                                                    // and all of them are merged by the group's
                                                    // Assimilate.
                                                    ts.Commit();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The room id is appended to the message so the user can find
                                    // the room.
                                    JtString.AddLine(catchMessage, "该房间的立管可能过短或者已经被放置过构件，" + room.Id?.ToString());
                                }
                            }
                        }
                        else
                        {
                            // Balconies without a riser id are skipped silently. Other rooms are
                            // reported.
                            if (!JtRoom.IsBalcony(room))
                            {
                                JtString.AddLine(catchMessage, "请检查该房间内是否有立管" + room.Id?.ToString());
                            }
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                // This closes the group before CreateConnector runs, so the connector transactions
                // are not part of this undo step.
                tg.Assimilate();

            }

            // CreateConnector relies on levels2 and sewagePipeList as filled above. Its message
            // builders are not passed back to the caller.
            CreateConnector(Doc, rooms, out StringBuilder catchMessage2, out StringBuilder userMessage2);
        }

        /// <summary>
        /// 获得房间内的边界墙交集点集(用于判断中心点偏移及选择最近的点)
        /// </summary> 
        /// <param name="room">房间</param>
        /// <param name="Doc"></param>
        /// <returns></returns>
        public List<List<XYZ>> GetBoundaryIntersection(Room room, Document Doc)
        {
            List<List<XYZ>> result = new List<List<XYZ>>();
            // The boundary ids are grouped per loop, and the result keeps one point list for each
            // loop in the same order.
            List<List<ElementId>> boundingIds = JtRoom.GetBoundsId(room);
            foreach (List<ElementId> boundingId in boundingIds)
            {
                List<XYZ> result2 = new List<XYZ>();
                for (int i = 0; i < boundingId.Count; i++)
                {
                    for (int j = boundingId.Count - 1; j > i; j--)
                    {
                        Element element1 = Doc.GetElement(boundingId[i]);
                        Element element2 = Doc.GetElement(boundingId[j]);
                        Curve curve1 = JtElement.GetCurve(element1);
                        Curve curve2 = JtElement.GetCurve(element2);
                        // Arcs and other non-line curves are ignored, so curved walls add no
                        // points.
                        if (curve1 is Line && curve2 is Line)
                        {
                            Line line1 = JtCurve.GetLine(curve1);
                            Line line2 = JtCurve.GetLine(curve2);
                            XYZ result3 = null;
                            if (JtLine.IsParallel(line1, line2))
                            {
                                continue;
                            }
                            result3 = JtLine.GetIntersectionPoint(JtCurve.GetLine(curve1), JtCurve.GetLine(curve2), 0, false);
                            // Pairs that give no intersection point add nothing to the loop's
                            // list.
                            if (result3 != null)
                            {
                                result2.Add(result3);
                            }
                        }
                    }
                }
                result.Add(result2);
            }
            return result;

        }

        /// <summary>
        /// Loads and activates three H connector families. For each bathroom that has both a riser
        /// and a vent pipe id, it places one connector 1300 mm above every level in levels2 except
        /// the highest, and each is turned toward the vent pipe. The lowest and highest of these
        /// connectors are joined directly to the vent pipe. The riser pieces and the vent pipe are
        /// split around each middle connector.
        /// </summary>
        public void CreateConnector(Document Doc,List<Room> rooms, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Each load failure adds a line to catchMessage and does not stop the method.
            string path4 = BuildPath.BPath.ProgramPath + @"\FamilyLib\2018\GenerationComponentsFamily\H连接件.rfa";
            JtFamily.Load(Doc, "H连接件", path4, out StringBuilder message3);
            if (message3.Length > 0)
            {
                JtString.AddLine(catchMessage, message3);
            }
            string path5 = BuildPath.BPath.ProgramPath + @"\FamilyLib\2018\GenerationComponentsFamily\H连接件底端.rfa";
            JtFamily.Load(Doc, "H连接件底端", path5, out StringBuilder message4);
            if (message4.Length > 0)
            {
                JtString.AddLine(catchMessage, message4);
            }
            string path6 = BuildPath.BPath.ProgramPath + @"\FamilyLib\2018\GenerationComponentsFamily\H连接件顶端.rfa";
            JtFamily.Load(Doc, "H连接件顶端", path6, out StringBuilder message5);
            if (message5.Length > 0)
            {
                JtString.AddLine(catchMessage, message5);
            }
            // The three H connector families are pipe fittings, so their symbols are looked up
            // under the pipe fitting category.
            FamilySymbol newFamilySymbol = GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeFitting, "H连接件");
            FamilySymbol bottomSymbol = GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeFitting, "H连接件底端");
            FamilySymbol topSymbol = GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeFitting, "H连接件顶端");
            // All three symbols are assumed to have been found. A null symbol would fail at
            // IsActive.
            using (Transaction ts1 = new Transaction(Doc, "激活族"))
            {
                ts1.Start();
                if (!newFamilySymbol.IsActive)
                    newFamilySymbol.Activate();
                if (!bottomSymbol.IsActive)
                    bottomSymbol.Activate();
                if (!topSymbol.IsActive)
                    topSymbol.Activate();
                ts1.Commit();
            }
            // Each connector sits 1300 mm (about 4.2651 ft) above its level.
            double baseLocation = JtUnitConversion.MmToFoot(1300);
            foreach (Room room in rooms)
            {
                // Cleared per room, so the vent step below only sees the middle connectors placed
                // for the current room.
                familyInstanceList.Clear();
                string roomName = room.Name;
                if (JtRoom.IsBathroom(room))
                {
                    RoomPipingInformation roomInformation = new RoomPipingInformation();
                    RevitDateGet(Doc, room.Id, roomInformation);
                    // A room needs both ids, and a ventilation id that parses to 1 skips it.
                    if (roomInformation.pipeId != null && roomInformation.ventilationId != null && int.Parse(roomInformation.ventilationId) != 1)
                    {
                        int ydlgId = int.Parse(roomInformation.pipeId);
                        int tqgId = int.Parse(roomInformation.ventilationId);
                        Pipe ydlgPipe = Doc.GetElement(new ElementId(ydlgId)) as Pipe;
                        Pipe tqgPipe = Doc.GetElement(new ElementId(tqgId)) as Pipe;
                        List<Pipe> pipeTestList2 = new List<Pipe>();
                        // Only ydlgP's X and Y are used to match riser pieces. Its Z sets the
                        // height of the horizontal direction toward the vent pipe.
                        XYZ ydlgP = JtCurve.GetEvaluate(JtElement.GetCurve(ydlgPipe));
                        // Keeps the sewagePipeList entries, including the pieces split off in
                        // CreateCheckpoints, that lie on the same vertical axis as this riser. X
                        // and Y are compared after rounding to two decimals of a foot, so 12.341
                        // and 12.338 both give 12.34 and match.
                        foreach (Pipe pipe in sewagePipeList)
                        {
                            XYZ evaluationPoint = JtCurve.GetEvaluate(JtElement.GetCurve(pipe));
                            if (Math.Round(ydlgP.X, 2) == Math.Round(evaluationPoint.X, 2) && Math.Round(ydlgP.Y, 2) == Math.Round(evaluationPoint.Y, 2))
                            {
                                pipeTestList2.Add(pipe);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        XYZ tqgP = JtCurve.GetEvaluate(JtElement.GetCurve(tqgPipe));
                        // The vent point is moved to the riser's height so the direction is
                        // horizontal. The two pipes must differ in X or Y for CreateBound to
                        // succeed.
                        tqgP=JtXYZ.UniteZ(tqgP, ydlgP.Z);
                        XYZ direction = Line.CreateBound(ydlgP, tqgP).Direction;
                        using (Transaction ts1 = new Transaction(Doc, "创建连接件"))
                        {
                            ts1.Start();
                            //获得所有标高
                            List<Level> levels = levels2.OrderBy(x => x.Elevation).ToList();
                            // Drops the highest level from this room's copy of levels2. The shared
                            // field keeps all its levels, so every room loses the same top level.
                            for (int j = 0; j < levels.Count; j++)
                            {
                                if (levels[j].Id == levels.Last().Id)
                                {
                                    levels.Remove(levels[j]);
                                    break;
                                }
                            }
                            levels = levels.OrderBy(x => x.Elevation).ToList();
                            // The lowest remaining level gets the bottom family and the highest
                            // remaining level gets the top family. Levels in between get the plain
                            // H connector.
                            Level firstLevel = levels.First();
                            Level lastLevel = levels.Last();
                            List<List<Connector>> tjfCons = new List<List<Connector>>();
                            List<List<Connector>> concurrent = new List<List<Connector>>();
                            foreach (Level level in levels)
                            {
                                //得到对应的标高
                                double elevation = level.Elevation;
                                // For example, a level at 9.8425 ft (3000 mm) gives Z = 9.8425 +
                                // 4.2651 = 14.1076 ft on the riser axis.
                                XYZ location = new XYZ(ydlgP.X, ydlgP.Y, elevation + baseLocation);
                                bool isFlag = false;
                                FamilyInstance newFamilyInstance = null;
                                if (level.Id == firstLevel.Id)
                                {
                                    // Every connector is created with the active view's GenLevel
                                    // rather than the loop's level, so the active view must be a
                                    // plan view with an associated level.
                                    newFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, location, bottomSymbol, Doc.ActiveView.GenLevel, -1);
                                    isFlag = true;
                                }
                                else if (level.Id == lastLevel.Id)
                                {
                                    newFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, location, topSymbol, Doc.ActiveView.GenLevel, -1);
                                    isFlag = true;
                                }
                                else
                                {
                                    newFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, location, newFamilySymbol, Doc.ActiveView.GenLevel, -1);
                                    // Only middle connectors are listed, because the bottom and
                                    // top ones are joined to the vent pipe through ConnToConn
                                    // instead.
                                    familyInstanceList.Add(newFamilyInstance);
                                }
                                if (newFamilyInstance != null && newFamilyInstance.Id != null)
                                {
                                    XYZ handOrientation = newFamilyInstance.HandOrientation;
                                    // Turns the connector so its hand orientation faces from the
                                    // riser toward the vent pipe.
                                    double angle = JtXYZ.GetAngle(direction, handOrientation, true);
                                    ElementTransformUtils.RotateElement(Doc, newFamilyInstance.Id,
                                        Line.CreateBound(location, new XYZ(location.X, location.Y, location.Z + 1)),
                                        JtUnitConversion.AngleToRadian(angle));
                                    bool tjfchang = true;
                                    if (isFlag)
                                    {
                                        // The bottom and top connectors get one off-axis connector
                                        // attached to the nearer end of the vent pipe, and that
                                        // pipe end is moved onto it.
                                        ConnToConn(newFamilyInstance, ydlgPipe, tqgPipe, out StringBuilder catchMessage2);
                                    }
                                    // Regenerating makes connector origins reflect the rotation
                                    // and any moved vent pipe end before they are compared with
                                    // the riser below.
                                    Doc.Regenerate();

                                    // Count is read on every pass, so pieces appended during the
                                    // loop are examined as well.
                                    for (int k = 0; k < pipeTestList2.Count; k++)
                                    {
                                        List<Connector> tqgConnectorsOrderByX = new List<Connector>();
                                        Pipe suitedPipegPipe = null;
                                        Line pipeLine2 = JtCurve.GetLine(JtElement.GetCurve(pipeTestList2[k]));
                                        //检查圆角效果三通阀件('H连接件',可以连接的管段集合满足连接条件)
                                        foreach (Connector connector in newFamilyInstance.MEPModel.ConnectorManager.Connectors)
                                        {
                                            XYZ location3 = connector.Origin;
                                            bool isInLine = JtXYZ.IsInLine(location3, pipeLine2, false);
                                            if (!isInLine)
                                                continue;
                                            if ((Math.Round(location.X, 2) == Math.Round(location3.X, 2) && Math.Round(location.Y, 2) == Math.Round(location3.Y, 2)))
                                            {
                                                XYZ p3 = pipeLine2.Project(location3).XYZPoint;
                                                bool flag1 = IsInLine_Z(p3, pipeLine2);
                                                if ((JtXYZ.IsInLine(location, pipeLine2, false) || (flag1)))
                                                {
                                                    tqgConnectorsOrderByX.Add(connector);
                                                }
                                            }
                                            if (tqgConnectorsOrderByX != null && tqgConnectorsOrderByX.Count == 2)
                                            {
                                                suitedPipegPipe = pipeTestList2[k];
                                                break;
                                            }
                                        }
                                        using (SubTransaction subTransaction = new SubTransaction(Doc))
                                        {
                                            subTransaction.Start();
                                            // suitedPipegPipe is only set once two connectors were
                                            // collected, so a split here always uses two distinct
                                            // connectors.
                                            if (suitedPipegPipe != null && suitedPipegPipe.Id != null && tqgConnectorsOrderByX != null && tqgConnectorsOrderByX.Count > 0)
                                            {
                                                // The connector order does not matter, because
                                                // InsertVPipeValve sorts the two connectors by Z
                                                // itself.
                                                MEPCurve MEP4 = InsertVPipeValve(suitedPipegPipe, Doc, tqgConnectorsOrderByX.First(), tqgConnectorsOrderByX.Last());
                                                // The returned upper piece is added so that a
                                                // connector at a higher level can find and split it.
                                                pipeTestList2.Add(MEP4 as Pipe);
                                            }
                                            subTransaction.Commit();
                                        }
                                    }
                                }
                            }
                            ts1.Commit();
                        }
                        //处理通气管与H连接件的连接以及通气管上的三通阀件与H连接件的连接
                        bool tqgchang = true;
                        // Joins each middle connector to the vent pipe, working upward and
                        // splitting whichever vent piece spans the connector's height.
                        using (Transaction tsVent = new Transaction(Doc, "通气管连接"))
                        {
                            tsVent.Start();
                            List<Pipe> ventpipe = new List<Pipe>();
                            ventpipe.Add(tqgPipe);
                            foreach (FamilyInstance fami in familyInstanceList)
                            {
                                List<Connector> conList = new List<Connector>();
                                // Connectors already joined to the riser are left out. What
                                // remains is the pair the vent pipe is split around.
                                foreach (Connector connector in fami.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (!connector.IsConnected)
                                        conList.Add(connector);
                                }

                                XYZ famiXYZ = JtElement.GetPoint(fami);
                                Pipe suitepipe = null;
                                // The last vent piece whose Z span strictly contains the
                                // connector's projected point is used.
                                foreach (Pipe pipe in ventpipe)
                                {

                                    Line lines = JtCurve.GetLine(JtElement.GetCurve(pipe));
                                    XYZ point = lines.Project(famiXYZ).XYZPoint;
                                    bool flag = IsInLine_Z(point, lines);
                                    if (flag)
                                        suitepipe = pipe;
                                }
                                if (suitepipe != null && suitepipe.Id != null)
                                {
                                    // The returned upper piece is added so higher connectors can
                                    // split it in turn.
                                    MEPCurve MEP4 = InsertVPipeValve(suitepipe, Doc, conList.First(), conList.Last());
                                    ventpipe.Add(MEP4 as Pipe);
                                }
                            }
                            tsVent.Commit();
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
        }



       

        /// <summary>
        /// 判断点是否在管段Z值区间内
        /// </summary>
        /// <param name="point"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public bool IsInLine_Z(XYZ point, Line line)
        {
            bool isflag = false;
            XYZ a = line.GetEndPoint(0);
            XYZ b = line.GetEndPoint(1);
            double az = a.Z;
            double bz = b.Z;
            double pz = point.Z;
            if ((pz > az && pz < bz) || (pz < az && pz > bz))
            {
                isflag = true;
            }
            return isflag;
        }
        /// <summary>
        /// 求离点最近的管线
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pipes"></param>
        /// <returns></returns>
        public Pipe PointTheNearestPipe(XYZ point, List<Pipe> pipes)
        {
            Pipe resultPipe = null;
            double min = double.MaxValue;
            foreach (Pipe pipe in pipes)
            {
                Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                //计算直线到点的距离
                if (line.Distance(point) < min)
                {
                    min = line.Distance(point);
                    resultPipe = pipe;
                }
                else
                {
                    continue;
                }
            }
            return resultPipe;
        }

        /// <summary>
        /// 通过给定的ConnectorSet将管断打断并添加三通阀
        /// </summary>
        /// <param name="gVMep"></param>
        /// <param name="Doc"></param>
        /// <param name="tjfCon1"></param>
        /// <param name="tjfCon2"></param>
        /// <returns></returns>
        public static MEPCurve InsertVPipeValve(MEPCurve gVMep, Document Doc, Connector tjfCon1, Connector tjfCon2)
        {
            MEPCurve m2 = null;
            Curve gVLoc = (gVMep.Location as LocationCurve).Curve;
            XYZ gVStartPoint = gVLoc.GetEndPoint(0);
            double gVSize = gVMep.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
            // An offset of XYZ.Zero places the copy exactly on top of the original, so it starts
            // with the same type, size and line.
            ElementId gVNewElemId = ElementTransformUtils.CopyElement(Doc, gVMep.Id, XYZ.Zero).FirstOrDefault();
            MEPCurve m = Doc.GetElement(gVNewElemId) as MEPCurve;

            //获得与固定三通阀件相交地管道的两端连接件
            Connector newTjfCon1 = tjfCon1.Origin.Z > tjfCon2.Origin.Z ? tjfCon2 : tjfCon1;
            Connector newTjfCon2 = tjfCon1.Origin.Z > tjfCon2.Origin.Z ? tjfCon1 : tjfCon2;

            XYZ gVEndPoint = gVLoc.GetEndPoint(1);
            // For a pipe drawn downward, the copy becomes the lower piece and the original the
            // upper piece. Take a pipe from Z 30 down to 0 with connectors at 10.1 and 10.5: the
            // copy runs 10.1 to 0, the original runs 30 to 10.5, and the original is returned.
            if (gVStartPoint.Z > gVEndPoint.Z)
            {
                (m.Location as LocationCurve).Curve = Line.CreateBound(newTjfCon1.Origin, gVEndPoint);
                // Captured before the original's line is shortened, so it refers to the end
                // connector that will sit on the higher fitting connector.
                Connector gVMepCon0 = MEPCurveLinkUtils.GetMepCurveConnector(1, gVMep);
                Connector gVConnector = null;
                // Finds the other element's End connector attached at connector 1, the end that is
                // about to move to the copy. It skips refs owned by the pipe itself.
                foreach (Connector con in gVMep.ConnectorManager.Connectors)
                {
                    if (con.Id == 1)
                    {
                        //找出所有与im.ConnectorManager.Connectors[1]处存在连接关系的连接件
                        foreach (Connector referencedCon in con.AllRefs)
                        {
                            if (referencedCon.Owner.Id == gVMep.Id)
                            {
                                continue;
                            }
                            if (referencedCon.ConnectorType == ConnectorType.End)
                            {
                                gVConnector = referencedCon;
                                break;
                            }
                        }
                        break;
                    }
                }
                (gVMep.Location as LocationCurve).Curve = Line.CreateBound(gVStartPoint, newTjfCon2.Origin);
                newTjfCon2.ConnectTo(gVMepCon0);
                newTjfCon1.ConnectTo(MEPCurveLinkUtils.GetMepCurveConnector(0, m));
                if (gVConnector != null)
                {
                    // The neighbour that was on the original's end is reattached to the copy's
                    // end, which now lies at the same point.
                    gVConnector.ConnectTo(MEPCurveLinkUtils.GetMepCurveConnector(1, m));
                }
                m2 = gVMep;
            }
            else
            {
                (m.Location as LocationCurve).Curve = Line.CreateBound(newTjfCon2.Origin, gVEndPoint);
                Connector gVConnector = null;
                foreach (Connector con in gVMep.ConnectorManager.Connectors)
                {
                    if (con.Id == 1)
                    {
                        //找出所有与im.ConnectorManager.Connectors[1]处存在连接关系的连接件
                        foreach (Connector referencedCon in con.AllRefs)
                        {
                            if (referencedCon.Owner.Id == gVMep.Id)
                            {
                                continue;
                            }
                            if (referencedCon.ConnectorType == ConnectorType.End)
                            {
                                gVConnector = referencedCon;
                                break;
                            }
                        }
                        break;
                    }
                }
                (gVMep.Location as LocationCurve).Curve = Line.CreateBound(gVStartPoint, newTjfCon1.Origin);
                newTjfCon2.ConnectTo(MEPCurveLinkUtils.GetMepCurveConnector(0, m));
                // The original's end now lies at the lower fitting connector, and the copy's start
                // lies at the higher one.
                newTjfCon1.ConnectTo(MEPCurveLinkUtils.GetMepCurveConnector(1, gVMep));
                if (gVConnector != null)
                {
                    gVConnector.ConnectTo(MEPCurveLinkUtils.GetMepCurveConnector(1, m));
                }
                m2 = m;
            }
            return m2;

        }

        /// <summary>
        /// Uses the first fitting connector whose rounded X and Y differ from the pipe's evaluated
        /// point, which means a connector off the pipe's axis. The end of ventPipe nearer to that
        /// connector is moved onto it and connected. On an equal distance the last connector in the
        /// vent pipe's list is used, and when no such connector exists a line is added to
        /// catchMessage.
        /// </summary>
        public void ConnToConn(FamilyInstance dibu, Pipe pipe,Pipe ventPipe, out StringBuilder catchMessage)
        {
            catchMessage = new StringBuilder();
            XYZ pipePoint = JtCurve.GetEvaluate(JtElement.GetCurve(pipe));
            Connector connector, ventConnector;
            connector = null;
            foreach (Connector connector1 in dibu.MEPModel.ConnectorManager.Connectors)
            {
                XYZ location = connector1.Origin;
                if (Math.Round(location.X, 2) == Math.Round(pipePoint.X, 2) && Math.Round(location.Y, 2) == Math.Round(pipePoint.Y, 2))
                {
                    continue;
                }
                else
                {
                    connector = connector1;
                    break;
                }
            }
            if (connector != null)
            {
                XYZ ventLocation = connector.Origin;
                // The first and last entries of the vent pipe's connector set are taken as its two
                // ends.
                List<Connector> manager = ventPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                Connector zero = manager.First();
                Connector one = manager.Last();
                if (ventLocation.DistanceTo(zero.Origin)< ventLocation.DistanceTo(one.Origin))
                {
                    ventConnector = zero;
                    // The vent pipe end is moved onto the fitting connector first, so the two
                    // coincide when ConnectTo is called.
                    WaterPipe.MovePipeCon(ventPipe, ventConnector.Origin, connector.Origin);
                    connector.ConnectTo(ventConnector);
                }
                else
                {
                    ventConnector = one;
                    WaterPipe.MovePipeCon(ventPipe, ventConnector.Origin, connector.Origin);
                    connector.ConnectTo(ventConnector);
                }
            }
            else
            {
                JtString.AddLine(catchMessage, "存在问题，请检查");
            }

        }

        /// <summary>
        /// Returns the first symbol of the category whose type name or family name equals the given
        /// name, in the collector's order. It returns null when nothing matches, so a symbol named
        /// like the family also counts as a match.
        /// </summary>
        public static FamilySymbol GetSymbolByCategory(Document Doc, BuiltInCategory builtInCategory, string name)
        {
            List<FamilySymbol> wfs = new FilteredElementCollector(Doc).OfClass(typeof(FamilySymbol))
                .OfCategory(builtInCategory).Cast<FamilySymbol>()
                .Where(x => x.Name.Equals(name) ||
                            x.FamilyName.Equals(name)).ToList();
            if (wfs.Count > 0)
                return wfs.FirstOrDefault();
            return null;
        }
    }
}

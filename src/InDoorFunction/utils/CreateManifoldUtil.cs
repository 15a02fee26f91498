/*
 * Places one manifold family instance for each room whose name contains "卫", wrapping all edits in
 * one transaction group that is assimilated at the end. CreateManifoldInstance looks for existing
 * manifolds and for a neighbouring room holding plumbing fixtures or water-heater equipment. If
 * that neighbour has a parallel wall with no door or window, the manifold goes on that wall.
 * Otherwise CreateMainifoldByBathRoom ranks the room's own walls against its door and tries them
 * in turn. Both paths rotate the instance with AdjustInstance and write the outlet count into it,
 * and report through two StringBuilders: exception text and user-facing lines.
 */
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.GlobeValue;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils
{
    /// <summary>
    /// Holds no fields; every method works only on the Document and elements passed to it, so one
    /// instance can be reused across calls.
    /// </summary>
    public class CreateManifoldUtil
    {
        /// <summary>
        /// Results come back only through the out parameters: cathMessage gets exception text,
        /// userMessage gets per-room and summary lines, and ele lists only rooms where placement on
        /// a neighbour's parallel wall returned null.
        /// </summary>
        public void CreateManifoldInstance(Document Doc, List<Room> rooms, out StringBuilder cathMessage, out StringBuilder userMessage,out List<Elemente> ele)
        {
            ele = new List<Elemente>();
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The outer group collects every per-room transaction and sub-transaction so that
            // Assimilate at the end merges them into one undoable step.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
            {
                transactionGroup.Start();
                try
                {
                    //先获取分集水器族类型
                    FamilySymbol manifoldSymbol =
                        WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_MechanicalEquipment, "分水器");//分水器

                    // The early return skips Assimilate as well, so nothing is created when the
                    // family symbol is missing.
                    if (manifoldSymbol == null)
                    {
                        userMessage.AddLine("请查看,项目中是否包含分水器的族!");
                        return;
                    }

                    // An inactive symbol is activated in its own committed transaction before any
                    // instance is placed from it.
                    if (!manifoldSymbol.IsActive)
                    {
                        using (Transaction transaction = new Transaction(Doc, "激活族"))
                        {
                            transaction.Start();
                            manifoldSymbol.Activate();
                            transaction.Commit();
                        }
                    }
                    //获取放置分集水器的标高
                    Level level = rooms.First().Level;
                    //获取放置分集水器对应的视图平面
                    ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面");
                    // Every id of the input rooms is passed to GetNearRoom, so neighbours are
                    // looked up using the full input list.
                    List<ElementId> roomIds = new List<ElementId>();
                    rooms.ForEach(x => roomIds.Add(x.Id));

                    List<FamilyInstance> successIns = new List<FamilyInstance>();
                    // Counts every room whose name matches, including rooms later skipped because
                    // a manifold already exists; the summary at the end compares against this
                    // number.
                    int count = 0;
                    foreach (Room room in rooms)
                    {
                        // Rooms whose names do not contain this text are ignored entirely and
                        // never counted.
                        if (room.GetName().Contains("卫"))  //对卫生间创建分集水器
                        {
                            count++;
                            XYZ roomPoint = room.GetPoint();
                            //获取卫生间的边界墙信息
                            List<Dictionary<Wall, Curve>> outWallsCurves = room.GetWallAndCurve(Doc);
                            // These element ids feed GetNearRoom below, while GetAllElements on
                            // the next call supplies the fixtures that are classified.
                            List<ElementId> roomEleIds = room.GetAllEles();
                            //获取有热水器或水管井的图元集合
                            List<ElementId> waterInstances = room.GetAllElements(Doc);
                            //先遍历自身房间是否存在分数器去重  存在则不继续创建
                            bool isExistMainfoldInstance1 = false;
                            // Fixtures of this room itself (plumbing fixtures, plus electrical
                            // equipment whose family name contains "热水器"); its size is used as the
                            // outlet count when no neighbour is chosen, and as part of waterCount
                            // otherwise.
                            List<FamilyInstance> waterInstance1 = new List<FamilyInstance>();
                            foreach (ElementId elementId in waterInstances)
                            {
                                FamilyInstance fmIns = Doc.GetElement(elementId) as FamilyInstance;
                                if (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures || (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ElectricalEquipment && fmIns.Symbol.FamilyName.Contains("热水器")))
                                {
                                    waterInstance1.Add(fmIns);
                                }
                                //存在分集水器
                                if (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment && fmIns.Symbol.FamilyName.Contains("分水器"))
                                {
                                    isExistMainfoldInstance1 = true;
                                    break;
                                }
                            }

                            // A manifold already in the room stops all work on it; the break above
                            // means fixtures listed after the manifold were not collected, which
                            // does not matter because the room is skipped.
                            if (isExistMainfoldInstance1)
                            {
                                userMessage.AddLine("此房间存在分数器。\tId：" + room.Id);
                                continue;
                            }

                            Room bathRoom = null;
                            List<FamilyInstance> waterInstance = new List<FamilyInstance>();

                            // Gathers every instance seen in the inspected neighbours, including
                            // ones not counted as water fixtures; it is used later to look for
                            // doors or windows on the parallel wall.
                            List<FamilyInstance> allWaterInstance = new List<FamilyInstance>();
                            //获取卫生间的临近卫生间集合
                            List<ElementId> bathRoomIds = room.GetNearRoom(Doc, roomIds, roomEleIds);
                            // Neighbours are checked in the order returned, and only the first
                            // that holds a water fixture becomes bathRoom; names containing 厨, 卧
                            // or 衣帽 are skipped before any of their elements are read.
                            foreach (ElementId elementId in bathRoomIds)
                            {
                                bool isExistWaterInstance = false;
                                Room bathRoom2 = Doc.GetElement(elementId) as Room;
                                string bathRoom2Name = bathRoom2.Name;
                                if (bathRoom2Name.Contains("厨") || bathRoom2Name.Contains("卧") || bathRoom2Name.Contains("衣帽"))
                                {
                                    continue;
                                }
                                //获取物体集合
                                List<ElementId> waterInstanceIds = bathRoom2.GetAllElements(Doc);
                                //遍历第二个房间的构成图元
                                foreach (ElementId elementId2 in waterInstanceIds)
                                {
                                    FamilyInstance fmIns = Doc.GetElement(elementId2) as FamilyInstance;
                                    // Added before classification, so non-water instances of every
                                    // inspected neighbour end up here too.
                                    allWaterInstance.Add(fmIns);
                                    if (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures || (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ElectricalEquipment && fmIns.Symbol.FamilyName.Contains("热水器")))
                                    {
                                        waterInstance.Add(fmIns);
                                        isExistWaterInstance = true;
                                    }
                                    //存在分集水器去重
                                    if (fmIns.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment && fmIns.Symbol.FamilyName.Contains("分水器"))
                                    {
                                        isExistMainfoldInstance1 = true;
                                        break;
                                    }
                                }

                                // Because the loop breaks right after this, waterInstance holds
                                // only the chosen neighbour's fixtures.
                                if (isExistWaterInstance)
                                {
                                    bathRoom = bathRoom2;
                                }
                                if (isExistWaterInstance)//如果包含水图元则退出循环
                                    break;
                            }

                            // This branch runs whenever no neighbour had a water fixture, whatever
                            // the neighbour loop set in isExistMainfoldInstance1; the outlet count
                            // is just the room's own fixture count.
                            if (bathRoom == null)  //该卫生间没有临近的带有热水器水图元所在卫生间
                            {
                                FamilyInstance manifoldInstance = CreateMainifoldByBathRoom(Doc, viewPlan, room,
                                outWallsCurves, waterInstance1, roomPoint, manifoldSymbol, level,
                                waterInstance1.Count, out StringBuilder message, out StringBuilder message2);
                                if (message.Length > 0 || message2.Length > 0)
                                {
                                    cathMessage.AddLine(message);
                                    userMessage.AddLine(message2);
                                }
                                if (manifoldInstance != null)
                                    successIns.Add(manifoldInstance);
                            }
                            else //该卫生间存在带有热水器或水管井的临近卫生间
                            {
                                // A manifold flag set by any inspected neighbour, not only the
                                // chosen one, ends processing of this room here.
                                if (isExistMainfoldInstance1)
                                {
                                    userMessage.AddLine("此房间存在分数器。\tId：" + room.Id);
                                    continue;
                                }

                                List<Dictionary<Wall, Curve>> bathOutWallsCurves = bathRoom.GetWallAndCurve(Doc);
                                // waterInstance cannot be empty at this point, since bathRoom is
                                // assigned only after a fixture was added; connector 1 of its
                                // first fixture locates the neighbour wall it sits on.
                                Connector connectorOrigin = waterInstance.FirstOrDefault().GetInstanceConnector(1);
                                Wall wall = null;
                                Curve curve = null;
                                // GetWallByPoint fills wall and curve by reference from the
                                // neighbour's boundary; both stay null if it assigns nothing,
                                // which would make the next loop throw into the outer catch.
                                connectorOrigin.Origin.GetWallByPoint(bathOutWallsCurves, ref wall, ref curve);

                                Wall wall2 = null;
                                Curve curve2 = null;
                                // Picks the first other boundary wall of the neighbour whose line
                                // IsParallel reports as parallel and for which
                                // GetParallelLinesPoint with argument 0 returns null; the search
                                // stops at the first match across all dictionaries.
                                foreach (Dictionary<Wall, Curve> dic in bathOutWallsCurves)
                                {
                                    bool isBreak = false;
                                    foreach (KeyValuePair<Wall, Curve> keyValuePair in dic)
                                    {
                                        if (wall.Id != keyValuePair.Key.Id)
                                        {
                                            XYZ parallelPoint = curve.GetLine().GetParallelLinesPoint(keyValuePair.Value.GetLine(), 0);
                                            if (curve.GetLine().IsParallel(keyValuePair.Value.GetLine()) && parallelPoint == null)
                                            {
                                                wall2 = keyValuePair.Key;
                                                curve2 = keyValuePair.Value;
                                                isBreak = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (isBreak)
                                        break;
                                }

                                // Outlet count covers both rooms, e.g. 3 fixtures in this room and
                                // 2 in the neighbour give 5 outlets.
                                int waterCount = waterInstance1.Count + waterInstance.Count;
                                if (wall2 != null)  //如果存在平行墙
                                {
                                    //找到平行墙上面的门
                                    List<FamilyInstance> doorWindows = wall2.GetDoorWindowsDoorByWall(allWaterInstance);
                                    // Doors and windows are searched among allWaterInstance only,
                                    // so only instances collected from the inspected neighbours
                                    // can block the parallel wall.
                                    if (doorWindows == null || doorWindows.Count == 0)  //如果不存进去门窗 则可以在该平行墙上面创建分集水器
                                    {
                                        // nearPoint comes from the wall curve's tessellation,
                                        // which for a straight wall is its two endpoints, and
                                        // GetDifferentPoint then returns the other one.
                                        XYZ nearPoint = roomPoint.GetNearPointByPoint(curve2.Tessellate().ToList());
                                        XYZ differentPoint = GetDifferentPoint(nearPoint, curve2);

                                        // line1 runs from the far endpoint to nearPoint, so its
                                        // negated direction points along the wall away from
                                        // nearPoint.
                                        Line line1 = Line.CreateBound(differentPoint, nearPoint);
                                        XYZ differentPoint2 = roomPoint.GetProject(curve2.GetLine()).UniteZ(roomPoint.Z);
                                        // line2 runs from the projection of the room point on the
                                        // wall line (lifted to the room point's height) to the
                                        // room point, so its direction points off the wall into
                                        // the room; CreateBound throws if the two points coincide.
                                        Line line2 = Line.CreateBound(differentPoint2, roomPoint);

                                        //计算分集水器移动的向量
                                        XYZ vector = nearPoint + line1.Direction.Negate() * 1.1482939632545932 + line2.Direction * 0.18044619422572178;
                                        // Each room on this path gets its own transaction inside
                                        // the outer group, so a failure rolls back only this
                                        // room's instance.
                                        using (Transaction transaction = new Transaction(Doc, "创建"))
                                        {
                                            if (transaction.GetStatus() != TransactionStatus.Started)
                                            {
                                                transaction.Start();
                                            }

                                            FamilyInstance manifoldInstance = null;
                                            bool isRollBack = false;
                                            try
                                            {
                                                using (SubTransaction subTransaction2 = new SubTransaction(Doc))
                                                {
                                                    subTransaction2.Start();
                                                    // The instance is placed at the point shifted
                                                    // 1.148... along the wall and 0.180... off it;
                                                    // 0.984... is the same value passed to
                                                    // CreateInstance in CreateMainifoldByBathRoom.
                                                    manifoldInstance = WaterFamilyInstance.CreateInstance(Doc, vector, manifoldSymbol, level, 0.9842519685039369);
                                                    subTransaction2.Commit();
                                                }

                                                if (manifoldInstance == null)
                                                {
                                                    // A null instance marks the room transaction for
                                                    // rollback, so the later Commit is skipped.
                                                    isRollBack = true;
                                                    userMessage.AddLine("创建失败。\tId：" + room.Id);
                                                    Elemente x = new Elemente();
                                                    x.Id = room.Id.IntegerValue;
                                                    x.Name = room.Name;
                                                    ele.Add(x);
                                                }
                                                else
                                                {
                                                    // Rotation and the outlet count are applied in a
                                                    // separate sub-transaction after creation, using
                                                    // line1 as the reference direction and the placement
                                                    // point as the pivot.
                                                    using (SubTransaction subTransaction2 = new SubTransaction(Doc))
                                                    {
                                                        subTransaction2.Start();
                                                        AdjustInstance(Doc, manifoldInstance, line1, vector, waterCount);
                                                        subTransaction2.Commit();
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Any exception from creation or adjustment is
                                                // reported and marks the transaction for rollback,
                                                // but unlike a null result it does not add the room
                                                // to ele.
                                                userMessage.AddLine("创建失败。\tId：" + room.Id);
                                                manifoldInstance = null;
                                                isRollBack = true;
                                            }

                                            // Commit happens only when neither a null instance nor
                                            // an exception occurred, so successIns receives only
                                            // instances whose transaction was committed.
                                            if (isRollBack)
                                            {
                                                transaction.RollBack();
                                            }
                                            else
                                            {
                                                transaction.Commit();
                                            }


                                            if (manifoldInstance != null)
                                                successIns.Add(manifoldInstance);
                                        }
                                    }
                                    else  //按照无平行墙处理
                                    {
                                        FamilyInstance manifoldInstance2 = CreateMainifoldByBathRoom(Doc, viewPlan, room,
                                 outWallsCurves, waterInstance1, roomPoint, manifoldSymbol, level,
                                 waterCount, out StringBuilder message, out StringBuilder message2);
                                        if (message.Length > 0)
                                        {
                                            cathMessage.AddLine(message);
                                        }
                                        if (message2.Length > 0)
                                        {
                                            userMessage.AddLine(message2);
                                        }

                                        if (manifoldInstance2 != null)
                                            successIns.Add(manifoldInstance2);
                                    }

                                }
                                else //没有平行墙
                                {
                                    FamilyInstance manifoldInstance = CreateMainifoldByBathRoom(Doc, viewPlan, room,
                                     outWallsCurves, waterInstance1, roomPoint, manifoldSymbol, level,
                                     waterCount, out StringBuilder message, out StringBuilder message2);
                                    if (message.Length > 0)
                                    {
                                        cathMessage.AddLine(message);
                                    }
                                    if (message2.Length > 0)
                                    {
                                        userMessage.AddLine(message2);
                                    }

                                    if (manifoldInstance != null)
                                        successIns.Add(manifoldInstance);
                                }
                            }
                        }
                    }

                    // A single summary line appears only when the number placed equals the number
                    // of matching rooms; any skipped or failed room instead produces one line per
                    // placed instance, keyed by its Room id.
                    if (successIns.Count == count)
                    {
                        userMessage.AddLine("创建成功");
                    }
                    else
                    {
                        foreach (FamilyInstance instance in successIns)
                        {
                            userMessage.AddLine(instance.Room.Id + ":\t创建成功");
                        }
                    }

                }
                catch (Exception ex)
                {
                    // An exception anywhere outside the inner try blocks, such as an empty room
                    // list or a null wall, lands here and stops processing of all remaining rooms,
                    // while instances already committed are kept.
                    cathMessage.AddLine(ex.ExceptionMessage());
                }

                // Runs after the catch as well, so rooms finished before an exception stay in the
                // document as a single undo step.
                transactionGroup.Assimilate();
            }
        }

        /// <summary>
        /// Returns the first instance that fits on a ranked boundary wall, or null; each candidate
        /// wall is tried in its own transaction group that is rolled back on failure, and any
        /// exception yields null plus one line in each message builder.
        /// </summary>
        public FamilyInstance CreateMainifoldByBathRoom(Document Doc,
            ViewPlan viewPlan, Room room, List<Dictionary<Wall, Curve>> outWallsCurves,
            List<FamilyInstance> bathInstances, XYZ roomPoint, FamilySymbol familySymbol,
            Level level, int count, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            FamilyInstance familyInstance = null;
            try
            {
                // Only the first door returned is used; a room without doors makes First throw,
                // which is reported through the catch at the end.
                FamilyInstance door = room.GetDoors(Doc).First();//获取房间门集合
                List<Curve> outWallCurves = new List<Curve>();   //带房间外边墙所有墙构成的线 集合
                foreach (Dictionary<Wall, Curve> dic in outWallsCurves)
                {
                    foreach (KeyValuePair<Wall, Curve> keyValuePair in dic)
                    {
                        outWallCurves.Add(keyValuePair.Value);
                    }
                }

                // The door's host wall is matched by id against the boundary; if it is not there,
                // curve stays null and the first GetLine call on it throws into the catch.
                Wall doorWall = door.Host as Wall;
                Curve curve = null;
                foreach (Dictionary<Wall, Curve> dic in outWallsCurves)
                {
                    bool isBreak = false;
                    foreach (KeyValuePair<Wall, Curve> keyValuePair in dic)
                    {
                        if (keyValuePair.Key.Id == doorWall.Id)  //对比门所在的墙是否在墙集合中存在
                        {
                            curve = keyValuePair.Value;
                            isBreak = true;
                            break;
                        }
                    }

                    if (isBreak) break;
                }

                //获取门的方向线
                Line line = door.GetDoorLine();

                //卫生间内的边界信息集合  排除了门所在的墙
                List<ManifoldEntity> manifoldEntities = new List<ManifoldEntity>();
                List<ManifoldEntity> manifoldEntities1 = new List<ManifoldEntity>();

                foreach (Dictionary<Wall, Curve> dic in outWallsCurves)
                {
                    foreach (KeyValuePair<Wall, Curve> keyValuePair in dic)
                    {
                        if (keyValuePair.Key.Id == doorWall.Id) continue;//排除门所在的墙
                        // Both values compare each other wall with the door wall's line: a
                        // non-null intersection puts the wall in the perpendicular list, otherwise
                        // a non-null GetParallelLinesPoint puts it in the parallel list, and a
                        // wall giving neither is dropped.
                        XYZ intersectionPoint = curve.GetLine().GetIntersectionPoint(keyValuePair.Value.GetLine());
                        XYZ nearPoint = curve.GetLine().GetParallelLinesPoint(keyValuePair.Value.GetLine(), 0);

                        ManifoldEntity manifoldEntity = new ManifoldEntity();
                        manifoldEntity.WallId = keyValuePair.Key.Id;
                        manifoldEntity.Wall = keyValuePair.Key;
                        manifoldEntity.WallCurve = keyValuePair.Value;

                        // The wall line is cloned before MakeUnbound so the stored WallCurve keeps
                        // its bounds while distances are measured to the infinite line.
                        Line line1 = keyValuePair.Value.Clone() as Line;
                        line1.MakeUnbound();

                        //计算门方向线后得到的点集合中距离墙线的最近点
                        double distance = double.MaxValue;
                        XYZ nearPoint1 = null;
                        foreach (XYZ xYZ in line.Tessellate())
                        {
                            // Dis ends up as the smallest distance from any tessellated point of
                            // the door line to this wall's infinite line, and NearDoorPoint is
                            // that point; e.g. door-line points at distances 0.2 and 0.9 give Dis
                            // 0.2.
                            double dis = line1.Distance(xYZ);
                            if (dis < distance)
                            {
                                distance = dis;
                                nearPoint1 = xYZ;
                            }
                        }

                        //重置距离
                        manifoldEntity.Dis = distance;
                        //重置与门最近的点
                        manifoldEntity.NearDoorPoint = nearPoint1;

                        //判断卫生间集合是否存在物体，若存在则判断边界线是否垂直于门的方向线
                        foreach (FamilyInstance fmIns1 in bathInstances)
                        {
                            // Each fixture is attached to the wall its connector 1 maps to, or to
                            // any wall for which that fixture's wall line yields a non-null
                            // GetParallelLinesPoint, so one fixture can be a member of several
                            // walls.
                            Connector Connector1 = fmIns1.GetInstanceConnector(1);
                            Wall wall = null;
                            Curve curve2 = null;
                            Connector1.Origin.GetWallByPoint(outWallsCurves, ref wall, ref curve2);

                            XYZ nearPoint2 = curve2.GetLine().GetParallelLinesPoint(manifoldEntity.WallCurve.GetLine(), 0);

                            // MemberLists stays null for a wall with no members, which is what the
                            // ranking below tests instead of a zero count.
                            if (wall.Id == manifoldEntity.WallId || nearPoint2 != null)  //如果是当前墙  或是平行墙
                            {
                                if (manifoldEntity.MemberLists == null || manifoldEntity.MemberLists.Count == 0)
                                {
                                    List<FamilyInstance> members = new List<FamilyInstance>();
                                    members.Add(fmIns1);
                                    manifoldEntity.MemberLists = members;
                                }
                                else
                                {
                                    manifoldEntity.MemberLists.Add(fmIns1);
                                }
                            }
                        }

                        if (intersectionPoint != null)  //如果有交点 说明导入肯定垂直于门的方向线

                        {
                            manifoldEntity.IsVertical = true;
                            manifoldEntities.Add(manifoldEntity);
                        }
                        else if (nearPoint != null)  //平行
                        {
                            manifoldEntity.IsVertical = false;
                            manifoldEntities1.Add(manifoldEntity);
                        }

                    }
                }

                List<ManifoldEntity> sourceList = new List<ManifoldEntity>();
                // With two or more perpendicular walls only the first and last are compared; walls
                // between them are kept only in the branches that add whole lists.
                if (manifoldEntities.Count > 1)
                {    /*如果卫生间与门方向线垂直的墙大于1则说明多面墙(L型卫生间)存在拐墙处有水图元
                            因此这个时候对墙进行择优 选择墙边可以得到最小的知道成本的线  即：排序吧*/
                    int count1 = 0;
                    if (manifoldEntities.FirstOrDefault().MemberLists != null)
                    {
                        count1 = manifoldEntities.FirstOrDefault().MemberLists.Count();
                    }
                    int count2 = 0;
                    if (manifoldEntities.LastOrDefault().MemberLists != null)
                    {
                        count2 = manifoldEntities.LastOrDefault().MemberLists.Count();
                    }
                    // Equal counts include both null (no fixtures); the wall nearer the door line
                    // is then tried first, e.g. Dis 0.8 and 0.3 put the second wall first.
                    if (count1 == count2)  //如果两个墙边上都带有给排水元素or都不带则比较距离
                    {
                        double distance1 = manifoldEntities.FirstOrDefault().Dis;
                        double distance2 = manifoldEntities.LastOrDefault().Dis;
                        // When swapping, sourceList receives only the last and first entries, so a
                        // middle perpendicular wall is not tried on this path.
                        if (distance1 > distance2)  //如果第一个距离大 卫生间垂直墙外墙的距离 则交换存储顺序
                        {
                            sourceList.Add(manifoldEntities.LastOrDefault());
                            sourceList.Add(manifoldEntities.FirstOrDefault());
                        }
                        else
                        {
                            sourceList.AddRange(manifoldEntities);
                        }
                    }
                    else
                    {
                        // Walls without fixtures come first, then the rest by ascending member
                        // count, e.g. counts null, 2, 1 are tried as null, 1, 2.
                        List<ManifoldEntity> manifoldEntities2 = manifoldEntities.Where(x => x.MemberLists == null).ToList();//没带给排水元素的墙边
                        //没带给排水元素的墙边优先排前面
                        sourceList.AddRange(manifoldEntities2);
                        List<ManifoldEntity> manifoldEntities3 = manifoldEntities.Where(x => x.MemberLists != null).OrderBy(x => x.MemberLists.Count()).ToList();//带给排水元素的墙边 按照带的个数排序
                        sourceList.AddRange(manifoldEntities3);
                    }
                }
                else
                {
                    // With at most one perpendicular wall, it goes first and the parallel walls
                    // follow in the order they were collected.
                    if (manifoldEntities != null)
                    {
                        sourceList.AddRange(manifoldEntities);
                    }
                    else
                    {
                        manifoldEntities1 = manifoldEntities1.OrderBy(x => x.MemberLists.Count()).ToList();
                    }
                    sourceList.AddRange(manifoldEntities1);
                }

                //开始创建分集水器
                int sign1 = 0;
                // sign1 counts attempts so the "no suitable position" message is written only when
                // the last candidate fails; an empty sourceList returns null without any message.
                foreach (ManifoldEntity manifoldEntity in sourceList)
                {
                    sign1++;
                    // nearPoint is taken from the wall's tessellation relative to NearDoorPoint,
                    // and line1 points from it toward the wall's other tessellated point, giving
                    // the direction along the wall used for offset, rotation and shifting.
                    XYZ nearPoint = manifoldEntity.NearDoorPoint.GetNearPointByPoint(manifoldEntity.WallCurve.Tessellate().ToList());
                    XYZ differentPoint = GetDifferentPoint(nearPoint, manifoldEntity.WallCurve);
                    Line line1 = Line.CreateBound(nearPoint, differentPoint);

                    XYZ differentPoint2 = roomPoint.GetProject(manifoldEntity.WallCurve.GetLine()).UniteZ(roomPoint.Z);
                    Line line2 = Line.CreateBound(differentPoint2, roomPoint);

                    XYZ manifoldInstancePoint1 = null;
                    // For a parallel wall the start point is NearDoorPoint projected onto the wall
                    // line, then moved 0.164... along line1.
                    if (!manifoldEntity.IsVertical) //水平 说明卫生间是长方形
                    {
                        XYZ doorNearPoint = manifoldEntity.NearDoorPoint.GetProject(manifoldEntity.WallCurve.GetLine());
                        manifoldInstancePoint1 = doorNearPoint + line1.Direction * 0.16404199475065617;
                    }
                    else //卫生间是L形
                    {
                        // A perpendicular wall farther than 0.492... from the door line starts
                        // 0.164... along it; a nearer one adds the door width, e.g. width 2.5
                        // gives an offset of 2.664... from nearPoint.
                        if (manifoldEntity.Dis > 0.49212598425196846)  //如果门与该墙的距离大于安装间距,直接贴着墙放
                        {
                            manifoldInstancePoint1 = nearPoint + line1.Direction * 0.16404199475065617;
                        }
                        else //否则避开门宽放置
                        {
                            double doorWidth = door.GetDoorWidth();
                            manifoldInstancePoint1 = nearPoint + line1.Direction * (doorWidth + 0.16404199475065617);
                        }
                    }

                    // Every candidate is then pushed 0.1476... off the wall toward the room point.
                    manifoldInstancePoint1 = manifoldInstancePoint1 + line2.Direction * 0.14763779527559054;

                    // Each candidate wall gets a fresh group so that creation, rotation and any
                    // moves for a rejected wall are all rolled back before the next wall is tried.
                    using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
                    {
                        if (transactionGroup.GetStatus() != TransactionStatus.Started)
                        {
                            transactionGroup.Start();
                        }
                        //先放于点在合适位置
                        using (Transaction transaction = new Transaction(Doc, "创建"))
                        {
                            transaction.Start();
                            familyInstance = WaterFamilyInstance.CreateInstance(Doc, manifoldInstancePoint1, familySymbol, level, 0.9842519685039369);
                            transaction.Commit();
                        }

                        //再旋转
                        using (Transaction transaction = new Transaction(Doc, "创建"))
                        {
                            transaction.Start();
                            AdjustInstance(Doc, familyInstance, line1, manifoldInstancePoint1, count);
                            transaction.Commit();
                        }

                        //如果与卫生间声明呃设备重合 则需要向内偏移一定数值
                        while (true)
                        {
                            //先获取分集水器3D盒子组成的线
                            List<Line> lines = familyInstance.GetBoxLines(Doc);
                            // The current location is re-read each pass, so the in-room test below
                            // uses the position after earlier moves.
                            manifoldInstancePoint1 = familyInstance.GetPoint();

                            bool isExist = false;
                            foreach (FamilyInstance f in bathInstances)
                            {
                                List<Line> curves = f.GetBoxLines(Doc);
                                // Boundary lines of the room are added to each fixture's box
                                // lines, so a manifold crossing a wall also counts as overlapping,
                                // but only while that fixture's offset is below the threshold.
                                outWallCurves.ForEach(x => curves.Add(x.GetLine()));

                                foreach (Curve item in curves)
                                {
                                    foreach (Curve item1 in lines)
                                    {
                                        XYZ xYZ1 = item1.GetLine().GetIntersectionPoint(item.GetLine());
                                        if (xYZ1 != null)
                                        {
                                            double offset = f.GetElementOffset();
                                            // Fixtures whose GetElementOffset is 0.984... or more
                                            // never cause a shift; with no fixtures in
                                            // bathInstances no check runs and the first placement
                                            // is accepted.
                                            if (offset < 0.9842519685039369)
                                            {
                                                isExist = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isExist)
                                        break;
                                }
                                if (isExist)
                                    break;
                            }

                            if (isExist)  //如果发生重叠则向内偏移
                            {
                                // XYZ2 is the far end of the manifold after adding its "分集水器长度"
                                // parameter plus 0.1148..., measured along line1 from the current
                                // location.
                                XYZ XYZ2 = manifoldInstancePoint1 + line1.Direction *
                                    (familyInstance.GetParameter("分集水器长度").AsDouble() + 0.11482939632545931);
                                // The move is allowed only while both the current point and XYZ2,
                                // taken at the room point's height, stay inside the room; this
                                // test is what ends repeated shifts.
                                if (room.IsPointInRoom(manifoldInstancePoint1.UniteZ(roomPoint.Z))
                                    && room.IsPointInRoom(XYZ2.UniteZ(roomPoint.Z)))
                                {
                                    using (Transaction transaction = new Transaction(Doc, "移动"))
                                    {
                                        transaction.Start();
                                        // Each overlap shifts the instance 0.3 along line1 in its
                                        // own committed transaction, then the while loop re-runs
                                        // the overlap test at the new location.
                                        ElementTransformUtils.MoveElement(Doc, familyInstance.Id, line1.Direction * 0.3);
                                        transaction.Commit();
                                    }
                                }
                                else
                                {
                                    familyInstance = null;
                                    // familyInstance is cleared before this test, so a wall that
                                    // fails leaves null for the rollback below and for the return
                                    // value if it was the last candidate.
                                    if (sign1 == sourceList.Count)
                                    {
                                        userMessage.AddLine("没有合适位置放置分数器!");
                                    }
                                    break;
                                }

                            }
                            else
                            {
                                break;
                            }
                        }

                        //如果分集水器为空并且是最后一个，就放不下分集水器
                        if (familyInstance == null)//如果分集水器为空，则回退回去然后尝试下一个墙时
                        {
                            // Rolling back the group removes the instance and all its moves; the
                            // foreach then continues with the next ranked wall.
                            transactionGroup.RollBack();
                        }
                        else
                        {
                            transactionGroup.Commit();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing here means a caught exception always yields null, even if an instance
                // was placed and committed earlier.
                familyInstance = null;
                cathMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("此房间创建失败 id\t" + room.Id);
            }

            return familyInstance;
        }

        /// <summary>
        /// Returns the first tessellated point of the curve that IsAlmostEqualTo does not match,
        /// which for a straight wall is its other endpoint; it returns null if every point matches,
        /// and Line.CreateBound would then throw in the callers.
        /// </summary>
        public XYZ GetDifferentPoint(XYZ point, Curve curve)
        {
            XYZ diffPoint = null;
            foreach (XYZ xYZ in curve.Tessellate())
            {
                if (!xYZ.IsAlmostEqualTo(point))
                {
                    diffPoint = xYZ; break;
                }
            }
            return diffPoint;
        }

        /// <summary>
        /// Rotates the instance about a vertical axis through placePoint and writes count into its
        /// "出口管数量" parameter; callers run it inside an open transaction or sub-transaction.
        /// </summary>
        public void AdjustInstance(Document Doc, FamilyInstance manifoldInstance,
            Line line, XYZ placePoint, int count)
        {
            //调整族方向
            XYZ vector1 = XYZ.BasisX;
            XYZ vector2 = line.Direction;
            // GetAngle is in degrees, measured counterclockwise about Z (0 to 360), so two wall
            // directions mirrored about X give different rotations.
            double angel = vector1.GetAngle(vector2);

            // The axis comes from GetAxisRotation on placePoint with BasisZ; e.g. a line direction
            // of (0,1,0) gives 90 degrees, and AngleToRadian turns it into the radian angle
            // RotateElement expects.
            Line axisRotation = placePoint.GetAxisRotation(XYZ.BasisZ);
            //旋转族图元
            ElementTransformUtils.RotateElement(Doc, manifoldInstance.Id,
                axisRotation, angel.AngleToRadian());

            // count is the outlet total from the caller, e.g. waterCount of 5 sets the parameter
            // to 5.
            manifoldInstance.GetParameter("出口管数量").Set(count);
        }
    }
}

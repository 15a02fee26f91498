/*
 * Connects plumbing fixtures in a list of Revit rooms to existing supply pipes, with all edits
 * grouped under one transaction group. For each room it picks reference pipes on the room's level,
 * borrowing them from an adjacent bathroom or IsGxs room when the room has none. It then gathers
 * the room's fixtures and looks for a manifold in the room, in adjacent bathroom or IsGxs rooms,
 * or in a washroom behind the room's first door. Angle valves are placed first, and open cold and
 * hot inlets are routed only when that step reports nothing. Without a manifold, branch pipes are
 * created and teed into the reference pipes in distance order, and leftover hot-water stubs and
 * their valves are removed; with a manifold, CreateTrap handles the room and its paired
 * neighbours. Problems collect in errorMessage and notes for the user in userMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using Connector = Autodesk.Revit.DB.Connector;
using RevitRoom = Autodesk.Revit.DB.Architecture.Room;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {
        #region 方法

        #region 构件连接

        /// <summary>
        /// 构件连接
        /// </summary>
        /// <param name="roomList"></param>
        /// <param name="errorMessage">错误的信息例如：管线创建错误</param>
        /// <param name="userMessage"></param>
        public void ComponentConnection(List<RevitRoom> roomList, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            var log = new DebugLog("构件连接", SoftWareType.BaseResidential);
            // Both builders are created before the try block, so the catch at the end can always
            // append to errorMessage and callers always get non-null builders, even when
            // processing stops early.
            errorMessage=new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                // Each step below commits its own transaction inside this group, and Assimilate at
                // the end merges them into one undo step. If an exception reaches the outer catch,
                // Assimilate is skipped and the group is disposed without being finished.
                using (var transGroup = new TransactionGroup(Doc, "构件连接"))
                {
                    transGroup.Start();
                    // Unit and house-type values come from the first room only, so every room in
                    // roomList is treated as part of the same unit and house type. An empty list
                    // makes First throw, and the outer catch reports it.
                    String entrance = roomList.First().LookupParameter("单元信息").AsString();
                    String huxinInfo = roomList.First().LookupParameter("户型信息").AsString();

                    // RevitDateGet fills the list with the per-house-type settings stored in the
                    // document.
                    List<DFWaterHouseTypeInfo> DFWaterInfoList = new List<DFWaterHouseTypeInfo>();
                    StoreDateInfoRepair.RevitDateGet(Doc, DFWaterInfoList);

                    // The first entry whose entrance and house type both match and whose
                    // indoorValve is "安装" (install) sets the shared isFixGlobeValue field. This
                    // loop only ever sets it to true and never clears it.
                    foreach (DFWaterHouseTypeInfo kj in DFWaterInfoList)
                    {
                        if (kj.entrance.Equals(entrance) && kj.houseType.Equals(huxinInfo))
                        {
                            if (kj.indoorValve.Equals("安装"))
                            {
                                isFixGlobeValue = true;
                                break;
                            }
                        }
                    }

                    StringBuilder message, message2;
                    // Both valve families are loaded from the program's family library folder. Any
                    // load message is copied to errorMessage but does not stop the run.
                    JtFamily.Load(Doc, "止回阀", BPath.ProgramPath + "\\FamilyLib\\2018\\ComponentConFamily\\18\\止回阀.rfa", out message);
                    JtFamily.Load(Doc, "截止阀", BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellBranchFamily\\18\\截止阀.rfa", out message2);
                    if (message.Length > 0) errorMessage.Append(message);
                    if (message2.Length > 0) errorMessage.Append(message2);
                    //获取截止阀的族类型
                    var valveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "截止阀");
                    var checkSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "止回阀");
                    using (var transCheck = new Transaction(Doc, "激活"))
                    {
                        transCheck.Start();
                        if (!valveSymbol.IsActive) valveSymbol.Activate();//激活族类型
                        if (!checkSymbol.IsActive) checkSymbol.Activate();
                        transCheck.Commit();
                    }
                    // The level and the "给排水建模平面" plan view of the first room are reused for every
                    // room, so the rooms are expected to share one level. The plan view is what
                    // PipeInsideTheRoomBoundary searches for pipes.
                    var roomInfo = roomList.First();
                    var level = roomInfo.Level;
                    var plan = level.GetViewPlan(Doc, null, "给排水建模平面");

                    // type holds the pipe type of the current room's first reference pipe and is
                    // reassigned for each room that has one.
                    var type = (PipeType)null;
                    foreach (var room in roomList)
                    {
                        //获取该匹配间内的管线
                        var pipesInside = PipeInsideTheRoomBoundary(room, Doc, plan);
                        // Fallback when the room has no pipes: the ids of its wall and boundary
                        // elements serve as adjacency ids, and GetNearRoom looks for neighbours
                        // among the ids of roomList.
                        if (pipesInside == null || pipesInside.Count == 0)
                        {
                            var roomWalls = room.GetWallAndCurve(Doc);
                            var adjustRoomsReList = new List<ElementId>();
                            foreach (var dictionary in roomWalls)
                            {
                                foreach (var element in dictionary.Keys)
                                    adjustRoomsReList.Add(element.Id);
                            }

                            List<ElementId> reList_Room = new List<ElementId>();
                            foreach (RevitRoom iEdit in roomList)
                            {
                                reList_Room.Add(iEdit.Id);
                            }
                            var NearRoom= WaterRoom.GetNearRoom(room, Doc, reList_Room, adjustRoomsReList);
                            RevitRoom matchedRoom = null;
                            if (NearRoom == null || NearRoom.Count == 0)
                            {
                            }
                            else
                            {
                                // The first neighbour, other than the room itself, that is a
                                // bathroom or an IsGxs room lends its pipes. If there is none,
                                // pipesInside stays empty and the room falls into the no-pipe
                                // branch further down.
                                foreach (var t in NearRoom)
                                {

                                    var GanRoom = Doc.GetElement(t) as RevitRoom;
                                    if (GanRoom.Id == room.Id)
                                    {
                                    }
                                    else
                                    {

                                        if (GanRoom.IsBathroom() || GanRoom.IsGxs())
                                        {
                                            //相邻的卫生间或干湿区作为匹配房间
                                            matchedRoom = GanRoom;
                                            break;

                                        }
                                    }
                                        

                                }

                                if (matchedRoom!=null)
                                {
                                    pipesInside = PipeInsideTheRoomBoundary(matchedRoom, Doc, plan);
                                }
                                
                            }

                        }

                        // levelName is read from the room's "标高" parameter, as a string if it
                        // stores one and otherwise as its display value. It stays null when the
                        // parameter is missing, and then no pipe passes the level test below,
                        // because string.Equals(null) is false.
                        String levelName = null;
                        if (JtElement.GetParameter(room, "标高") != null)
                        {
                            if (JtElement.GetParameter(room, "标高").AsString() != null)
                            {
                                levelName = JtElement.GetParameter(room, "标高").AsString();
                            }

                            else if (JtElement.GetParameter(room, "标高").AsValueString() != null)
                            {
                                levelName = JtElement.GetParameter(room, "标高").AsValueString();
                            }
                        }

                        // Reference pipes are those whose "参照标高" display value equals levelName.
                        // Pipes whose system abbreviation contains "WS" are excluded, and non-pipe
                        // elements are ignored.
                        List<Pipe> refPipeList = new List<Pipe>();
                        //拿着我们这个房间 去判断 这个房间的标高和出入管是否一致
                        if (pipesInside != null && pipesInside.Count > 0)
                        {
                            foreach (Element t in pipesInside)
                            {
                                if (t is Pipe)
                                {
                                    if (JtElement.GetParameter(t, "参照标高").AsValueString().Equals(levelName))
                                    {
                                        var pipe = t as Pipe;

                                        if(pipe.GetMepSystemAbbreviate(Doc).Contains("WS"))
                                            continue;

                                        refPipeList.Add(pipe);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Rooms with no pipes at all, even after the neighbour fallback, are
                            // skipped: balconies silently, every other room with a note in
                            // userMessage.
                            if (room.IsBalcony())
                                continue;
                            userMessage.Append(room.Id + "有水房间内不存在管道，请检查");
                            continue;
                        }
                        // The pipe type of the first matching reference pipe is used for every new
                        // pipe in this room. If no pipe matched the level, the room is skipped.
                        if (refPipeList.Count == 0) continue;
                        type = refPipeList.First().PipeType;
                        // roomListCopy gets roomList without duplicates (compared by ElementId),
                        // while roomIdListAll keeps every id. The copy is used again in the
                        // manifold branch.
                        var roomListCopy = new List<RevitRoom>();
                        //初始化该匹配间内的相关元素ID
                        var roomIdList = new List<ElementId>();
                        FamilyInstance dis = null;

                        List<ElementId> reList;
                        // roomIdList holds the ids of this room's wall and boundary elements and
                        // is used as the adjacency input to GetNearRoom.
                        var roomElements = room.GetWallAndCurve(Doc);

                        foreach (var dicElements in roomElements)
                        {
                            foreach (var element in dicElements.Keys)
                                roomIdList.Add(element.Id);
                        }
                        var roomIdListAll = new List<ElementId>();

                        foreach(RevitRoom r in roomList)
                        {
                            var isNewRoom = true;
                            foreach (var existRoom in roomListCopy)
                            {
                                if (existRoom.Id == r.Id)
                                {
                                    isNewRoom = false;
                                    break;
                                }
                            }
                            if (isNewRoom)
                            {
                                roomListCopy.Add(r);
                            }
                            roomIdListAll.Add(r.Id);
                        }

                        //获取周边房间内的分水器
                        if (room.IsBathroom() || room.IsGxs())
                        {
                            //判断周边环境的干湿区
                            reList = WaterRoom.GetNearRoom(room, Doc, roomIdListAll, roomIdList);
                            if (reList != null)
                            {
                                foreach (var t in reList)
                                {
                                    var r = Doc.GetElement(t) as RevitRoom;
                                    if (r.Id != room.Id)
                                    {
                                        // Only adjacent bathrooms and wash-up rooms are searched
                                        // for a manifold.
                                        if (r.IsBathroom() || r.IsGxs())
                                        {
                                            var eleList = r.GetAllElements(Doc);
                                            if (eleList != null && eleList.Count > 0)
                                            {
                                                foreach (var id in eleList)
                                                {
                                                    //找到分水器所在的洗衣室
                                                    var fi = Doc.GetElement(id) as FamilyInstance;
                                                    if (fi.GetParameter("族").AsValueString().Contains("分水器"))
                                                    {
                                                        dis = fi;//得到距离阳台最近的洗衣间分水器
                                                        break;
                                                    }
                                                }

                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        //我们选择的是干湿区 没必要判断同一个干湿区了 
                                        continue;
                                    }

                                }
                            }

                        }

                        //获取房间中的所有元素
                        var ele = room.GetAllElements(Doc);

                        // indoorValueIsNull becomes true only for a room that passes IsCf, whose
                        // name does not contain "西厨", and that holds a family whose name contains
                        // "截止阀". The flag is passed to both CreatePipeAndBranch calls.
                        var indoorValueIsNull = false;

                        //判断是否是表箱所在的房间
                        if (room.IsCf()&&!room.Name.Contains("西厨"))
                        {
                            //用于判断是否存在表箱阀门
                            foreach (var id in ele)
                            {
                                var valveInstance = Doc.GetElement(id) as FamilyInstance;
                                if (JtElement.GetParameter(valveInstance, "族").AsValueString().Contains("截止阀"))
                                {
                                    indoorValueIsNull = true;
                                    break;
                                }
                            }

                        }

                        // A room with no elements is reported in userMessage and skipped before
                        // any connection work.
                        if (ele == null || ele.Count == 0)
                        {
                            userMessage.Append(room.Id + "房间内没有需要连接的构件");
                            continue;
                        }
                        // Fixtures are recognised by family name: faucet, angle valve, shower,
                        // bathtub or shower head. Matching instances go into eqList. A manifold
                        // inside the room replaces any dis found in neighbours, and if the room
                        // has several, the last one wins.
                        var eqList = new List<FamilyInstance>();
                        //判断分水器和构建的方法
                        foreach (var id in ele)
                        {
                            var equalIns = Doc.GetElement(id) as FamilyInstance;
                            if (JtElement.GetParameter(equalIns, "族").AsValueString().Contains("水龙头") ||
                                JtElement.GetParameter(equalIns, "族").AsValueString().Contains("角阀") ||
                                JtElement.GetParameter(equalIns, "族").AsValueString().Contains("淋浴") ||
                                JtElement.GetParameter(equalIns, "族").AsValueString().Contains("浴盆") ||
                                JtElement.GetParameter(equalIns, "族").AsValueString().Contains("花洒"))
                            {
                                eqList.Add(equalIns);
                            }
                            else if (JtElement.GetParameter(equalIns, "族").AsValueString().Contains("分水器"))
                            {
                                dis = equalIns;

                            }
                        }
                        //通过门查找相邻洗衣房内的分水器
                        if (dis == null || dis.Id == null)
                        {
                            var temp = (RevitRoom)null;

                            var entity = room.GetDoors(Doc).FirstOrDefault();


                            if (entity != null && entity.ToRoom != null && entity.ToRoom.Id != null)
                            {
                                if (entity.ToRoom.IsWashRoom())
                                    temp = entity.ToRoom;
                            }
                            if (entity != null && entity.FromRoom != null && entity.FromRoom.Id != null)
                                if (entity.FromRoom.IsWashRoom())
                                    temp = entity.FromRoom;
                            if (temp != null && temp.Id != null)
                            {
                                var eleList = temp.GetAllElements(Doc);
                                foreach (var id in eleList)
                                {
                                    //找到分水器所在的洗衣室
                                    var fi = Doc.GetElement(id) as FamilyInstance;
                                    if (fi.GetParameter("族").AsValueString().Contains("分水器"))
                                    {
                                        dis = fi;//得到距离阳台最近的洗衣间分水器
                                        break;
                                    }
                                }
                            }
                        }

                        // dictionaryPipe is keyed by fixture; the two XYZ-keyed maps hold open
                        // cold and hot inlet connectors.
                        StringBuilder temMessage = null;
                        StringBuilder temMessage2 = null;
                        var dictionaryPipe = new Dictionary<FamilyInstance, Connector>();
                        var dictionaryEqualCold = new Dictionary<XYZ, Connector>();
                        var dictionaryEqualHot = new Dictionary<XYZ, Connector>();
                        // Valves are placed on the fixtures first. The first message goes to
                        // userMessage and the second to errorMessage.
                        AngleValveToEquipment(eqList, type, level, valveSymbol, checkSymbol, out temMessage, out temMessage2);
                        if (temMessage.Length > 0) userMessage.AddLine(temMessage);
                        if (temMessage2.Length > 0) errorMessage.AddLine(temMessage2);


                        // Piping continues only when valve placement returned no message at all.
                        // Otherwise this room gets no further connection work.
                        if ((temMessage == null || temMessage.Length == 0) && (temMessage2 == null || temMessage2.Length == 0))
                        {
                            foreach (var equalIns in eqList)
                            {
                                // Only connectors that are not yet connected and have flow
                                // direction In are collected, split by domestic cold or hot water
                                // system type. Outlets, other systems and connectors already
                                // joined are ignored.
                                foreach (Connector c in equalIns.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (c.IsConnected) continue;
                                    if (c.Direction == FlowDirectionType.In)
                                    {
                                        if (c.PipeSystemType == PipeSystemType.DomesticColdWater)
                                        {
                                            // Open inlet connectors are keyed by their BasisZ
                                            // direction vector, a new object each time (XYZ keys
                                            // compare by reference), so no two keys are equal;
                                            // CreatePipeAndBranch reads only the connectors.
                                            var point = c.CoordinateSystem.BasisZ;
                                            dictionaryEqualCold.Add(point, c);
                                        }
                                        else if (c.PipeSystemType == PipeSystemType.DomesticHotWater)
                                        {
                                            var point = c.CoordinateSystem.BasisZ;
                                            dictionaryEqualHot.Add(point, c);
                                        }
                                    }
                                }

                            }

                            //新的构件连接算法
                            foreach (var fi in dictionaryEqualCold)
                            {
                                var fi1 = fi.Value.Owner as FamilyInstance;
                                // Keyed by the owning fixture, so for a fixture with both a cold and a
                                // hot inlet the hot inlet is kept.
                                dictionaryPipe[fi1] = fi.Value;
                            }
                            foreach (var fi in dictionaryEqualHot)
                            {
                                var fi1 = fi.Value.Owner as FamilyInstance;
                                dictionaryPipe[fi1] = fi.Value;
                            }


                            // Without a manifold, branch pipes are drawn from the fixtures and
                            // teed into the reference pipes. With a manifold, the else branch
                            // hands the room to CreateTrap.
                            if ((dis == null))
                            {
                                // listRPipe is filled by both CreatePipeAndBranch calls with the
                                // branch pipes they create. The tee step later finds a branch in
                                // it by matching a connector origin to a point.
                                var listRPipe = new List<Pipe>();

                                //存取需要连接的构建对象到构建和管路的返回
                                //冷水管道
                                Dictionary<XYZ, Pipe>
                                    dictionaryCold = CreatePipeAndBranch(dictionaryEqualCold, type, room, level,
                                        refPipeList, ref listRPipe, indoorValueIsNull ,out var temMessage3,
                                        out var temMessage4);
                                //热水管道
                                Dictionary<XYZ, Pipe>
                                    dictionaryHot = CreatePipeAndBranch(dictionaryEqualHot, type, room, level,
                                        refPipeList,
                                        ref listRPipe, indoorValueIsNull, out var temMessage5,
                                        out var temMessage6);

                                // Creation errors go to errorMessage and notes go to userMessage.
                                // The hot-water results are checked again later to decide whether
                                // stub cleanup runs.
                                if (temMessage3.Length > 0) errorMessage.AddLine(temMessage3);
                                if (temMessage5.Length > 0) errorMessage.AddLine(temMessage5);

                                if (temMessage4.Length > 0) userMessage.AddLine(temMessage4);
                                if (temMessage6.Length > 0) userMessage.AddLine(temMessage6);

                                //存取管道对应的构件名称
                                var pipeIns = new Dictionary<Pipe, List<XYZ>>();
                                foreach (var p in refPipeList)
                                {
                                    var xyzList = new List<XYZ>();
                                    foreach (var x in dictionaryCold)
                                    {
                                        if (p.Id == x.Value.Id)
                                        {
                                            xyzList.Add(x.Key);
                                        }
                                    }
                                    if (xyzList != null && xyzList.Count != 0)
                                    {

                                        pipeIns.Add(p, xyzList);
                                    }

                                    var xyzList1 = new List<XYZ>();
                                    foreach (var x in dictionaryHot)
                                    {
                                        if (p.Id == x.Value.Id)
                                        {
                                            xyzList1.Add(x.Key);
                                        }
                                    }
                                    if (xyzList1 != null && xyzList1.Count != 0)
                                    {

                                        pipeIns.Add(p, xyzList1);
                                    }
                                }



                                //循环管道碰撞
                                foreach (var c in pipeIns)
                                {
                                    try
                                    {
                                        //这里是按照构件所在构建的位置来排序的
                                        var dicAll = new Dictionary<double, XYZ>();
                                        XYZ beginDir = null;
                                        // The first and last connectors are the pipe's two ends.
                                        // The connected end becomes the start (beginDir) and the
                                        // other end becomes equipmentXyz.
                                        var cList = c.Key.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                        var Min = cList.First();
                                        var Max = cList.Last();
                                        XYZ equipmentXyz = null;
                                        if (Min.IsConnected)
                                        {
                                            beginDir = Min.Origin;
                                            equipmentXyz = Max.Origin;
                                        }
                                        else if (Max.IsConnected)
                                        {
                                            beginDir = Max.Origin;
                                            equipmentXyz = Min.Origin;
                                        }
                                        else
                                        {
                                            // When neither end is connected, the room's boundary
                                            // curves are merged into a polygon. The end inside it
                                            // becomes equipmentXyz and the other end the start.
                                            var curveList = room.GetCurve();
                                            var curveMerge = curveList.MergeCollection();
                                            if (JtXYZ.IsInPolygon(Min.Origin, curveMerge, false))
                                            {
                                                beginDir = Max.Origin;
                                                equipmentXyz = Min.Origin;
                                            }
                                            else if (JtXYZ.IsInPolygon(Max.Origin, curveMerge, false))
                                            {
                                                beginDir = Min.Origin;
                                                equipmentXyz = Max.Origin;
                                            }
                                        }

                                        // Points are keyed by their distance from the start so
                                        // they can be sorted. For example, points at 2.0, 5.5 and
                                        // 3.1 feet sort as 2.0, 3.1, 5.5, and the 5.5 point is the
                                        // farthest.
                                        if (c.Value != null && c.Value.Count > 0)
                                        {
                                            foreach (var t in c.Value)
                                            {
                                                dicAll.Add((t.DistanceTo(beginDir)), t);
                                            }
                                        }

                                        //然后创建三通
                                        if (dicAll != null && dicAll.Count > 0)
                                        {
                                            dicAll =
                                                dicAll.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                                            // All tees for one reference pipe are made and
                                            // committed in this one transaction.
                                            using (Transaction tr = new Transaction(Doc, "创建三通"))
                                            {
                                                tr.Start();
                                                // lpList holds the pieces of the reference pipe as
                                                // tees split it. It starts with the whole pipe and
                                                // grows with every tee.
                                                var lpList = new List<Pipe>();
                                                lpList.Add(c.Key);
                                                // downPoint is the point farthest from the start; it
                                                // is handled by joining the pipe end instead of
                                                // adding a tee.
                                                var downPoint = dicAll.Last().Value;
                                                foreach (var h in dicAll)
                                                {
                                                    // Regenerate refreshes geometry after the previous
                                                    // tee, so the segment lines read below reflect the
                                                    // split.
                                                    Doc.Regenerate();
                                                    Pipe rPipe = null;

                                                    // Finds the branch in listRPipe that has a connector
                                                    // at this point. The branch is accepted only if that
                                                    // connector, projected onto the branch's own line,
                                                    // falls on the line or at one of its end points.
                                                    foreach (var z in listRPipe)
                                                    {
                                                        var zhiGuan = false;
                                                        XYZ conXyz = null;
                                                        foreach (Connector co in ((MEPCurve)z).ConnectorManager.Connectors)
                                                        {
                                                            if (co.Origin.IsEqual(h.Value))
                                                            {
                                                                conXyz = co.Origin;
                                                                zhiGuan = true;
                                                                break;
                                                            }
                                                        }
                                                        if (zhiGuan)
                                                        {
                                                            var hotLine = z.GetCurve().GetLine();
                                                            var conXyzNew = conXyz.GetProject(hotLine);
                                                            conXyz = conXyz.UniteZ((hotLine.GetEvaluate().Z));


                                                            if (conXyzNew.IsInLine((Curve)hotLine, false) ||
                                                                conXyzNew.IsEqual(((Curve)hotLine).GetEndPoint(0)) ||
                                                                conXyzNew.IsEqual(((Curve)hotLine).GetEndPoint(1)))
                                                            {
                                                                rPipe = z;
                                                                break;
                                                            }

                                                        }

                                                    }

                                                    if (rPipe != null)
                                                    {
                                                        // The branch's second end point is projected onto
                                                        // each segment in lpList, and the closest segment is
                                                        // chosen. For example, a segment 0.3 feet from that
                                                        // end beats one 1.2 feet away.
                                                        var zxyz = rPipe.GetCurve().GetEndPoint(1);
                                                        var dmin = double.MaxValue;
                                                        Pipe rNewPipe = null;
                                                        //找到与之对应的最近的管道
                                                        foreach (var p in lpList)
                                                        {
                                                            var pline = p.GetCurve().GetLine();
                                                            var p1 = pline.Project(zxyz).XYZPoint;
                                                            if (zxyz.DistanceTo(p1) < dmin)
                                                            {
                                                                dmin = zxyz.DistanceTo(p1);
                                                                rNewPipe = p;
                                                            }

                                                        }

                                                        // oneSideConnected is true when exactly one end of
                                                        // the chosen segment is connected, that is, the
                                                        // segment is the loose tail of the main pipe.
                                                        var con = ((MEPCurve)rNewPipe).ConnectorManager.Connectors.Cast<Connector>().ToList();
                                                        var oneSideConnected = false;
                                                        if (con.First().IsConnected && !con.Last().IsConnected || !con.First().IsConnected && con.Last().IsConnected)
                                                        {
                                                            oneSideConnected = true;
                                                        }
                                                        // For the farthest point, or when the pipe has only
                                                        // one point, a loose tail is not teed. MovePipeCon
                                                        // is called with equipmentXyz and the farthest
                                                        // point, and the tail is joined to the branch with
                                                        // ElowOrMerge. A null result adds a fitting-failure
                                                        // note to userMessage.
                                                        if (oneSideConnected && (h.Value.Equals(downPoint) || dicAll.Count == 1))
                                                        {
                                                            Connector tempCon = null;
                                                            if (!con.Last().IsConnected)
                                                                tempCon = con.Last();
                                                            else if (!con.First().IsConnected)
                                                                tempCon = con.First();

                                                            if (tempCon != null)
                                                            {
                                                                rNewPipe.MovePipeCon(equipmentXyz,
                                                                    dicAll.Last().Value);
                                                                var createTee = MEPCurveLinkUtils.ElowOrMerge(rNewPipe, rPipe, false, false
                                                                        , null, null, null, false, false);
                                                                if (createTee == null)
                                                                {
                                                                    userMessage.AddLine("管件创建失败");
                                                                }

                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Every other point gets a tee. NewTeeFitting runs
                                                            // in a subtransaction with item0 and newPipe passed
                                                            // by ref.
                                                            MEPCurve newPipe = null;
                                                            MEPCurve item0 = rNewPipe;
                                                            MEPCurve item1 = rPipe;

                                                            if (item0 != null && item0.Id != null && item1 != null &&
                                                                item1.Id != null)
                                                            {
                                                                using (var subtra = new SubTransaction(Doc))
                                                                {
                                                                    subtra.Start();
                                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref item0, item1, ref newPipe);
                                                                    subtra.Commit();
                                                                }
                                                            }

                                                            // Both resulting pieces are added to lpList so that
                                                            // later points can find the segment nearest to them.
                                                            if (!lpList.Contains(newPipe))
                                                            {
                                                                lpList.Add((newPipe as Pipe));
                                                            }
                                                            if (!lpList.Contains(item0))
                                                            {
                                                                lpList.Add((item0 as Pipe));
                                                            }

                                                        }

                                                    }
                                                }

                                                // Committing per reference pipe keeps its tees even
                                                // if a later reference pipe fails.
                                                tr.Commit();
                                            }


                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        errorMessage.AddLine(ex.ExceptionMessage());
                                    }

                                }

                                // Hot-water stub cleanup runs only when the hot-water pipe
                                // creation returned no messages.
                                if (temMessage5.Length == 0 && temMessage6.Length == 0)
                                {
                                    // Candidates are pipes in the room on levelName whose system
                                    // type is the "家用热水" system. Their ends are moved to the room
                                    // point's height before the containment test, so only the plan
                                    // position decides whether they lie inside.
                                    var pipeType = WaterPipe.GetMepSystemTypeByName(Doc, "家用热水");

                                    var pipeInside = PipeInsideTheRoomBoundary(room, Doc, plan);
                                    var point = room.GetPoint();
                                    var height = point.Z;
                                    //遍历热水管道碰头
                                    var outHotWater = new List<Pipe>();
                                    foreach (var p in pipeInside)
                                    {
                                        if (p is Pipe)
                                        {
                                            if (JtElement.GetParameter(p, "参照标高").AsValueString().Equals(levelName) &&
                                                JtElement.GetParameter(p, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId() == pipeType.Id)
                                            {
                                                var pipe = p as Pipe;
                                                var line = pipe.GetCurve().GetLine();
                                                var startP = line.GetEndPoint(0).UniteZ(height);
                                                var endP = line.GetEndPoint(1).UniteZ(height);
                                                if (room.IsPointInRoom(startP) && room.IsPointInRoom(endP))
                                                {
                                                    // A pipe is added once for every unconnected
                                                    // connector it has, so a pipe with two free ends
                                                    // appears twice in outHotWater.
                                                    foreach (Connector connector in pipe.ConnectorManager.Connectors)
                                                    {
                                                        if (!connector.IsConnected) outHotWater.Add(p as Pipe);//创建出热水管道
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (outHotWater != null && outHotWater.Count != 0)
                                    {
                                        using (Transaction w = new Transaction(Doc, "Transaction"))
                                        {
                                            w.Start();
                                            w.HandleError();
                                            foreach (var op in outHotWater)
                                            {
                                                // For each stub, a family instance joined at its
                                                // connected end is taken as the valve, and the other
                                                // MEP curves joined to that valve are collected. If
                                                // several instances are found, the last one is kept.
                                                FamilyInstance valve = null;
                                                var otherWaterList = new List<MEPCurve>();
                                                foreach (Connector connector in op.ConnectorManager.Connectors)
                                                {
                                                    if (connector.IsConnected)
                                                    {
                                                        foreach (Connector a in connector.AllRefs)
                                                        {
                                                            var fatherPipe = a.Owner;
                                                            if (fatherPipe.Id == op.Id) continue;
                                                            if (fatherPipe is FamilyInstance)//找到阀门
                                                            {


                                                                valve = fatherPipe as FamilyInstance;
                                                                foreach (Connector valveCon in (fatherPipe as FamilyInstance).MEPModel.ConnectorManager.Connectors)
                                                                {
                                                                    if (valveCon.IsConnected)
                                                                    {
                                                                        foreach (Connector fit in valveCon.AllRefs)
                                                                        {
                                                                            var fitter = fit.Owner;
                                                                            if (fitter.Id == fatherPipe.Id || fitter.Id == op.Id) continue;
                                                                            if (fitter is MEPCurve) otherWaterList.Add((MEPCurve)(fitter as Pipe));


                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                                // valve stays null when the pipe touches no family
                                                // instance, and nothing is deleted then.
                                                using (SubTransaction subTransaction = new SubTransaction(Doc))//创建子事务先删除
                                                {
                                                    subTransaction.Start();
                                                    if (valve != null) Doc.Delete(valve.Id);
                                                    subTransaction.Commit();
                                                }

                                                // After the valve is gone, the collected curves are
                                                // rejoined: two with ElowOrMerge and three with a
                                                // tee. Any other count is left unjoined.
                                                using (SubTransaction subTransaction = new SubTransaction(Doc))//管件的连接等
                                                {
                                                    subTransaction.Start();
                                                    if (otherWaterList.Count == 2) MEPCurveLinkUtils.ElowOrMerge(otherWaterList.First(), otherWaterList.Last(), false, false, null, null, null, false, false);
                                                    else if (otherWaterList.Count == 3) WaterPipe.NewTeeFitting(Doc, otherWaterList);
                                                    subTransaction.Commit();
                                                }

                                            }
                                            // The stubs are deleted last, once their valves are
                                            // removed and the neighbouring pipes are rejoined.
                                            using (SubTransaction subTransaction = new SubTransaction(Doc))//删除热水管道
                                            {
                                                subTransaction.Start();
                                                var list = new List<ElementId>();
                                                outHotWater.ForEach(x => list.Add(x.Id));
                                                Doc.Delete(list);
                                                subTransaction.Commit();
                                            }
                                            w.Commit();
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Manifold branch: washrooms are skipped, and the room is added to
                                // roomListCopy only if its id is not already there.
                                if (room.IsWashRoom())
                                {
                                    continue;
                                }
                                var flag3 = true;
                                foreach (var r in roomListCopy)
                                {
                                    if (r.Id == room.Id)
                                    {
                                        flag3 = false;
                                        break;
                                    }
                                }
                                if (flag3)
                                {
                                    roomListCopy.Add(room);
                                }
                                //获取所有房间

                                var roomId = new List<ElementId>();
                                foreach (var r in roomListCopy)
                                {
                                    roomId.Add(r.Id);
                                }
                                //房间周遍的墙
                                var walls = room.GetBoundsIsWall(Doc);
                                var wallsId = new List<ElementId>();
                                foreach (List<Wall> wall in walls)
                                {
                                    foreach (var w in wall)
                                    {
                                        wallsId.Add(w.Id);
                                    }
                                }
                                //附近房间
                                var nearRoomList = WaterRoom.GetNearRoom(room, Doc, roomId, wallsId);

                                // newRoomList holds the room plus each neighbour that pairs with
                                // it: a bathroom next to an IsGxs room, or an IsGxs room next to a
                                // bathroom. Other neighbours are left out.
                                var newRoomList = new List<RevitRoom>();
                                newRoomList.Add(room);
                                foreach (var t1 in nearRoomList)
                                {

                                    var r = Doc.GetElement(t1) as RevitRoom;
                                    if (r.Id == room.Id)
                                    {
                                        continue;
                                    }

                                    //卫生间与干湿区相邻时一并处理
                                    if (r.IsBathroom() && room.IsGxs())
                                    {
                                        newRoomList.Add(r);
                                    }
                                    else if (r.IsGxs() && room.IsBathroom())
                                    {
                                        newRoomList.Add(r);
                                    }

                                }
                                // CreateTrap gets the grouped rooms, the manifold dis, the
                                // fixtures, the pipe type and the reference pipes. Its second
                                // message goes to userMessage and its first to errorMessage.
                                CreateTrap(Doc, newRoomList, dis, eqList, type, refPipeList, out var temMessage3, out var temMessage4);
                                if (temMessage4.Length > 0) userMessage.AddLine(temMessage4);
                                if (temMessage3.Length > 0) errorMessage.AddLine(temMessage3);

                            }
                        }

                    }
                    // Assimilate is reached only when the room loop finished without an exception
                    // reaching the outer catch.
                    transGroup.Assimilate();
                }

            }
            catch (Exception ex)
            {
                // Any exception that reaches here ends the whole run, so rooms not yet processed
                // are not handled. Its message is appended to errorMessage.
                errorMessage.AddLine(ex.ExceptionMessage());
            }
        }
        #endregion


        #endregion
    }

}

/*
 * Finds levels that hold business-type rooms and walks room adjacency through doors. The local
 * BusinessRoom reads the project's stored use type. For 居住 it keeps levels under 200 mm that hold
 * business, community or property-matching rooms. It then groups each room's doors that have a
 * room on one side only and asks RArchRoomUtil for the rooms near each group. GetRoom and ForRoom
 * start from a door's room, collect the ids of rooms reached through doors with rooms on both
 * sides, and show them in a dialog.
 */
using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.StoreDateInfoRepair;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.WatInit00500.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.RoomUtil;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    [Transaction(TransactionMode.Manual)]
    public class RoomTest : YjBaseCommand

    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // DoWork calls FireHydrantUtil.BusinessRoom, not the method of the same name below.
            var aa = FireHydrantUtil.BusinessRoom(Doc,true);
            var u = 0;
            return Result.Succeeded;
        }

        /// <summary>
        /// 取得商业区域
        /// </summary>
        /// <returns></returns>
        public UndergroundBusinessRoom BusinessRoom()
        {
            Dictionary<List<FamilyInstance>, List<Room>> dic = new Dictionary<List<FamilyInstance>, List<Room>>();

            //所有的可用的标高
            UndergroundBusinessRoom businessRoom = new UndergroundBusinessRoom();
            DFSingleIndexInfo DFIndex = new DFSingleIndexInfo();
            // RevitDateGet fills DFIndex from data stored in the document, and only its
            // NatureOfUse is read below.
            DFStoreDateGetFunction.RevitDateGet(Doc, DFIndex);
            List
            <Element> elements = JtLevel.GetLevels(Doc);
            List<Level> levels = new List<Level>();
            foreach (var item in elements)
            {
                levels.Add(item as Level);
            }
            var useType = DFIndex.NatureOfUse;

            // Only the 居住 use type searches levels. Any other value just copies the use type into
            // Name and leaves BusinessLevels unset by this method.
            if (useType.Equals("居住"))
            {
                #region 小于0.2米层就不要找了
                List<Level> levels2 = new List<Level>();
                foreach (var item in levels)
                {
                    // Keeps levels whose elevation is below 200 mm converted to feet. For example,
                    // a level at 0 stays and one at 3000 mm is left out.
                    if (item.Elevation < JtUnitConversion.MmToFoot(200))
                    {
                        levels2.Add(item);
                    }
                }
                // RemoveAt shifts later levels down one place, so i-- makes the loop test the
                // level that moved into slot i instead of skipping it.
                for (int i = 0; i < levels2.Count; i++)
                {
                    if (levels2[i].Name.Contains("室外"))
                    {
                        levels2.RemoveAt(i);
                        i--;
                    }
                }
                #endregion

                List<Level> levels4 = new List<Level>();
                foreach (var item in levels2)
                {
                    var level = item.GetViewPlan(Doc);
                    var rooms = JtRoom.GetRooms(Doc, level);
                    
                    foreach (var room in rooms)
                    {
                        // A level is kept as soon as one of its rooms passes any of the three
                        // checks, and the break adds each level once however many rooms match.
                        if (room.IsPropertyMatching() || FireHydranPlaceCmd.IsBusinessRoom(room) || FireHydranPlaceCmd.IsCommunityRoom(room))
                        {
                            levels4.Add(item);
                            break;
                        }
                    }
                }
                businessRoom.BusinessLevels = levels4;
                businessRoom.Name = useType;

                //保障了都是商业.
                bool flag2 = true;
                var fc = new StringBuilder(); 
                StringBuilder closeRoomMessage = null;
                StringBuilder closeRoomLog = null;
                    
                foreach (var level in businessRoom.BusinessLevels)
                {
                    List<List<FamilyInstance>> listDoors = new List<List<FamilyInstance>>();
                    //从a-door中找到在这一层,n大于0,并且保障与房间连接
                    var viewPlan = level.GetViewPlan(Doc);
                     var rooms = JtRoom.GetRooms(Doc, viewPlan);
                    List<FamilyInstance> doorSB = new List<FamilyInstance>();
                    foreach (var room in rooms)
                    {
                        List<FamilyInstance> doorsList = new List<FamilyInstance>();
                        var doors = room.GetDoors(Doc);
                        // doorSB gathers every door of every room on the level, including ones
                        // filtered out below, and is passed to GetCloseRooms as the full door set.
                        doorSB.AddRange(doors);
                        foreach (var door in doors)
                        {
                            // Only doors with at most one room side are considered. The room on
                            // the set side, checked ToRoom first, must be neither a tube well nor
                            // an engine room. A door with no room on either side passes this test
                            // but is added by neither branch.
                            if (door.FromRoom==null ||door.ToRoom ==null)
                            {
                                if (door.ToRoom != null)
                                {
                                    if (!door.ToRoom.IsTubeWell() && !door.ToRoom.IsEngineRoom())
                                    {
                                        doorsList.Add(door);
                                        fc.Append(door.Id + ";");
                                    }
                                }
                                else if (door.FromRoom != null)
                                {
                                    if (!door.FromRoom.IsTubeWell() && !door.FromRoom.IsEngineRoom())
                                    {
                                        doorsList.Add(door);
                                        fc.Append(door.Id + ";");
                                    }
                                }
                            }
                           
                        }
                        // doorsList is created anew for each room and is never null, so this keeps
                        // one group per room that has at least one such door.
                        if (doorsList != null && doorsList.Count > 0)
                        {
                            listDoors.Add(doorsList);
                        }
                    }

                    foreach (var list in listDoors)
                    {
                        Room rom = null;
                        // Only the first door of each group sets the start room and the door id
                        // passed on. The other doors in the group only take part as the dictionary
                        // key.
                        if (list.First().ToRoom != null)
                        {
                            rom = list.First().ToRoom;
                        }
                        else
                        {
                            rom = list.First().FromRoom;
                        }
                        var listf = RArchRoomUtil.GetCloseRooms(Doc, rom, list.First().Id, rooms, doorSB, ref closeRoomMessage, ref closeRoomLog);
                        // Each group list is a new instance, so this key never collides.
                        // closeRoomMessage and closeRoomLog are shared by ref across every call on
                        // all levels.
                        dic.Add(list, listf);
                    }
                    

                }
            }
            else
            {
                businessRoom.Name = useType;
            }

            return businessRoom;
        }

        /// <summary>
        /// 得到房间的(必定是商业区)邻近房间
        /// </summary>
        /// <param name="doorlist"></param>
        public void GetRoom(List<FamilyInstance> doorlist)
        {
            //邻近的房间
            List<Room> rooms = new List<Room>();
            // Only the first door of doorlist is used, and an empty list makes First throw.
            var loorA = doorlist.First();

            if (loorA.ToRoom != null)
            {
                rooms.Add(loorA.ToRoom);
            }
            else
            {
                rooms.Add(loorA.FromRoom);
            }

            List<ElementId> listRooms = new List<ElementId>();
            foreach (var item in rooms)
            {
                listRooms.Add(item.Id);
            }
            // ForRoom appends the rooms it walks to listRooms, so the dialog lists the starting
            // room and its adjacent rooms.
            ForRoom(ref listRooms);



            StringBuilder sb = new StringBuilder();
            foreach (var item in listRooms)
            {
                sb.Append(item + ";");
            }

            TaskDialog.Show("标题", sb.ToString());
        }

        /// <summary>
        /// num counts both ForRoom calls and rooms visited. It is an instance field that is never
        /// reset, so the limit of 150 applies across all ForRoom calls on this object, and once it
        /// is passed every later call returns at once.
        /// </summary>
        private int num = 0;
        public void ForRoom(ref List<ElementId> rooms)
        {
            num++;
            if (num > 150)
            {
                return;
            }
            //用于临时储存
            List<ElementId> list = new List<ElementId>();
            // For each room in rooms, every door with rooms on both sides adds the ids of both
            // sides that are in neither rooms nor list. list therefore holds only ids first found
            // in this pass.
            for (int i = 0; i < rooms.Count; i++)
            {
                num++;
                var room = (Doc.GetElement(rooms[i])) as Room;
                List<FamilyInstance> doors = JtRoom.GetDoors(room, Doc);
                foreach (var door in doors)
                {
                    if (door.ToRoom != null && door.FromRoom != null)
                    {
                        if (!rooms.Contains(door.ToRoom.Id) && !list.Contains(door.ToRoom.Id))
                        {
                            list.Add(door.ToRoom.Id);
                        }
                        if (!rooms.Contains(door.FromRoom.Id) && !list.Contains(door.FromRoom.Id))
                        {
                            list.Add(door.FromRoom.Id);
                        }
                    }
                }
            }
            // The recursive call extends list by ref, and the merge then appends only ids not
            // already in rooms. For example, from [A] with doors A–B and B–C, the first pass finds
            // [B]. The call on [B] finds [A, C], whose call finds [B] again, and this alternation
            // goes on until num passes 150. Each level then merges back, and rooms ends as [A, B,
            // C].
            if (list != null && list.Count > 0)
            {
                ForRoom(ref list);
                foreach (var id in list)
                {
                    if (!rooms.Contains(id))
                    {
                        rooms.Add(id);
                    }
                }
            }
        }

    }
}

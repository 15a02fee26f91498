/*
 * Groups one reference Line with the walls and family instances around it. Wall ids are kept
 * beside their curves and member instances beside their ids, together with two flags: one for
 * horizontal or vertical orientation and one for a door lying on the line.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class RoomLinesAndMembersEntity
    {
        public RoomLinesAndMembersEntity()
        {
        }

        /// <summary>
        /// Stores all seven arguments as given. Nothing checks that Walls and WallCurves, or
        /// MembersList and MembersIdsList, have matching lengths or order.
        /// </summary>
        public RoomLinesAndMembersEntity(List<ElementId> walls, List<Curve> wallCurves, Line line, List<FamilyInstance> membersList, List<ElementId> membersIdsList, bool isParOrVer, bool doorOnLine)
        {
            Walls = walls;
            WallCurves = wallCurves;
            Line = line;
            MembersList = membersList;
            MembersIdsList = membersIdsList;
            IsParOrVer = isParOrVer;
            DoorOnLine = doorOnLine;
        }

        public List<ElementId> Walls { get; set; }

        public List<Curve> WallCurves { get; set; }

        public Line Line { get; set; }

        public List<FamilyInstance> MembersList { get; set; }

        public List<ElementId> MembersIdsList { get; set; }

        /// <summary>
        /// 是否为水平或竖直方向的参照线
        /// </summary>
        public Boolean IsParOrVer { get; set; }

        /// <summary>
        /// 门是否在参照线上
        /// </summary>
        public Boolean DoorOnLine { get; set; }
    }
}

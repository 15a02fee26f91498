/*
 * Describes a room taking part in pipe routing: its id and Room object, its candidate pipe points,
 * a door line, a door-related flag and instance, and a base point.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class RoutingPipesEntity
    {
        public RoutingPipesEntity()
        {
        }

        /// <summary>
        /// Leaves BasePoint null. RoomId is passed separately and is not checked against room.
        /// </summary>
        public RoutingPipesEntity(ElementId roomId, Room room, List<PipePointEntity> pipePoints, Boolean doorRangeIsExit, Line doorLine, FamilyInstance familyInstance)
        {
            RoomId = roomId;
            Room = room;
            PipePoints = pipePoints;
            DoorRangeIsExit = doorRangeIsExit;
            DoorLine = doorLine;
            FamilyInstance = familyInstance;
        }
        /// <summary>
        /// A lighter form that sets only Room and BasePoint. RoomId, PipePoints, DoorLine and
        /// FamilyInstance stay null, and DoorRangeIsExit stays false.
        /// </summary>
        public RoutingPipesEntity(Room room ,XYZ BasePoint)
        {
            Room = room;
            this.BasePoint = BasePoint;
        }

        public ElementId RoomId { get; set; }

        public Room Room { get; set; }

        /// <summary>
        /// 是否挨门开启
        /// </summary>
        public Boolean DoorRangeIsExit { get; set; }

        /// <summary>
        /// 俩转角门
        /// </summary>
        public FamilyInstance FamilyInstance { get; set; }
        public List<PipePointEntity> PipePoints { get; set; }

        public Line DoorLine;

        public XYZ BasePoint { get; set; }
    }
}

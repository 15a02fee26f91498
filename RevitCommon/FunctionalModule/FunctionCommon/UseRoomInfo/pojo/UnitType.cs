using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo
{
    /// <summary>One dwelling of a house type on one floor: its level, entrance door and rooms.</summary>
    public class UnitType
    {
        /// <summary>The floor number (the level's place among the levels, lowest first, from 1).</summary>
        public int floor { get; set; }
        public Level level { get; set; }
        public FamilyInstance door { get; set; }
        public List<Room> rooms { get; set; } = new List<Room>();

        /// <summary>The number of the dwelling within its house type on its floor (from 1).</summary>
        public int id { get; set; }
    }
}


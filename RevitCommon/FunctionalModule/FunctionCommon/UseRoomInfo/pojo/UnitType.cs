using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo
{
    /// <summary>One dwelling: its entry door and its rooms.</summary>
    public class UnitType
    {
        public FamilyInstance door { get; set; }
        public List<Room> rooms { get; set; } = new List<Room>();
    }
}

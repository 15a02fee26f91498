using System.Collections.Generic;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>A pipe shaft with the walls of its supply systems.</summary>
    public class SpecificationInfo
    {
        public SpecificationInfo(Room room, List<SystemWall> systemWalls) { }
    }
}

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>A pipe shaft (water room) with the outline of the area its pipes serve.</summary>
    public class RouteGenerationInfo
    {
        public Room waterRoom { get; set; }
        public List<Curve> resultCurve { get; set; }
    }
}

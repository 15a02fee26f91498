using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>A pipe shaft (water room) with the outline of the area its pipes serve.</summary>
    public class RouteGenerationInfo
    {
        [XmlIgnore]
        public Room waterRoom { get; set; }
        [XmlIgnore]
        public List<Curve> resultCurve { get; set; }
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }
    }
}


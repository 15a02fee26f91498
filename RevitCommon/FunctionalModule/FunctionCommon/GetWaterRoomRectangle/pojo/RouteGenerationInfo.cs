using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>A room with the outline routes are laid out in. Stored in the model by its room id and name.</summary>
    public class RouteGenerationInfo
    {
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }

        [XmlIgnore]
        public Room waterRoom { get; set; }

        [XmlIgnore]
        public List<Curve> resultCurve { get; set; }
    }
}

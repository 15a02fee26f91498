using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Xml.Serialization;
using ObnoRex.RevitCommon.Command;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    /// <summary>A pipe shaft (water room) with the outline of the area its pipes serve.</summary>
    public class RouteGenerationInfo
    {
        private Room room;

        /// <summary>The shaft; a record read from the model finds it by waterRoomId in the command's document.</summary>
        [XmlIgnore]
        public Room waterRoom
        {
            get => room ?? (waterRoomId > 0 ? YjBaseCommand.Doc?.GetElement(new ElementId(waterRoomId)) as Room : null);
            set => room = value;
        }
        [XmlIgnore]
        public List<Curve> resultCurve { get; set; }
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }

        /// <summary>The outline's lines as x0, y0, z0, x1, y1, z1 each (the stored form of resultCurve).</summary>
        public double[][] resultLines
        {
            get => resultCurve?.Select(c => new[] { c.GetEndPoint(0).X, c.GetEndPoint(0).Y, c.GetEndPoint(0).Z, c.GetEndPoint(1).X, c.GetEndPoint(1).Y, c.GetEndPoint(1).Z }).ToArray();
            set => resultCurve = value?.Select(v => (Curve)Line.CreateBound(new XYZ(v[0], v[1], v[2]), new XYZ(v[3], v[4], v[5]))).ToList();
        }
    }
}

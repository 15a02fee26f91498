using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>Where one hydrant stands.</summary>
    public class FireHydrantXyzEntity
    {
        public XYZ XYZ { get; set; }
        public FireHydrantXyzEntity() { }

        public FireHydrantXyzEntity(XYZ xyz, string type)
        {
            XYZ = xyz;
            Type = type;
        }

        public FireHydrantXyzEntity(XYZ xyz, string type, List<Line> boxLines, int instancId)
        {
            XYZ = xyz;
            Type = type;
            BoxLines = boxLines;
            InstancId = instancId;
        }

        public string Type { get; set; }

        [XmlIgnore]
        public List<Line> BoxLines { get; set; }

        public int InstancId { get; set; }

        /// <summary>The point as x, y, z in feet (the stored form of XYZ).</summary>
        public double[] Point
        {
            get => XYZ == null ? null : new[] { XYZ.X, XYZ.Y, XYZ.Z };
            set => XYZ = value == null ? null : new XYZ(value[0], value[1], value[2]);
        }

        /// <summary>The outline lines as x0, y0, z0, x1, y1, z1 each (the stored form of BoxLines).</summary>
        public double[][] Lines
        {
            // An array (not a list): the serializer reading a list fills one it made itself after handing it to the setter, so the lines never arrived.
            get => BoxLines?.Select(l => new[] { l.GetEndPoint(0).X, l.GetEndPoint(0).Y, l.GetEndPoint(0).Z, l.GetEndPoint(1).X, l.GetEndPoint(1).Y, l.GetEndPoint(1).Z }).ToArray();
            set => BoxLines = value?.Select(v => Line.CreateBound(new XYZ(v[0], v[1], v[2]), new XYZ(v[3], v[4], v[5]))).ToList();
        }
    }
}


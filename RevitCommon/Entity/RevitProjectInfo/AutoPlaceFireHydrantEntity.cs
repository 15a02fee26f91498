using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>The hydrants the automatic placement put on a level: each point with the system of its pipe.</summary>
    public class AutoPlaceFireHydrantEntity
    {
        public List<XyzAndSystem> XyzAndSystem { get; set; } = new List<XyzAndSystem>();
    }

    /// <summary>A hydrant point (feet) and its system's name.</summary>
    public class XyzAndSystem
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string System { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ XYZ => new XYZ(X, Y, Z);
    }
}

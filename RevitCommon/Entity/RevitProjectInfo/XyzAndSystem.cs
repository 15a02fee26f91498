/*
 * Holds a hydrant point as plain doubles for XML storage; XYZ builds a fresh point from them on
 * each read.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>A hydrant point (feet) and its system's name.</summary>
    public class XyzAndSystem
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string System { get; set; }

        /// <summary>
        /// Not serialized, and it has no setter.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public XYZ XYZ => new XYZ(X, Y, Z);
    }
}

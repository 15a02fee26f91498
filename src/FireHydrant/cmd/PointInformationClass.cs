/*
 * Holds a point, a Revit room, that room's curves grouped as nested lists, and a map from points
 * to lines. All four properties are publicly settable and stay null until assigned.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.UI;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.Util;
using MessageBox = System.Windows.MessageBox;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public class PointInformationClass
    {
        public XYZ xyz { get; set; }
        public Autodesk.Revit.DB.Architecture.Room room { get; set; }
        public List<List<Autodesk.Revit.DB.Curve>> roomCurveList { get; set; }
        public Dictionary<XYZ, Line> xyzListAndLine { get; set; }
    }
}

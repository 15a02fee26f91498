using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity
{
    /// <summary>A rectangle inside an outline: its four sides (in turn) and its area (square feet).</summary>
    public class RectangleCurves
    {
        public List<Curve> curves { get; set; } = new List<Curve>();
        public double area { get; set; }
    }
}


using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtArc
    {
        /// <summary>A full horizontal circle about the centre (an arc closed on itself).</summary>
        public static Arc CreateRound(this XYZ center, double radius) =>
            Arc.Create(center, radius, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
    }
}




/*
 * PointMoveData carries Fapoint, MovedPoint and Chpoint with two vector-and-count pairs, and
 * PostProPointData keeps a point-to-double map, created empty for each instance, next to two
 * reference points, changePoint and a DelePoint flag. Neither type holds any logic.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity
{
    public class PointMoveData
    {
        public XYZ Fapoint { get; set; }

        public XYZ MovedPoint { get; set; }

        public XYZ Chpoint { get; set; }

       


        public XYZ Vector1 { get; set; }
        public double Count1 { get; set; }
        public XYZ Vector2 { get; set; }
        public double Count2 { get; set; }
    }

    public class PostProPointData
    {
        public Dictionary<XYZ,double> MoveData = new Dictionary<XYZ, double>(); 
        
        public XYZ ReferencePoint { get; set; }

        public XYZ ReferPoint { get; set; }

        public XYZ changePoint { get; set; }

        public bool DelePoint { get; set; }
    }
}

/*
 * Pairs a point with the curves that overlap it.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TestProject.RegionSplit
{
    public class SprayRecPoint
    {
        /// <summary>
        /// 圆点
        /// </summary>
        public XYZ Point { get; set; }

        /// <summary>
        /// 与圆点重叠的线
        /// </summary>
        public List<Curve> Curves { get; set; }

        /// <summary>
        /// This is the only constructor, so both values must be supplied. The list is kept by
        /// reference.
        /// </summary>
        public SprayRecPoint(XYZ point, List<Curve> curves)
        {
            Point = point;
            Curves = curves;
        }
    }
}

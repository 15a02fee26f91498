/*
 * Records a locating segment by its start and end points, together with the Revit lines found to
 * match it. The lines list stays null until assigned.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public class LineEntity
    {
        public LineEntity()
        {

        }
        /// <summary>
        /// 定位线段的起点
        /// </summary>
        public XYZ startPoint { set; get; }
        /// <summary>
        /// 定位线段的终点
        /// </summary>
        public XYZ endPoint { set; get; }
        /// <summary>
        /// 符合定位线的线段
        /// </summary>
        public List<Line> lines { set; get; }
    }
}

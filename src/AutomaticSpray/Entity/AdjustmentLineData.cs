using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity
{
    /// <summary>
    /// Holds one adjustment run: its start and end nodes, the main dividing lines between them, and
    /// the turn lines.
    /// </summary>
    public class AdjustmentLineData
    {

        /// <summary>
        /// 头节点
        /// </summary>
        public XYZ StartPoint { get; set; }

        

        /// <summary>
        /// 主隔线
        /// </summary>
        public List<Autodesk.Revit.DB.Curve> TargetLines { get; set; }

        /// <summary>
        /// 转弯隔线
        /// </summary>
        public List<Line> TurnLines { get; set; }

       

        /// <summary>
        /// 尾节点
        /// </summary>
        public XYZ EndPoint { get; set; }
    }

}

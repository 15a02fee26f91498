/*
 * Describes one candidate path in a route search: its direction, the curve it may move along, the
 * chosen route curve and its length. It also holds entry and exit curves keyed by an integer
 * index, and links to two other MinCurveInfo nodes for the shortest exit path and its other end,
 * so nodes can chain into a path.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public class MinCurveInfo
    {
        /// <summary>
        /// 空间方向
        /// </summary>
        public XYZ direction { get; set; }

        /// <summary>
        /// 可移动路径
        /// </summary>
        public Curve curve { get; set; }

        /// <summary>
        /// 移动路径
        /// </summary>
        public Curve routeCurve { get; set; }

        /// <summary>
        /// 路径长度
        /// </summary>
        public double lenght { get; set; }

        /// <summary>
        /// 路径出口集合
        /// </summary>
        public Dictionary<int, Curve> outCurveAndIndex = new Dictionary<int, Curve>();

        /// <summary>
        /// 路径入口集合
        /// </summary>
        public Dictionary<int, Curve> inCurveAndIndex = new Dictionary<int, Curve>();

        /// <summary>
        /// 出口最短路径
        /// </summary>
        public MinCurveInfo minLenghtCurve1 { get; set; }

        /// <summary>
        /// 出口最短路径另一端
        /// </summary>
        public MinCurveInfo minLenghtCurve2 { get; set; }

        /// <summary>
        /// Only direction, curve and length are set here. routeCurve and both minLenghtCurve links
        /// start null, and the entry and exit dictionaries start empty.
        /// </summary>
        public MinCurveInfo(XYZ direction, Curve curve,double lenght)
        {
            this.direction = direction;
            this.curve = curve;
            this.lenght = lenght;
        }
    }
}

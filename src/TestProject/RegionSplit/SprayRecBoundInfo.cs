/*
 * Describes one boundary line of a protected zone: its curve, whether it comes from a wall or
 * column, an element id, and the sprinkler points inside with their usable points.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TestProject.RegionSplit
{
    /// <summary>
    /// 防护区边界信息
    /// </summary>
    public class SprayRecBoundInfo
    {
        /// <summary>
        /// 单线
        /// </summary>
        public Curve Curve { get; set; }

        /// <summary>
        /// 判断是否位边界元素（墙或者柱）
        /// </summary>
        public bool IsBoundElement { get; set; }

        /// <summary>
        /// 元素的Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 里面的喷淋点及其可用点
        /// </summary>
        public List<SprayPointProgramData> PointDatas { get; set; }
        /// <summary>
        /// Neither constructor sets this or PointDatas, so both stay null until assigned.
        /// </summary>
        public ProgramData ProgramData { get; set; }

        public SprayRecBoundInfo(Curve curve, bool isBoundElement, int id)
        {
            Curve = curve;
            IsBoundElement = isBoundElement;
            Id = id;
        }

        public SprayRecBoundInfo()
        {
        }
    }
}

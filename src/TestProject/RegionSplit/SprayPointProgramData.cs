/*
 * Bundles one sprinkler point with its list of usable points and the layout parameters that apply
 * to it.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TestProject.RegionSplit
{
    /// <summary>
    /// 喷淋点参数数据
    /// </summary>
    public class SprayPointProgramData
    {
        /// <summary>
        /// 喷淋点
        /// </summary>
        public XYZ Point { get; set; }

        /// <summary>
        /// 喷淋可用点集合
        /// </summary>
        public List<XYZ> Points { get; set; }

        /// <summary>
        /// 布管的参数信息
        /// </summary>
        public ProgramData ProgramData { get; set; }

        /// <summary>
        /// Keeps the given list and ProgramData by reference, so later changes to either show
        /// through this object.
        /// </summary>
        public SprayPointProgramData(XYZ point, List<XYZ> points, ProgramData programData)
        {
            Point = point;
            Points = points;
            this.ProgramData = programData;
        }

        public SprayPointProgramData()
        {
        }
    }
}

using Autodesk.Revit.DB;
using DesignTaskBook2018.MyData.ProgramData.数据结构;
using System.Collections.Generic;

namespace TestProject.RegionSplit
{
    /// <summary>
    /// 防护区级集合
    /// </summary>
    public class SprayRegionBlock
    {
        /// <summary>
        /// 级的Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 此组的所有边界线
        /// </summary>
        public List<Curve> Curves { get; set; } = new List<Curve>();

        /// <summary>
        /// 边界信息集合
        /// </summary>
        public List<SprayRecBoundInfo> GroupBounds { get; set; } = new List<SprayRecBoundInfo>();

        /// <summary>
        /// 此组的父级
        /// </summary>
        public SprayRegionBlock ParentRegionBlock { get; set; }

        /// <summary>
        /// 子集的边界分布（有边界）
        /// </summary>
        public Dictionary<SprayRegionBlock, Curve> ChildrenRegionBlockPostProBound { get; set; } = new Dictionary<SprayRegionBlock, Curve>();

        /// <summary>
        /// 此组的位置类型
        /// </summary>
        public PlaceTypes Place { get; set; }

        /// <summary>
        /// 实际区域面积
        /// </summary>
        public double Area { get; set; }
    }
}

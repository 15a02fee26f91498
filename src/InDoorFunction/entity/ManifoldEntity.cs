using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.entity
{
    /// <summary>
    /// Groups the manifolds placed on one wall with that wall's geometry and their distance and
    /// nearest point relative to a door.
    /// </summary>
    public class ManifoldEntity
    {
        /// <summary>
        /// 相对墙
        /// </summary>
        public ElementId WallId { get; set; }
        /// <summary>
        /// 墙
        /// </summary>
        public Wall Wall { get; set; }
        /// <summary>
        /// 墙面
        /// </summary>
        public Curve WallCurve { get; set; }
        /// <summary>
        /// 分集水器
        /// </summary>
        public List<FamilyInstance> MemberLists { get; set; }
        /// <summary>
        /// 是否垂直
        /// </summary>
        public bool IsVertical { get; set; }
        /// <summary>
        /// 距离门边上的点
        /// </summary>
        public double Dis { get; set; }
        /// <summary>
        /// 距离门点
        /// </summary>
        public XYZ NearDoorPoint { get; set; }
    }
}

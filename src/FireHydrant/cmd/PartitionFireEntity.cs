/*
 * Groups a filled region with its edge curves, the boundary loops of the rooms it covers and,
 * optionally, the hydrant entities inside it, along with a flag for whether the region meets the
 * requirement. The two constructors differ only in whether the hydrant list is set. No constructor
 * sets IsSatisfy, so it stays false until other code assigns it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public class PartitionFireEntity
    {

        /// <summary>
        /// Leaves every list and the region null and IsSatisfy false.
        /// </summary>
        public PartitionFireEntity() { }
        /// <summary>
        /// 开洞区域
        /// </summary>
        /// <param name="filledRegion">填充区域</param>
        /// <param name="filledCurves">填充边线</param>
        /// <param name="roomsCurves">房间list（房间List（Curve））</param>
        public PartitionFireEntity(FilledRegion filledRegion, List<Curve> filledCurves, List<List<Curve>> roomsCurves)
        {
            FilledRegion = filledRegion;
            FilledCurves = filledCurves;
            // BaseMenFireEntities is left null here rather than set to an empty list, so code that
            // loops over it must check for null first.
            RoomsCurves = roomsCurves;

        }

        /// <summary>
        /// 开洞区域
        /// </summary>
        /// <param name="filledRegion">填充区域</param>
        /// <param name="filledCurves">填充边线</param>
        /// <param name="roomsCurves">房间list（房间List（Curve））</param>
        /// <param name="baseMenFireEntities">消火栓集合</param>
        public PartitionFireEntity(FilledRegion filledRegion, List<Curve> filledCurves, List<List<Curve>> roomsCurves, List<BaseMenFireEntity> baseMenFireEntities)
        {
            FilledRegion = filledRegion;
            FilledCurves = filledCurves;
            RoomsCurves = roomsCurves;
            // The hydrant list is kept by reference, so entities the caller adds to it afterwards
            // also appear in this region.
            BaseMenFireEntities = baseMenFireEntities;
        }



        /// <summary>
        /// 填充区域
        /// </summary>
        public FilledRegion FilledRegion { get; set; }

        /// <summary>
        /// 填充区域的边线
        /// </summary>
        public List<Curve> FilledCurves { get; set; }

        /// <summary>
        /// 房间的边界
        /// </summary>
        public List<List<Curve>> RoomsCurves { get; set; }

        /// <summary>
        /// 这个填充区域内的所有消火栓
        /// </summary>
        public List<BaseMenFireEntity> BaseMenFireEntities { get; set; }

        /// <summary>
        /// 是否满足规范。
        /// </summary>
        public bool IsSatisfy { get; set; }
    }
}

/*
 * Plain data holders for sprinkler layout work, with no logic of their own. ProgramData carries
 * the wall distances and points and a base sprinkler distance. SprayRecBoundInfo ties one boundary
 * curve to an id, a bound flag, its point data and a ProgramData. SprayRegionBlock groups boundary
 * curves and SprayRecBoundInfo entries, and links blocks into a tree through a parent reference
 * and a dictionary keyed by child blocks.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DesignTask.Task;
using ObnoRex.ResidentialWaterMonomer.Common;
using Transform = Autodesk.Revit.DB.Transform;
using View = Autodesk.Revit.DB.View;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity
{
    public class ProgramData
    {
        public ProgramData(double leftWallDistance, XYZ leftWallPoint, double rightWallDistance, XYZ rightWallPoint,
            double baseSprinklerDistance)
        {
            LeftWallDistance = leftWallDistance;
            LeftWallPoint = leftWallPoint;
            RightWallDistance = rightWallDistance;
            RightWallPoint = rightWallPoint;
            BaseSprinklerDistance = baseSprinklerDistance;
        }

        /// <summary>
        /// Leaves both distances at zero and both points null until the setters are called.
        /// </summary>
        public ProgramData()
        {
        }

        public double LeftWallDistance { get; set; }

        public XYZ LeftWallPoint { get; set; }

        public double RightWallDistance { get; set; }

        public XYZ RightWallPoint { get; set; }

        public double BaseSprinklerDistance { get; set; }
    }

    public class SprayRecBoundInfo
    {
        public SprayRecBoundInfo(Curve curve, bool isBoundElement, int id)
        {
            Curve = curve;
            IsBoundElement = isBoundElement;
            Id = id;
        }

        /// <summary>
        /// With this constructor Curve is null and Id is zero; PointDatas and ProgramData start
        /// null under either constructor, so callers must assign them before use.
        /// </summary>
        public SprayRecBoundInfo()
        {
        }

        /// <summary>
        /// 单边界曲线
        /// </summary>
        public Curve Curve { get; set; }

        /// <summary>
        /// 是否是边界元素
        /// </summary>
        public bool IsBoundElement { get; set; }

        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 此边界上的喷头布置点
        /// </summary>
        public List<SprayPointProgramData> PointDatas { get; set; }

        public ProgramData ProgramData { get; set; }
    }

    public class SprayRecPoint
    {
        /// <summary>
        /// Stores the given list reference as is rather than a copy, so later changes to that list
        /// show through Curves.
        /// </summary>
        public SprayRecPoint(XYZ point, List<Curve> curves)
        {
            Point = point;
            Curves = curves;
        }

        public XYZ Point { get; set; }

        public List<Curve> Curves { get; set; }
    }

    public class SprayRegionBlock
    {
        /// <summary>
        /// 边界
        /// </summary>
        public List<Curve> Curves { get; set; } = new List<Curve>();

        /// <summary>
        /// 分组边界区间
        /// </summary>
        public List<SprayRecBoundInfo> GroupBounds { get; set; } = new List<SprayRecBoundInfo>();

        /// <summary>
        /// 子区块生成完成之后得到的后期边界集合
        /// </summary>
        public Dictionary<SprayRegionBlock, Curve> ChildrenRegionBlockPostProBound { get; set; } = new Dictionary<SprayRegionBlock, Curve>();

        public SprayRegionBlock()
        {
        }

        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 区块面积
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// 父区块
        /// </summary>
        public SprayRegionBlock ParentRegionBlock { get; set; }

        /// <summary>
        /// 区块下的属性
        /// </summary>
        public PlaceTypes Place { get; set; }
    }
}

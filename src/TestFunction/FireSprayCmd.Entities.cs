/*
 * Data holders for the fire-spray command: curves, layout points, spacings and point-move records
 * that other code fills and reads. Apart from the empty part of FireSprayCmd, the types here hold
 * only auto-properties or public fields, and their constructors only copy arguments. They nest: a
 * RectangleEntity holds CurveEntity items, each CurveEntity holds PointEntity items, and a
 * RectangleEntity can also refer to other RectangleEntity objects. Lists passed in are stored as
 * references, so changes the caller makes to them later are visible through these objects.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using CADFactory;
using DesignTaskBook2018;
using ObnoRex.RevitCommon.ButtonCommond.Element.FireSprayButton;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Common;
using ObnoRex.RevitCommon.Utilities;
using ObnoRex.RevitCommon.Utilities.FireFunction;
using ObnoRex.RevitCommon.Utilities.PublicFunction;
using ObnoRex.ResidentialWaterMonomer.FireSprayAlgorithm.WaterMonomer;
using ObnoRex.ResidentialWaterMonomer.GetDataFromDB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// 消防喷淋 命令
    /// </summary>
    public partial class FireSprayCmd : YjBaseCommand
    {
        
    }

    /// <summary>
    /// 调整数据
    /// </summary>
    public class AdjustSprayData
    {
        /// <summary>
        /// 参考的曲线
        /// </summary>
        public Curve Curve { get; set; }

        /// <summary>
        /// 要移动的点
        /// </summary>
        public XYZ Point { get; set; }
    }

    /// <summary>
    ///  布置喷淋数据
    /// </summary>
    public class PostProPointData
    {
        /// <summary>
        /// 参照的点
        /// </summary>
        public XYZ ReferencePoint { get; set; }

        /// <summary>
        /// 参考的点
        /// </summary>
        public XYZ ReferPoint { get; set; }

        /// <summary>
        /// 被修改的点
        /// </summary>
        public XYZ changePoint { get; set; }

        /// <summary>
        /// 能否删除这个点
        /// </summary>
        public bool DelePoint { get; set; }

        /// <summary>
        /// 点移动的距离
        /// </summary>
        public Dictionary<XYZ, double> MoveData = new Dictionary<XYZ, double>();

    }

    /// <summary>
    /// 喷淋实体
    /// </summary>
    public class SprayEntity
    {
        /// <summary>
        /// 管理段曲线
        /// </summary>
        public Curve curve { get; set; }

        /// <summary>
        /// 参考的曲线
        /// </summary>
        public List<Curve> curves { get; set; }

        /// <summary>
        /// 布置点
        /// </summary>
        public List<XYZ> points { get; set; }

        /// <summary>
        /// 偏移的间距
        /// </summary>
        public double spacing { get; set; }

        /// <summary>
        /// 备份点缓存
        /// </summary>
        public List<XYZ> centerPoint =new List<XYZ>();

        /// <summary>
        /// The argument replaces the empty list from the centerPoint initializer, so passing null
        /// leaves centerPoint null.
        /// </summary>
        public SprayEntity(Curve curve, List<Curve> curves, List<XYZ> points, double spacing, List<XYZ> centerPoint)
        {
            this.curve = curve;
            this.curves = curves;
            this.points = points;
            this.spacing = spacing;
            this.centerPoint = centerPoint;
        }

        /// <summary>
        /// Only centerPoint starts as an empty list; curve, curves and points stay null and spacing
        /// is 0 until set.
        /// </summary>
        public SprayEntity()
        {

        }
    }

    /// <summary>
    /// 房间数据实体
    /// </summary>
    public class RectangleEntity
    {
        /// <summary>
        /// 房间数据实体
        /// </summary>
        public RectangleEntity()
        {
        }

        /// <summary>
        /// 房间数据实体
        /// </summary>
        public RectangleEntity(int iD, List<RectangleEntity> rectangleEntities, RectangleEntity rectangEntity, List<CurveEntity> curveEntities)
        {
            // Relationship is not set here and keeps its default value.
            ID = iD;
            RectangleEntities = rectangleEntities;
            RectangEntity = rectangEntity;
            CurveEntities = curveEntities;
        }

        public int ID { get; set; }

        /// <summary>
        /// 房间关系
        /// </summary>
        public Relationship Relationship { get; set; }

        /// <summary>
        /// Both RectangleEntities and RectangEntity may refer to any RectangleEntity, including
        /// this one, and nothing here prevents a cycle, so code that walks them recursively needs
        /// its own stop condition.
        /// </summary>
        public List<RectangleEntity> RectangleEntities { get; set; }
        /// <summary>
        /// 矩形对象
        /// </summary>
        public RectangleEntity RectangEntity { get; set; }
        /// <summary>
        /// 管段集合
        /// </summary>
        public List<CurveEntity> CurveEntities { get; set; }
    }


    /// <summary>
    /// 线实体
    /// </summary>
    public class CurveEntity
    {
        public CurveEntity() { }

        /// <summary>
        /// The list is kept by reference, not copied, so adding points to the caller's list also
        /// adds them here.
        /// </summary>
        public CurveEntity(double spacing, List<PointEntity> pointEntities, Curve curve)
        {
            Spacing = spacing;
            PointEntities = pointEntities;
            Curve = curve;
        }

        /// <summary>
        /// 间距
        /// </summary>
        public double Spacing { get; set; }

        /// <summary>
        /// 点实体
        /// </summary>
        public List<PointEntity> PointEntities { get; set; }

        /// <summary>
        /// 线
        /// </summary>
        public Curve Curve { get; set; }
    }

    /// <summary>
    /// 点实体
    /// </summary>
    public class PointEntity
    {
        public PointEntity() { }

        /// <summary>
        /// With only the parameterless constructor, Point and Points start null and Spacing starts
        /// at 0, so callers must set them before reading.
        /// </summary>
        public XYZ Point { get; set; }

        public List<XYZ> Points { get; set; }

        public double Spacing { get; set; }
    }

    /// <summary>
    /// 点移动数据
    /// </summary>
    public class PointMoveData
    {
        /// <summary>
        /// 防护点
        /// </summary>
        public XYZ Fapoint { get; set; }

        /// <summary>
        /// 移动后的点
        /// </summary>
        public XYZ MovedPoint { get; set; }

        /// <summary>
        /// 修改点
        /// </summary>
        public XYZ Chpoint { get; set; }

        /// <summary>
        /// 移动向量
        /// </summary>
        public XYZ Vector1 { get; set; }

        public double Count1 { get; set; }

        public XYZ Vector2 { get; set; }

        public double Count2 { get; set; }
    }

 
    /// <summary>
    /// A curve paired with two distances; all three members start as null or 0 until assigned.
    /// </summary>
    public class MoveCurveEntity
    {
        public Curve Curve { get; set; }

        public double SpraySpacing { get; set; }

        public double DistanceWall { get; set; }
    }
}

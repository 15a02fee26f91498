/*
 * Holds, for one edge of a room boundary, the wall ids and wall curves found on it, the edge line
 * and the wall's own line, and the walls and curves kept apart when an area is worked out without
 * those walls. Every member is a public settable property. The full constructor assigns each
 * argument to its property, passing the lists by reference, and the empty constructor leaves every
 * property null, false or zero.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.entity
{
    public class RoomCurveAndWallEntity
    {
        /// <summary>
        ///  墙
        /// </summary>
        public List<ElementId> Walls { get; set; }
        /// <summary>
        /// 墙上曲线线
        /// </summary>
        public List<Curve> WallCurves { get; set; }
        /// <summary>
        /// 边的线
        /// </summary>
        public Line Line { get; set; }
        /// <summary>
        /// 墙的线
        /// </summary>
        public Line WallLine { get; set; }
        /// <summary>
        /// 计算面积时需要移除的墙
        /// </summary>
        public List<ElementId> ElementIds { get; set; }
        /// <summary>
        /// 计算面积时去掉墙的线
        /// </summary>
        public List<Curve> RemainCurves { get; set; }
        /// <summary>
        /// Stored only as passed in; nothing in this class derives it from RemainCurves.
        /// </summary>
        public double RemainCurveLength { get; set; }
        public bool liftOnWall { get; set; }
        public bool IsParOrVer { get; set; }

        /// <summary>
        /// Parameter order differs from declaration order: remainCurveLength comes last, after the
        /// two bools.
        /// </summary>
        public RoomCurveAndWallEntity(
            List<ElementId> walls,
            List<Curve> wallCurves,
            Line line,
            Line wallLine,
            List<ElementId> elementIds,
            List<Curve> remainCurves,
            bool liftOnWall,
            bool isParOrVer,
            double remainCurveLength
            )
        {
            Walls = walls;
            WallCurves = wallCurves;
            Line = line;
            WallLine = wallLine;
            ElementIds = elementIds;
            RemainCurves = remainCurves;
            // this. is required because the parameter liftOnWall has the same name as the
            // property; without it the parameter would be assigned to itself and the property
            // would stay false.
            this.liftOnWall = liftOnWall;
            IsParOrVer = isParOrVer;
            RemainCurveLength = remainCurveLength;
        }
        public RoomCurveAndWallEntity()
        {
        }
    }
}

/*
 * Carries a point, an integer index and level information as plain settable properties. The two
 * three-argument constructors each fill one of LevelId or LevelIds and leave the other null, so
 * readers must check which one is set. The parameterless constructor leaves every property unset.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public class PipeCorrXyz
    {
        public PipeCorrXyz()
        {

        }
        /// <summary>
        /// For a pipe on one level; LevelIds stays null.
        /// </summary>
        public PipeCorrXyz(XYZ xYZ,int id,ElementId levelId)
        {
            XYZ = xYZ;
            Id = id;
            LevelId = levelId;
        }
        /// <summary>
        /// For a pipe crossing levels; LevelId stays null, and the list reference is kept, so later
        /// changes to the caller's list show here.
        /// </summary>
        public PipeCorrXyz(XYZ xYZ, int id, List<ElementId> levelIds)
        {
            XYZ = xYZ;
            Id = id;
            LevelIds = levelIds;
        }
        /// <summary>
        /// 坐标
        /// </summary>
        public XYZ XYZ { get; set; }
        /// <summary>
        /// 管径exel序号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 楼层ID
        /// </summary>
        public  ElementId LevelId { get; set; }

        /// <summary>
        /// 楼层集合（穿楼层管道集合）
        /// </summary>
        public List<ElementId> LevelIds { get; set; }
    }
}

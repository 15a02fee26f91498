/*
 * Gathers per-room data for routing around a chosen reference family instance: two avoidance
 * instances, distance-to-point, corner-to-points and instance-to-curves lookups, and the ids of
 * obstacles in the room. Every property, including the dictionaries, starts null, so callers must
 * create them before adding entries.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class ReferenceEntity
    {
        public ReferenceEntity()
        {
        }

        //房间
        public Room room { get; set; }
        //参照构建的FamilyInstance
        public FamilyInstance referInstance { get; set; }
        //规避线1
        public FamilyInstance avoidInstance1 { get; set; }
        //规避线2
        public FamilyInstance avoidInstance2 { get; set; }
        //距离和点的对应替代（参照构建应该是CurveArray.size为5,但是存在size=4）
        public Dictionary<double, XYZ> distanceAndPoint { get; set; }
        //转角和对应的点（为所有可利用的转角和对应的点的abb框）
        public Dictionary<XYZ, List<XYZ>> correspondingOfCorner { get; set; }
        //所有距选中障碍物小于距离1的所有障碍物的CurveArray。
        public Dictionary<FamilyInstance, List<Curve>> allElemCurve { get; set; }
        //选中房间内的所有障碍物Id
        public List<ElementId> elementIds { get; set; }

    }
}

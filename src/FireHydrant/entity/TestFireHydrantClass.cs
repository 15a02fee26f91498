/*
 * Records one test of a possible hydrant spot: the room, a line and a wall it relates to, the test
 * point itself and a distance. The constructor stores the five values as given, and the empty
 * constructor leaves them null or zero.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.entity
{
    public class TestFireHydrantClass
    {
        /// <summary>
        /// 房间
        /// </summary>
        public Room InstanceRoom { get; set; }
        /// <summary>
        ///  线
        /// </summary>
        public Line Line { get; set; }
        /// <summary>
        /// 墙
        /// </summary>
        public Wall Wall { get; set; }
        /// <summary>
        /// 测试点
        /// </summary>
        public XYZ XyzInstance { get; set; }
        /// <summary>
        /// Stored only as passed in; no unit or calculation is applied in this class.
        /// </summary>
        public double Distance { get; set; }

        public TestFireHydrantClass(Room instanceRoom, Line line, Wall wall, XYZ xyzInstance, double distance)
        {
            InstanceRoom = instanceRoom;
            Line = line;
            Wall = wall;
            XyzInstance = xyzInstance;
            Distance = distance;
        }

        public TestFireHydrantClass()
        {
        }
    }
}

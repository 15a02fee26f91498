using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.entity
{
    /// <summary>
    /// Holds one unit's wall, its rooms, the pipe route lines and the route's start and end points;
    /// nothing here fills the lists or checks that the points match the lines.
    /// </summary>
    public class MonomerInformationEntity
    {
        /// <summary>
        /// 墙体id
        /// </summary>
        public ElementId wallId { get; set; }

        /// <summary>
        /// 房间id列表
        /// </summary>
        public List<ElementId> roomIdList { get; set; }

        /// <summary>
        /// 管路线列表
        /// </summary>
        public List<Line> pathLineList { get; set; }

        /// <summary>
        /// 起点
        /// </summary>
        public XYZ startPoint { get; set; }

        /// <summary>
        /// 终点
        /// </summary>
        public XYZ endPoint { get; set; }
    }
}

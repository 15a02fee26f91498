using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Entity
{
    /// <summary>A room with its bounding elements and their boundary curves, and how many segments each element gives.</summary>
    public class WaterGetRoomCurveEntity
    {
        public Dictionary<Element, Curve> elemAndCurve;
        public Dictionary<ElementId, int> elemIdAndCount;

        public WaterGetRoomCurveEntity(Room room, Dictionary<Element, Curve> elemAndCurve, Dictionary<ElementId, int> elemIdAndCount)
        {
            this.elemAndCurve = elemAndCurve;
            this.elemIdAndCount = elemIdAndCount;
        }
    }
}

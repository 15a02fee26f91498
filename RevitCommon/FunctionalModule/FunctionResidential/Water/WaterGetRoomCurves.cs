using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterGetRoomCurves
    {
        /// <summary>
        /// The curves that bound closed areas: curves with an end that no other curve meets are
        /// dropped, repeatedly, until every end is shared.
        /// </summary>
        public static List<Curve> ClosedArea(List<Curve> curves)
        {
            var rest = curves.ToList();
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (var c in rest.ToList())
                {
                    for (int i = 0; i < 2; i++)
                    {
                        XYZ end = c.GetEndPoint(i);
                        if (!rest.Any(o => o != c && (o.GetEndPoint(0).IsEqual(end) || o.GetEndPoint(1).IsEqual(end))))
                        {
                            rest.Remove(c);
                            removed = true;
                            break;
                        }
                    }
                }
            }
            return rest;
        }
    }
}

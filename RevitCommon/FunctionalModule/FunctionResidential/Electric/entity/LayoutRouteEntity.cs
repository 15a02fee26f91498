using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity
{
    /// <summary>A route laid out for one element: the element and the lines of the route.</summary>
    public class LayoutRouteEntity
    {
        public LayoutRouteEntity() { }

        public LayoutRouteEntity(ElementId elementId, List<Line> loopLines)
        {
            ElementId = elementId;
            LoopLines = loopLines;
        }

        public ElementId ElementId { get; set; }
        public List<Line> LoopLines { get; set; }
    }
}

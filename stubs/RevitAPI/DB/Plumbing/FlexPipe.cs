// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): FlexPipe, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>A flexible pipe through points; its location runs from the first point to the last.</summary>
    public class FlexPipe : MEPCurve
    {
        protected internal FlexPipe() { CategoryValue = BuiltInCategory.OST_FlexPipeCurves; }

        public FlexPipeType FlexPipeType => Document.GetElement(TypeId) as FlexPipeType;

        internal static FlexPipe Create(Document document, IList<XYZ> points, FlexPipeType type)
        {
            if (points == null || points.Count < 2) throw new Exceptions.ArgumentException("A flexible pipe needs two points or more.");
            var pipe = new FlexPipe { TypeId = type?.Id ?? ElementId.InvalidElementId };
            pipe.Location = new LocationCurve(pipe, Line.CreateBound(points.First(), points.Last()));
            document.AddElement(pipe);
            return pipe;
        }
    }
}




// Stand-in for the Revit API (Autodesk.Revit.DB): CurveElement, plain, for running the add-in outside Revit.
using System.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in the model or in a view, along its location curve.</summary>
    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;

        /// <summary>The line style: the graphics style whose name the curve carries.</summary>
        public Element LineStyle
        {
            get => Document.Elements.OfType<GraphicsStyle>().FirstOrDefault(s => s.Name == Name);
            set => Name = value.Name;
        }
    }
}

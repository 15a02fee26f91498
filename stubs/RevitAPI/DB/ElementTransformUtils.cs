// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        /// <summary>Rotates the element about the axis by the angle (radians).</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);
    }
}

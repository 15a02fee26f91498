// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        /// <summary>Turns the element about the axis by angle (radians).</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);

        /// <summary>Moves the element by the translation.</summary>
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            document.GetElement(elementId).Location.Move(translation);
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            document.GetElement(elementId).Location.Move(translation);

        /// <summary>Rotates an element about an axis; a text keeps its point and turns about it when the axis passes through it.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);
    }
}

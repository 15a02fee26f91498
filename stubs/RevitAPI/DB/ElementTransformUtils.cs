// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Moves and rotates elements through their locations.</summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            document.GetElement(elementId).Location.Move(translation);

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);
    }
}

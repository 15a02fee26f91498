// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            var e = document.GetElement(elementToMove) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            e.Location?.Move(translation);
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var e = document.GetElement(elementToRotate) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            e.Location?.Rotate(axis, angle);
        }
    }
}

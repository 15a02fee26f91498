// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Moves and turns elements through their locations.</summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            var element = document.GetElement(elementToMove) ?? throw new Exceptions.ArgumentException("The element is not in the document.");
            element.Touch();
            element.Location?.Move(translation);
        }

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation)
        {
            foreach (var id in elementsToMove) MoveElement(document, id, translation);
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var element = document.GetElement(elementToRotate) ?? throw new Exceptions.ArgumentException("The element is not in the document.");
            element.Touch();
            element.Location?.Rotate(axis, angle);
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        /// <summary>Copies the element (unconnected) and moves the copy by the translation.</summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            var source = document.GetElement(elementId);
            var state = new JObject();
            source.Write(state);
            foreach (var c in (state["connectors"] as JArray) ?? new JArray()) c["links"] = new JArray();
            var copy = ModelFiles.NewElement(source.GetType().Name);
            copy.Document = document;
            copy.Read(state);
            document.AddElement(copy);
            copy.Location?.Move(translation);
            return new List<ElementId> { copy.Id };
        }

        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            document.GetElement(elementId).Location.Move(translation);

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation)
        {
            foreach (var id in elementsToMove) MoveElement(document, id, translation);
        }
    }
}


// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Moves and rotates elements through their locations.</summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            document.GetElement(elementId).Location.Move(translation);

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            document.GetElement(elementId).Location.Rotate(axis, angle);
    

        /// <summary>
        /// Copies the elements from one plan view to another: each copy is moved by the height
        /// between the views' levels (and the transform, when given) and put on the destination level.
        /// </summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            var document = sourceView.Document;
            var from = sourceView.GenLevel;
            var to = destinationView.GenLevel;
            var dz = (to?.Elevation ?? 0) - (from?.Elevation ?? 0);
            var copies = new List<ElementId>();
            foreach (var id in elementsToCopy)
            {
                var original = document.GetElement(id);
                var o = new JObject();
                original.Write(o);
                var copy = ModelFiles.NewElement((string)o["class"]);
                copy.Document = document;
                copy.Read(o);
                document.AddElement(copy);
                copy.Location?.Move(new XYZ(0, 0, dz));
                if (additionalTransform != null && copy.Location is LocationPoint lp) lp.Point = additionalTransform.OfPoint(lp.Point);
                if (to != null && original.LevelId != ElementId.InvalidElementId) copy.LevelId = to.Id;
                if (original.OwnerViewId == sourceView.Id) copy.OwnerViewId = destinationView.Id;
                copies.Add(copy.Id);
            }
            return copies;
        }
    }
}

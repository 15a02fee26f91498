// Stand-in for the Revit API (Autodesk.Revit.DB): ElementTransformUtils, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;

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

        /// <summary>
        /// Copies elements shown in one view into another: with no transform they are moved by the difference
        /// of the views' level elevations and put on the destination view's level. Connections among the copied
        /// elements are kept; those to elements left behind are dropped.
        /// </summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            var document = sourceView.Document;
            var sources = elementsToCopy.Select(id => document.GetElement(id)).Where(e => e != null).ToList();
            var copies = sources.Select(e => document.AddElement(ModelFiles.NewElement(e.GetType().Name))).ToList();
            var map = new Dictionary<int, int>();
            for (int i = 0; i < sources.Count; i++) map[sources[i].Id.IntegerValue] = copies[i].Id.IntegerValue;
            Level from = sourceView.GenLevel, to = destinationView.GenLevel;
            var shift = additionalTransform?.Origin ?? new XYZ(0, 0, (to?.Elevation ?? 0) - (from?.Elevation ?? 0));
            for (int i = 0; i < sources.Count; i++)
            {
                var o = new JObject();
                sources[i].Write(o);
                foreach (var links in o.SelectTokens("connectors[*].links").OfType<JArray>())
                    foreach (var link in links.ToList())
                    {
                        if (map.TryGetValue((int)link[0], out var copy)) link[0] = copy;
                        else link.Remove();
                    }
                if (from != null && to != null && sources[i].LevelId == from.Id) o["level"] = to.Id.IntegerValue;
                copies[i].Read(o);
                copies[i].Location?.Move(shift);
            }
            return copies.Select(c => c.Id).ToList();
        }
    }
}







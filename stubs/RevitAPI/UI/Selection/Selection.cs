// Stand-in for the Revit API (Autodesk.Revit.UI.Selection): Selection, which answers picks from a queue the host fills.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>
    /// The user's picks. The host queues them: an ElementId for each element picked (a run of ids
    /// answers PickObjects) and an XYZ for each point. With nothing queued the pick is cancelled,
    /// as when the user presses Esc.
    /// </summary>
    public class Selection
    {
        private readonly Document document;
        private ICollection<ElementId> selected = new List<ElementId>();

        internal Selection(Document document) { this.document = document; }

        /// <summary>The host's side: the picks to come.</summary>
        public Queue<object> Picks { get; } = new Queue<object>();

        public ICollection<ElementId> GetElementIds() => selected.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { selected = elementIds.ToList(); }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, null);
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (Picks.Count == 0 || !(Picks.Peek() is ElementId)) throw new OperationCanceledException("The user aborted the pick operation.");
            var element = document.GetElement((ElementId)Picks.Dequeue()) ?? throw new InvalidOperationException("The picked element is not in the model.");
            if (selectionFilter != null && !selectionFilter.AllowElement(element))
                throw new InvalidOperationException("The selection filter does not allow element " + element.Id + ".");
            var box = element.get_BoundingBox(null);
            var point = (element.Location as LocationPoint)?.Point ?? (element.Location as LocationCurve)?.Curve.Evaluate(0.5, true)
                ?? (box == null ? XYZ.Zero : (box.Min + box.Max) / 2);
            return new Reference(element.Id, point);
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, null);
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, null);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = new List<Reference>();
            while (Picks.Count > 0 && Picks.Peek() is ElementId) picked.Add(PickObject(objectType, selectionFilter, statusPrompt));
            if (Picks.Count > 0 && Picks.Peek() == EndOfPicks) Picks.Dequeue();
            if (picked.Count == 0) throw new OperationCanceledException("The user aborted the pick operation.");
            return picked;
        }

        public XYZ PickPoint() => PickPoint(null);

        public XYZ PickPoint(string statusPrompt)
        {
            if (Picks.Count == 0 || !(Picks.Peek() is XYZ)) throw new OperationCanceledException("The user aborted the pick operation.");
            return (XYZ)Picks.Dequeue();
        }

        /// <summary>The host's separator in the queue: it ends one PickObjects call (the user's Finish), so the next call takes the ids after it.</summary>
        public static readonly object EndOfPicks = "|";
    }
}

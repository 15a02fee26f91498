// Stand-in for the Revit API (Autodesk.Revit.UI): UIDocument, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }

        public Document Document { get; }
        public Selection.Selection Selection { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }

        /// <summary>Zooms to elements; here it writes their ids.</summary>
        public void ShowElements(ICollection<ElementId> elementIds) => Console.WriteLine("[ShowElements] " + string.Join(", ", elementIds));
        public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });
        public void ShowElements(Element element) => ShowElements(element.Id);
        public void RefreshActiveView() { }

        /// <summary>
        /// Lets the user place instances of the type: one at each point the host queued, on the
        /// active view's level, each in its own transaction (whose commit raises DocumentChanged),
        /// until no point is left, which is the user pressing Esc.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            var level = ActiveView?.GenLevel;
            while (Selection.Picks.Count > 0 && Selection.Picks.Peek() is XYZ)
            {
                var point = (XYZ)Selection.Picks.Dequeue();
                FamilyInstance instance;
                using (var t = new Transaction(Document, "放置 " + familySymbol.Name))
                {
                    t.Start();
                    instance = level == null
                        ? Document.Create.NewFamilyInstance(point, familySymbol, DB.Structure.StructuralType.NonStructural)
                        : Document.Create.NewFamilyInstance(new XYZ(point.X, point.Y, level.Elevation), familySymbol, level, DB.Structure.StructuralType.NonStructural);
                    t.Commit();
                }
                Document.Application.OnDocumentChanged(new DB.Events.DocumentChangedEventArgs(Document, new List<ElementId> { instance.Id }, new List<ElementId>(), new List<ElementId>()));
            }
            throw new Exceptions.OperationCanceledException("The user aborted the placement.");
        }

        /// <summary>The session this document is open in.</summary>
        public UIApplication Application { get; internal set; }

        /// <summary>Makes a view the active one once the add-in returns (here at once).</summary>
        public void RequestViewChange(View view) => ActiveView = view;

        /// <summary>
        /// Lets the user place instances of a type once the add-in returns: it writes which, and
        /// queues the placement, which puts an annotation type in the active view at each point the
        /// host queued, each in its own transaction (whose commit raises DocumentChanged), until no
        /// point is left (the user pressing Esc).
        /// </summary>
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            Console.WriteLine("[PostRequestForElementTypePlacement] " + elementType.Id + " " + elementType.Name);
            ExternalEvent.Create(new PostedRequest(() => PlaceInView((FamilySymbol)elementType))).Raise();
        }

        private void PlaceInView(FamilySymbol familySymbol)
        {
            while (Selection.Picks.Count > 0 && Selection.Picks.Peek() is XYZ)
            {
                var point = (XYZ)Selection.Picks.Dequeue();
                FamilyInstance instance;
                using (var t = new Transaction(Document, "放置 " + familySymbol.Name))
                {
                    t.Start();
                    instance = Document.Create.NewFamilyInstance(point, familySymbol, ActiveView);
                    t.Commit();
                }
                Document.Application.OnDocumentChanged(new DB.Events.DocumentChangedEventArgs(Document, new List<ElementId> { instance.Id }, new List<ElementId>(), new List<ElementId>()));
            }
        }
    }
}


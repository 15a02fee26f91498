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

        /// <summary>The session this document is open in.</summary>
        public UIApplication Application { get; internal set; }

        /// <summary>Makes a view the active one once the add-in returns (here at once).</summary>
        public void RequestViewChange(View view) => ActiveView = view;

        /// <summary>Lets the user place instances of a type once the add-in returns; here it writes which.</summary>
        public void PostRequestForElementTypePlacement(ElementType elementType) =>
            Console.WriteLine("[PostRequestForElementTypePlacement] " + elementType.Id + " " + elementType.Name);
    }
}

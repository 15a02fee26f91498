// Stand-in for the Revit API (Autodesk.Revit.DB.Events): DocumentChangedEventArgs, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    /// <summary>What a committed transaction changed in a document.</summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, modified, deleted;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            this.document = document; this.added = added; this.modified = modified; this.deleted = deleted;
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
    }
}

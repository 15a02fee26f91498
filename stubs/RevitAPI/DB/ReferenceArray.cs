// Stand-in for the Revit API (Autodesk.Revit.DB): ReferenceArray, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>An ordered list of references, as a dimension takes them.</summary>
    public class ReferenceArray : IEnumerable
    {
        internal readonly List<Reference> items = new List<Reference>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Append(Reference reference) => items.Add(reference);
        public void Insert(Reference reference, int index) => items.Insert(index, reference);
        public void Clear() => items.Clear();
        public Reference get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}


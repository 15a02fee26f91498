// Stand-in for the Revit API (Autodesk.Revit.DB): ReferenceArray, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> items = new List<Reference>();

        public int Size => items.Count;
        public Reference get_Item(int index) => items[index];
        public void Append(Reference reference) => items.Add(reference);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): IntersectionResultArray, plain geometry for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The points found by Curve.Intersect. Enumerates as plain objects, like Revit's arrays.</summary>
    public class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> _items = new List<IntersectionResult>();

        public int Size => _items.Count;

        public IntersectionResult this[int index] => _items[index];
        public void Append(IntersectionResult item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}

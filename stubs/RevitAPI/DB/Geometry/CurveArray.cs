// Stand-in for the Revit API (Autodesk.Revit.DB): CurveArray, plain geometry for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A list of curves (e.g. for room boundary lines). Enumerates as plain objects, like Revit's arrays.</summary>
    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> _items = new List<Curve>();

        public int Size => _items.Count;

        public Curve this[int index] => _items[index];
        public void Append(Curve item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): CurveArrArray, plain geometry for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A list of curve arrays (e.g. the loops of a floor or room). Enumerates as plain objects, like Revit's arrays.</summary>
    public class CurveArrArray : IEnumerable
    {
        private readonly List<CurveArray> _items = new List<CurveArray>();

        public int Size => _items.Count;

        public CurveArray this[int index] => _items[index];
        public void Append(CurveArray item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): EdgeArray, plain geometry for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class EdgeArray : IEnumerable
    {
        internal readonly List<Edge> items = new List<Edge>();
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

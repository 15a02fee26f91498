// Stand-in for the Revit API (Autodesk.Revit.DB): FaceArray, plain geometry for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FaceArray : IEnumerable
    {
        internal readonly List<Face> items = new List<Face>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Face get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        [System.Runtime.CompilerServices.IndexerName("Face")]
        public Face this[int index] => items[index];
    }
}

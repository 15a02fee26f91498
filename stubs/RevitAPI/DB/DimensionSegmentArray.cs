// Stand-in for the Revit API (Autodesk.Revit.DB): DimensionSegmentArray, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DimensionSegmentArray : IEnumerable
    {
        internal readonly List<DimensionSegment> items = new List<DimensionSegment>();
        public int Size => items.Count;
        public DimensionSegment get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

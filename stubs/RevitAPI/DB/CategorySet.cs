// Stand-in for the Revit API (Autodesk.Revit.DB): CategorySet, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CategorySet : IEnumerable
    {
        private readonly List<Category> items = new List<Category>();

        public int Size => items.Count;
        public bool Insert(Category item) { if (item == null || items.Contains(item)) return false; items.Add(item); return true; }
        public bool Contains(Category item) => items.Contains(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}


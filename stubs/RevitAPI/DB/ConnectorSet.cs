// Stand-in for the Revit API (Autodesk.Revit.DB): ConnectorSet, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> items;
        public ConnectorSet() { items = new List<Connector>(); }
        internal ConnectorSet(IEnumerable<Connector> items) { this.items = items.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Connector c) => items.Contains(c);
        public bool Insert(Connector c) { if (items.Contains(c)) return false; items.Add(c); return true; }
        public void Erase(Connector c) => items.Remove(c);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

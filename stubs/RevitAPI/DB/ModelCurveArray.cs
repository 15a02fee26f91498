// Stand-in for the Revit API (Autodesk.Revit.DB): ModelCurveArray, plain, for running the add-in outside Revit.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ModelCurveArray : IEnumerable
    {
        private readonly List<ModelCurve> items = new List<ModelCurve>();
        public int Size => items.Count;
        public void Append(ModelCurve item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public ModelCurve this[int index] => items[index];
    }
}


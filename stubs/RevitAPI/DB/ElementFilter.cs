// Stand-in for the Revit API (Autodesk.Revit.DB): ElementFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A test on elements, applied by FilteredElementCollector.WherePasses.</summary>
    public abstract class ElementFilter
    {
        public bool Inverted { get; protected set; }
        internal bool Passes(Element e) => Test(e) != Inverted;
        internal abstract bool Test(Element e);
        public bool PassesFilter(Element element) => Passes(element);
    }
}

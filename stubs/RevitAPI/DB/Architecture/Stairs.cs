// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): Stairs, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class Stairs : Element
    {
        protected internal Stairs() { CategoryValue = BuiltInCategory.OST_Stairs; }

        /// <summary>The ids of the stair's runs.</summary>
        public ICollection<ElementId> GetStairsRuns() => Document.Elements.OfType<StairsRun>().Where(r => r.StairsId == Id).Select(r => r.Id).ToList();
    }
}

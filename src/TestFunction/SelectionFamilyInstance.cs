/*
 * Selection filter that accepts family instances only and allows any point on them, used when
 * picking the fixture.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public class SelectionFamilyInstance : ISelectionFilter
    {
        /// <summary>
        /// Returns true only for FamilyInstance elements; the category value read first plays no
        /// part in the result.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            BuiltInCategory elemCategory = (BuiltInCategory)elem.Category.Id.IntegerValue;
            if (elem is FamilyInstance)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Every reference on an accepted element is allowed, so PointOnElement picks work anywhere
        /// on it.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}

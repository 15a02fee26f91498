// Stand-in for the Revit API (Autodesk.Revit.UI.Selection): ISelectionFilter, plain, for running the add-in outside Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }
}

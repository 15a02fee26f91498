/*
 * Limits interactive picking to walls: elements pass only when they are a Wall, and every
 * reference pick is refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SelectionFilter
{
    /// <summary>Lets only walls be picked.</summary>
    public class WallSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) => elem is Wall;

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}

/*
 * Limits interactive picking to rooms: an element passes only when it is a Room, and every
 * reference pick is refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SelectionFilter
{
    /// <summary>Lets only rooms be picked.</summary>
    public class RoomSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) => elem is Room;

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}

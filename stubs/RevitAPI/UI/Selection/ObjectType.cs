// Stand-in for the Revit API (Autodesk.Revit.UI.Selection): ObjectType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }
}

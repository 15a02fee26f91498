// Stand-in for the Revit API (Autodesk.Revit.DB): FlowDirectionType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum FlowDirectionType { Bidirectional, In, Out }
}

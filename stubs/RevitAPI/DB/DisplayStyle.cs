// Stand-in for the Revit API (Autodesk.Revit.DB): DisplayStyle, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors, RealisticWithEdges }
}

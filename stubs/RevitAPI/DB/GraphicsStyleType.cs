// Stand-in for the Revit API (Autodesk.Revit.DB): GraphicsStyleType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum GraphicsStyleType
    {
        Projection,
        Cut
    }
}



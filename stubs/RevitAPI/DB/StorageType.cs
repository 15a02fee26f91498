// Stand-in for the Revit API (Autodesk.Revit.DB): StorageType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): AccessLevel, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Structure): StructuralType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

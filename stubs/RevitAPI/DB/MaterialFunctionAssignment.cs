// Stand-in for the Revit API (Autodesk.Revit.DB): MaterialFunctionAssignment, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }
}

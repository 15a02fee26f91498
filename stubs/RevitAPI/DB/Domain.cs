// Stand-in for the Revit API (Autodesk.Revit.DB): Domain, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
}

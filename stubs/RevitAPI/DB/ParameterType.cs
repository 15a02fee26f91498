// Stand-in for the Revit API (Autodesk.Revit.DB): ParameterType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo }
}


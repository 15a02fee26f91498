/*
 * Declares a PlaceTypes enum in this namespace, a distinct type from the AutomaticSpray one
 * despite the same constant names.
 */
using Autodesk.Revit.DB;

namespace TestProject.RegionSplit
{
  public enum PlaceTypes
  {
    independent,
    extend,
  }
}

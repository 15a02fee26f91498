/*
 * Declares a two-value enum where independent is zero, extend is one, and default(PlaceTypes) is
 * independent.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity
{
    public enum PlaceTypes
    {
        independent,
        extend,
    }    
}

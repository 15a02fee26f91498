/*
 * Declares the DryPipe enumeration: four constants numbered zero to three in declaration order, so
 * none is three.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public enum DryPipe
    {
        contain,
        spoint,
        epoint,
        none
    }
}

/*
 * Declares ParentType with three constants, Pipe, PipeFitting and Equipment, valued zero, one and
 * two.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity
{
    public enum ParentType{
        Pipe,
        PipeFitting,
        Equipment,
       
     }
}

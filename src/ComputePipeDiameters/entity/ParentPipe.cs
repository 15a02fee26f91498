using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity
{
    /// <summary>A pipe (or fitting) of a pipe network as the diameter calculation walks it.</summary>
    public class ParentPipe
    {
        public Element Element { get; set; }

        /// <summary>What the element is: a pipe, a fitting or a piece of equipment.</summary>
        public ParentType ParentType { get; set; }
    }
}

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireWaterTank.Entity
{
    /// <summary>A drain pipe of the fire water tank: the pipe, its diameter text and its points.</summary>
    public class HighWaterTank
    {
        public Pipe Pipe { get; set; }
        /// <summary>The diameter without its unit ("100" for DN100).</summary>
        public string PName { get; set; }
        /// <summary>The pipe's midpoint.</summary>
        public XYZ point { get; set; }
        /// <summary>The pipe's start.</summary>
        public XYZ OpPoint { get; set; }
        /// <summary>The pipe's end.</summary>
        public XYZ EnPoint { get; set; }
    }
}

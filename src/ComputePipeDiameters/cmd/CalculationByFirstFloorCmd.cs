using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.cmd
{
    /// <summary>
    /// Pipe sizing of one first-floor room whose drain leaves through the given horizontal pipe (the pipe that
    /// takes the room out of the building): the sewage calculation of SewagePipelineCalculationCmd for that room.
    /// </summary>
    public class CalculationByFirstFloorCmd
    {
        public void MainMethodOfCalculation(Room room, Pipe pipe, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            new SewagePipelineCalculationCmd().MainMethodOfCalculation(room.Document, new List<Room> { room }, out catchMessage, out userMessage, pipe);
        }
    }
}

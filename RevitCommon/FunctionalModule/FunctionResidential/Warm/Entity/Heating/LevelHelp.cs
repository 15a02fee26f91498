using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity.Heating
{
    /// <summary>A level with its elevation and standard-floor mark.</summary>
    public class LevelHelp
    {
        public ElementId ElementId { get; set; }
        public string LevelName { get; set; }
        public double Elevation { get; set; }
        public string MarkerBed { get; set; }
    }
}

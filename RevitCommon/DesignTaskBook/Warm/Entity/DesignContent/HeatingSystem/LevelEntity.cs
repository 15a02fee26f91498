using Autodesk.Revit.DB;

namespace DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem
{
    /// <summary>A level of a zone: its name, its standard-floor mark (levels with one mark are laid out alike) and state.</summary>
    public class LevelEntity
    {
        public ElementId ElementId { get; set; }
        public string LevelName { get; set; }
        public string MarkerBed { get; set; }
        public string State { get; set; }
    }
}

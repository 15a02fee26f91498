using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem
{
    /// <summary>One heating zone to lay out: its levels, the pipe type, and the supply and return systems its risers take.</summary>
    public class HeatingAutoDesignEntity
    {
        public HeatingZone HeatingZone { get; set; }

        /// <summary>"bottom level-top level", as the zone is shown.</summary>
        public string Scope { get; set; }

        public bool IsSelected { get; set; }
        public PipeType PipeType { get; set; }
        public MEPSystemType SupplySystem { get; set; }
        public MEPSystemType ReturnSystem { get; set; }
    }
}

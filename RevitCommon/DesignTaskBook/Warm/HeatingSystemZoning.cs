using System.Text;
using Autodesk.Revit.DB;

namespace DesignTaskBook.Warm
{
    /// <summary>Up to two heating zones of a task book: the level ids (a JSON array), zone name and system height of each.</summary>
    public class HeatingSystemZoning
    {
        public string ApplicableFloor { get; set; }
        public string PartitionName { get; set; }
        public double SystemHeight { get; set; }
        public string ApplicableFloor1 { get; set; }
        public string PartitionName1 { get; set; }
        public double SystemHeight1 { get; set; }
    }
}

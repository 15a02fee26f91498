using System.Collections.Generic;

namespace DesignTaskBook.Warm.Entity.DesignContent.HeatingSystem
{
    /// <summary>A heating zone: its levels (ids, bottom and top level with elevations in m), height, and placing state.</summary>
    public class HeatingZone
    {
        public string SectionName { get; set; }
        public List<int> LevelIds { get; set; } = new List<int>();
        public int SLevelId { get; set; }
        public int ELevelId { get; set; }
        public string SLevelName { get; set; }
        public string ELevelName { get; set; }
        public double SElevation { get; set; }
        public double EElevation { get; set; }
        public double SumMeter { get; set; }
        public int LayerNumber { get; set; }
        public string State { get; set; }
        public List<LevelEntity> LevelEntitys { get; set; } = new List<LevelEntity>();
        public List<StandardCopy> StandardCopys { get; set; } = new List<StandardCopy>();
    }
}

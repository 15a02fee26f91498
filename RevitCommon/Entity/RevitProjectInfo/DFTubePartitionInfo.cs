using System.Collections.Generic;
namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply section of the pipe shafts (市政, 第2分区 ...), as the pre-treatment step
    /// stores it in the model.
    /// </summary>
    public class DFTubePartitionInfo
    {
        public string SectionName { get; set; }
        public int SLevelId { get; set; }
        public string SLevelName { get; set; }
        public double SElevation { get; set; }
        public int ELevelId { get; set; }
        public string ELevelName { get; set; }
        public double EElevation { get; set; }
        public List<int> LevelIds { get; set; } = new List<int>();
        public double SumMeter { get; set; }
        public int LayerNumber { get; set; }
        public string ProName { get; set; }
        public double Pressure { get; set; }
        public double TotalHight { get; set; }
        public double RegionHight { get; set; }
    }
}



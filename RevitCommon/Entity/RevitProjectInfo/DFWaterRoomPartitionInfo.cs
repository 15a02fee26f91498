using System.Collections.Generic;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply partition of a pipe shaft, as the pre-treatment step stores it in the model
    /// (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWaterRoomPartitionInfo
    {
        /// <summary>The pipe shaft room (水暖井) the partition's risers stand in.</summary>
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }
        /// <summary>How the partition is supplied (the text chosen in the window).</summary>
        public string supplyMode { get; set; }
        /// <summary>The wall the supply enters the building through.</summary>
        public int supplyInletWallId { get; set; }
        public string supplyInletWallName { get; set; }
        /// <summary>The ids of the levels the partition serves.</summary>
        public List<int> systemLevels { get; set; } = new List<int>();
        /// <summary>Elevations (feet) of the partition's start and end levels.</summary>
        public double startElevation { get; set; }
        public double endElevation { get; set; }
        /// <summary>"start level-end level", as shown.</summary>
        public string systemLevel { get; set; }
        /// <summary>Height of the partition, mm.</summary>
        public double systemHeight { get; set; }
    }
}



namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply partition of a pipe shaft, as the pre-treatment step stores it in the model
    /// (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWaterRoomPartitionInfo
    {
        /// <summary>The shaft room (water room) the partition belongs to.</summary>
        public int waterRoomId { get; set; }

        /// <summary>"市政给水" (mains pressure) or a zone of the pumped supply ("…分区…给水").</summary>
        public string supplyMode { get; set; }

        /// <summary>Elevations (feet) of the first and last level the partition serves.</summary>
        public double startElevation { get; set; }
        public double endElevation { get; set; }

        /// <summary>Ids of the levels the partition serves.</summary>
        public System.Collections.Generic.List<int> systemLevels { get; set; } = new System.Collections.Generic.List<int>();
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply partition of a pipe shaft, as the pre-treatment step stores it in the model
    /// (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWaterRoomPartitionInfo
    {
        /// <summary>How the partition is supplied (a name containing 废水 marks the waste-water riser).</summary>
        public string supplyMode { get; set; }

        /// <summary>The id of the pipe-shaft room.</summary>
        public int waterRoomId { get; set; }
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply partition of a pipe shaft, as the pre-treatment step stores it in the model
    /// (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWaterRoomPartitionInfo
    {
    }
}

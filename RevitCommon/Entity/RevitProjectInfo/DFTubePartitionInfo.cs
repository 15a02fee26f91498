namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>A supply zone of a pipe shaft, as the pre-treatment step stores it in the model.</summary>
    public class DFTubePartitionInfo
    {
    }
}

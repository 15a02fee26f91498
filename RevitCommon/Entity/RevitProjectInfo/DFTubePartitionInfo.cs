namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// One water-supply section of the pipe shafts (市政, 第2分区 ...), as the pre-treatment step
    /// stores it in the model.
    /// </summary>
    public class DFTubePartitionInfo
    {
        public string SectionName { get; set; }
    }
}


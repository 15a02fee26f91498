namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.RoomUtil
{
    /// <summary>
    /// The building's own indices as the design brief stores them in the model (XML-serialized by
    /// StoreDateInfoRepair on the project information).
    /// </summary>
    public class DFSingleIndexInfo
    {
        /// <summary>What the building is used for (使用性质): "居住" for housing, else e.g. "商业", "综合".</summary>
        public string NatureOfUse { get; set; }
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>What is stored on an angle valve or tap: the id of the fixture it serves.</summary>
    public class DFAngleValueInfoEntity
    {
        public string MemberId { get; set; }
    }
}

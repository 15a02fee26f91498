namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>What an angle valve is joined to, stored on the valve: the member (a collector tank) by id.</summary>
    public class DFAngleValueInfoEntity
    {
        public string ElementId { get; set; }
        public string MemberId { get; set; }
        public string MemberConId { get; set; }
    }
}

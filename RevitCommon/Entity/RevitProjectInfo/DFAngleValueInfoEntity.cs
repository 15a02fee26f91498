namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// Stored on an angle valve or tap the add-in placed: the ids (as text) of the valve itself,
    /// of the fixture it serves, and of that fixture's connector.
    /// </summary>
    public class DFAngleValueInfoEntity
    {
        public string ElementId { get; set; }
        public string MemberId { get; set; }
        public string MemberConId { get; set; }
    }
}



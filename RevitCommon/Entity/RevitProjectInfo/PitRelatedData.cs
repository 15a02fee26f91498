namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// A sump pit the pit command placed, as stored in the project for the pump command (all as
    /// text): the pit instance's id, the point its drain joins, the id of the transfer level, and
    /// the id of the room it stands in.
    /// </summary>
    public class PitRelatedData
    {
        public string familyInstance { get; set; }
        public string connPoint { get; set; }
        public string transferLayer { get; set; }
        public string roomId { get; set; }
    }
}

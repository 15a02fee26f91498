namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// A heat-meter room (热力小间) with the pipe shaft it serves and the wall the pipes enter through,
    /// as the pre-treatment step stores it in the model (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWarmHotRoomInfo
    {
        public int hotRoomId { get; set; }
        public string hotRoomName { get; set; }
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }
        public int enterWallId { get; set; }
        public string enterWallName { get; set; }
        /// <summary>The heat device chosen (the text of the window's list, "无" for none).</summary>
        public string thermalDevice { get; set; }
    }
}

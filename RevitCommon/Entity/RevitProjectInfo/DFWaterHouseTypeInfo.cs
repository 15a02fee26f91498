namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// How one house type of an entrance is supplied: the pipe shaft serving it, whether a manifold
    /// (分水器) and an indoor valve (入户阀) are installed, and the room they go in; stored in the model
    /// by the pre-treatment step (XML-serialized by StoreDateInfoRepair).
    /// </summary>
    public class DFWaterHouseTypeInfo
    {
        public string entrance { get; set; }
        public string houseType { get; set; }
        public int waterRoomId { get; set; }
        public string waterRoomName { get; set; }
        /// <summary>"安装" when a manifold is installed.</summary>
        public string waterSeparator { get; set; }
        /// <summary>"安装" when an indoor valve is installed.</summary>
        public string indoorValve { get; set; }
        public string installRoomName { get; set; }
    }
}




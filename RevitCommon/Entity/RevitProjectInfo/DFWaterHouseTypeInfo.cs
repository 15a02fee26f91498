namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>Which shaft (water room) serves a dwelling type of a unit, as the pre-treatment step stores it.</summary>
    public class DFWaterHouseTypeInfo
    {
        public int waterRoomId { get; set; }

        /// <summary>The unit (单元) the dwelling belongs to.</summary>
        public string entrance { get; set; }

        /// <summary>The dwelling type (户型).</summary>
        public string houseType { get; set; }

        /// <summary>"安装" when the flat gets an indoor shut-off valve.</summary>
        public string indoorValve { get; set; }
    }
}

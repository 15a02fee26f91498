namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// The water settings of one house type of a unit, as the pre-treatment step stores them in the
    /// model (XML-serialized by StoreDateInfoRepair): whether an indoor valve is installed.
    /// </summary>
    public class DFWaterHouseTypeInfo
    {
        /// <summary>The unit (单元信息).</summary>
        public string entrance { get; set; }

        /// <summary>The house type (户型信息).</summary>
        public string houseType { get; set; }

        /// <summary>"安装" when the flat gets an indoor shut-off valve.</summary>
        public string indoorValve { get; set; }
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>
    /// The water design of a house type, as the pre-treatment step stores it in the model: its
    /// building unit (entrance), house type, and whether the dwelling's stop valve and its
    /// manifold are installed ("安装").
    /// </summary>
    public class DFWaterHouseTypeInfo
    {
        public string entrance { get; set; }
        public string houseType { get; set; }
        public string indoorValve { get; set; }
        public string waterSeparator { get; set; }
    }
}

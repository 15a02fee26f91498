namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>What a pick accepts (JtFilter.GetSelectFilter).</summary>
    public enum FilterType
    {
        /// <summary>Rooms.</summary>
        Room
    }
}

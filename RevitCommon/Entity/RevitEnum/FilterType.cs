namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The kinds of elements JtFilter.GetSelectFilter lets the user pick.</summary>
    public enum FilterType
    {
        WallFilter,
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The kinds of element a pick may be limited to (JtFilter.GetSelectFilter).</summary>
    public enum FilterType
    {
        Room,
    }
}

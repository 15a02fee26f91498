namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The kinds of element a pick may be limited to.</summary>
    public enum FilterType
    {
        Room,
        Pipes,
    }
}

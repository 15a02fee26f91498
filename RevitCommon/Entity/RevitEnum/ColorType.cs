namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The colours guide lines are drawn in.</summary>
    public enum ColorType
    {
        Orange,
Red,Green,Blue     }
}



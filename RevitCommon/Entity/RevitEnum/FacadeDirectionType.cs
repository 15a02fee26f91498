namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The plane a view looks at (see JtView.IsFaced).</summary>
    public enum FacadeDirectionType
    {
        Faced_Error,
        Faced_One,
        Faced_YOZ_Left,
        Faced_YOZ_Right,
        Faced_XOZ_Left,
        Faced_XOZ_Right,
    }
}

namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The colours of drawn guide lines.</summary>
    public enum ColorType
    {
        Red,
    }
}

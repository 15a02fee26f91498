namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The trade a type belongs to.</summary>
    public enum ProfessionType
    {
        Water,
    }
}

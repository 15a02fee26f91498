namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>What a stored value is: a string, an element id, a map, or a model holding sub-values.</summary>
    public enum SimpleType
    {
        String,
        字符串 = String,
        _ElementId,
        Map,
        Dictionary = Map,
        Model
    }
}

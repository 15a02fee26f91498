namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>What a stored value is: text, an element id (as text), or a group of sub-values.</summary>
    public enum SimpleType
    {
        String,
        _ElementId,
        SubModelDatas,
        Dictionary,
        Map,
        Model,
    }
}

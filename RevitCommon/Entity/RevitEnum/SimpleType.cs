namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The kind of value a ModelData holds: a plain string, or a map (Map, Dictionary) of named sub-values.</summary>
    public enum SimpleType
    {
        String,
        Map,
        Dictionary,
        _ElementId,
        SubModelDatas,
        Model,
        字符串 = String    }
}


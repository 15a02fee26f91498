namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>How a found route was joined to its end points: not at all, at its start, at its end, or at both.</summary>
    public enum PointGroupType
    {
        None,
        NoAdd,
        AddStart,
        AddEnd,
        AddStartAndEndPoint,
        AddFirstAndLAst
    }
}

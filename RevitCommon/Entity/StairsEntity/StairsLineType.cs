namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    /// <summary>The kind of stair a set of entrance lines belongs to: one that turns (its runs at right angles).</summary>
    public enum StairsLineType
    {
        IndirectStairs,
        RunLeftFace,        RunPath,        RunRightFace,        LandingPath
    }
}


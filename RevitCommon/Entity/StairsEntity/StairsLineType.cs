namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    /// <summary>Which line of a stair: a run's left face, walking path or right face, or a landing's path.</summary>
    public enum StairsLineType
    {
        RunLeftFace,
        RunPath,
        RunRightFace,
        LandingPath
    }
}

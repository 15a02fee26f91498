namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity
{
    /// <summary>
    /// The rows of grid dimensions, counted from the outside: the first (One, Grading_First) is the
    /// overall dimension between the outermost grids, the second (Two, Grading_Second) the dimension
    /// between neighbouring grids.
    /// </summary>
    public enum LabelingLevelType
    {
        One,
        Two,
        Grading_First,
        Grading_Second
    }
}

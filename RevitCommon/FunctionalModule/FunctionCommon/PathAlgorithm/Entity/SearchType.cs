namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity
{
    /// <summary>How a path may run over the map: square turns only (SharpLine), or diagonals too (Telescope).</summary>
    public enum SearchType
    {
        Telescope,
        SharpLine,
    }
}

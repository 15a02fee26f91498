namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util
{
    /// <summary>The line-weight argument of a line colour: No keeps the line style's own weight.</summary>
    public static class OverrideGraphicSettingWhetherOrNot
    {
        public static int No => -1;
    }
}

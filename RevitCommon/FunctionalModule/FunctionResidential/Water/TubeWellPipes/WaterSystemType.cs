namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.TubeWellPipes
{
    /// <summary>Families of piping systems.</summary>
    public enum WaterSystemType
    {
        SupplyWaterSystem,
    }
}

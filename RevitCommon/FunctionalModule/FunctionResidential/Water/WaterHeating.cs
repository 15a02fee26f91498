namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    /// <summary>How the dwellings heat their water; the well-to-house routing is told which one the project uses.</summary>
    public enum WaterHeating
    {
        Solar,
        Gas,
        Electric,
    }
}

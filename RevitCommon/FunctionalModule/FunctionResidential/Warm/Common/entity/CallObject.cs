namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.entity
{
    /// <summary>Who asks for the heating zones: Application (a command, which also stores them and sets their systems).</summary>
    public enum CallObject
    {
        Application,
    }
}

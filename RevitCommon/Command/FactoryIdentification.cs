namespace ObnoRex.RevitCommon.Command
{
    /// <summary>
    /// Identifies the factory a command runs for. The add-in names it in a <c>using static</c> line
    /// only, so it holds no members yet.
    /// </summary>
    public static class FactoryIdentification
    {
    }
}

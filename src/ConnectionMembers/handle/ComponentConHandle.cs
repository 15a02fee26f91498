namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.handle
{
    /// <summary>
    /// Handler class of the component connection, named by ComponentConCmd's `using static` line.
    /// </summary>
    public static class ComponentConHandle
    {
    }
}

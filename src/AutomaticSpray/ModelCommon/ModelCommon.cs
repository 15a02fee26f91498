namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.ModelCommon
{
    /// <summary>The sprinkler layout's shared model helpers (FireSprinklerLayoutCmd names the class; it uses none of its members yet).</summary>
    public static class ModelCommon
    {
    }
}

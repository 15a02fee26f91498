namespace ObnoRex.ResidentialWaterMonomer.Common
{
    /// <summary>The add-in's shared settings; imported with using static, no member is read yet.</summary>
    public static class PublicConfig
    {
    }
}

/*
 * Declares a static class with no members in the residential water namespace.
 */
namespace ObnoRex.ResidentialWaterMonomer
{
    public static class WaterMonomerConfig
    {
    }
}

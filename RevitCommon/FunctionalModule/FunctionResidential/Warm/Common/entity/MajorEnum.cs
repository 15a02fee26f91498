namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.entity
{
    /// <summary>What the shaft layout makes: HouseRiser, the risers in the shafts that feed the dwellings.</summary>
    public enum MajorEnum
    {
        HouseRiser,
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): PipeSystemType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>The kind of a piping system; SanitaryWaste, SanitaryDrainage and FireProtectionWet are the names some callers use.</summary>
    public enum PipeSystemType
    {
        UndefinedSystemType, SupplyHydronic, ReturnHydronic, OtherPipe, Sanitary, Vent, DomesticHotWater, DomesticColdWater,
        FireProtectWet, FireProtectDry, FireProtectPreaction, FireProtectOther, Fitting, Global,
        SanitaryWaste, SanitaryDrainage, FireProtectionWet
    }
}

using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class DoorHelpExtended
    {
        /// <summary>The door's opening line in plan (see JtFamilyInstance.GetWinDoorLine).</summary>
        public static Line GetDoorCurve(this FamilyInstance door) => JtFamilyInstance.GetWinDoorLine(door);
    }
}

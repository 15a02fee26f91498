/*
 * Holds a wall's curve and element id together with a door instance, a crack flag and a distance.
 * Each property starts at its type's default.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public class WallCorrespondenceEntity
    {
        public WallCorrespondenceEntity()
        {
        }

        public Curve wallCurve { get; set; }

        public ElementId elementId { get; set; }

        public FamilyInstance door { get; set; }

        public bool isCrack { get; set; }

        public double distance { get; set; }
    }
}

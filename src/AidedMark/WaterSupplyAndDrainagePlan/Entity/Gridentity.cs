/*
 * Holds a Revit Grid together with an XYZ point; the parameterless constructor leaves both
 * properties null until they are set.
 */
using Autodesk.Revit.DB;


namespace ObnoRex.ResidentialWaterMonomer.AidedMark.WaterSupplyAndDrainagePlan.Entity
{
    public class Gridentity
    {
        public Grid grid { get; set; }
        public XYZ Point { get; set; }
        public Gridentity(Grid grid, XYZ point)
        {
            this.grid = grid;
            Point = point;
        }

        public Gridentity()
        {
        }
    }
}

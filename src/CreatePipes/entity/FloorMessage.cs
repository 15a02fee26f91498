/*
 * Holds a pair of Revit levels, the lowest and the highest, with no check that either is non-null
 * or that the first lies below the second.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class FloorMessage
    {
        //最低标高
        public Level minimumElevation { get; set; }
        //最大标高
        public Level highestElevation { get; set; }
        public FloorMessage()
        {
        }
        public FloorMessage(Level minimumElevation, Level highestElevation)
        {
            this.minimumElevation = minimumElevation;
            this.highestElevation = highestElevation;
        }
    }
}

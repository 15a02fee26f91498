/*
 * Bundles a list of Revit lines with two integer values as a plain data holder; the empty
 * constructor leaves the list null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public class GetRouingsEntity
    {
        public GetRouingsEntity()
        {

        }

        /// <summary>
        /// The list reference is stored as is, not copied.
        /// </summary>
        public GetRouingsEntity(List<Line> lines, int fightNumbers, int turningPoint)
        {
            Lines = lines;
            FightNumbers = fightNumbers;
            TurningPoint = turningPoint;
        }

        public List<Line> Lines { get; set; }

        public int FightNumbers { get; set; }

        public int TurningPoint { get; set; }
    }
}

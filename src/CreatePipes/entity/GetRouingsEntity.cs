/*
 * Bundles a list of lines with two integer counts supplied by the caller; nothing here computes
 * them from the lines or checks them against the lines.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class GetRouingsEntity
    {
        public GetRouingsEntity()
        {
        }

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

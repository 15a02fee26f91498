/*
 * Records one candidate route as its lines plus three counts and a direction flag, all filled in
 * by the caller. The default constructor leaves Lines null, the counts at zero and the flag false.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class HotPipeRouteEntity
    {
        public HotPipeRouteEntity()
        {
        }

        public HotPipeRouteEntity(List<Line> lines, int turningPoint, int fightCount, int totalCount, bool isDirection)
        {
            Lines = lines;
            TurningPoint = turningPoint;
            FightCount = fightCount;
            TotalCount = totalCount;
            IsDirection = isDirection;
        }

        public List<Line> Lines { get; set; }

        public int TurningPoint { get; set; }

        public int FightCount { get; set; }

        public int TotalCount { get; set; }

        public bool IsDirection { get; set; }

    }
}

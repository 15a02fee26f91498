/*
 * Two plain data holders for Revit geometry: one groups lines under a shared direction with left
 * and right directions, the other pairs a line list with two integer counts. Each can be created
 * empty and filled through its setters, or filled at once by its constructor.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace ObnoRex.ResidentialArchMonomer.TestFunction
{
    public class VectorGroupEntity
    {
        public VectorGroupEntity()
        {
        }
        public VectorGroupEntity(XYZ direction, List<Line> lines, XYZ leftDirection, XYZ rightDirection)
        {
            Direction = direction;
            // The caller's list is stored by reference, not copied, so later changes the caller
            // makes to it show through Lines.
            Lines = lines;
            LeftDirection = leftDirection;
            RightDirection = rightDirection;
        }
        public  XYZ Direction
        { get; set; }

        public  List<Line> Lines
        { get; set; }
        public XYZ LeftDirection
        { get; set; }
        public XYZ RightDirection
        { get; set; }
    }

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

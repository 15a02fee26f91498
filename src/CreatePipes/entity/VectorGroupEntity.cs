/*
 * Groups lines under a shared direction vector, together with left and right direction vectors.
 * The constructor stores all four values as given; it neither derives the sides from Direction nor
 * normalises any vector.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class VectorGroupEntity
    {
        public VectorGroupEntity()
        {
        }

        public VectorGroupEntity(XYZ direction,List<Line> lines , XYZ leftDirection, XYZ rightDirection)
        {
            Direction = direction;
            Lines = lines;
            LeftDirection = leftDirection;
            RightDirection = rightDirection;
        }

        public XYZ Direction { get; set; }

        public List<Line> Lines { get; set; }

        public XYZ LeftDirection { get; set; }

        public XYZ RightDirection { get; set; }
    }
}

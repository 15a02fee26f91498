/*
 * Groups Revit lines under one direction vector with left and right vectors, as a plain holder
 * that checks nothing.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public class VectorGroupEntity
    {
        public VectorGroupEntity()
        {

        }

        /// <summary>
        /// Vectors are kept as passed, without normalizing or null checks.
        /// </summary>
        public VectorGroupEntity(XYZ direction, List<Line> lines, XYZ leftDirection, XYZ rightDirection)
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

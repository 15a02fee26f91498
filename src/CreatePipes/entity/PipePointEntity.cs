/*
 * Describes a pipe segment by start and end points, a direction, a Line and a flag. The values are
 * not cross-checked, so Direction need not match End minus Start.
 */
using Autodesk.Revit.DB;
using System;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class PipePointEntity
    {
        public PipePointEntity()
        {
        }

        public PipePointEntity(XYZ start, XYZ end, XYZ direction, Line line, bool isNeedLine)
        {
            Start = start;
            End = end;
            Direction = direction;
            Line = line;
            IsNeedLine = isNeedLine;
        }

        /// <summary>
        /// Sets only Line; Start, End and Direction stay null and IsNeedLine stays false.
        /// </summary>
        public PipePointEntity(Line line)
        {
            Line = line;
        }

        public XYZ Start { get; set; }
        public XYZ End { get; set; }
        public XYZ Direction { get; set; }
        public Line Line { get; set; }

        public Boolean IsNeedLine { get; set; }
    }
}

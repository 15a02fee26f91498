/*
 * Bundles one XYZ point with a list of points and a ProgramData object. The full constructor
 * stores all three references as given, and the empty one leaves them null until they are set.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity
{
    public class SprayPointProgramData
    {

        public SprayPointProgramData(XYZ point,  List<XYZ> points,ProgramData programData)
        {
            this.Point = point;
            this.Points = points;
            ProgramData = programData;
        }
        public SprayPointProgramData()
        {
        }

        public XYZ Point { get; set; }

        public List<XYZ> Points { get; set; }

        public ProgramData ProgramData { get; set; }
    }

}

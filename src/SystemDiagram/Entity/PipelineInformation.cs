/*
 * Holds one pipeline's element id, family symbol, point, name, length and a list of related
 * element ids. The values are stored as given, with no checks.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity
{
    public class PipelineInformation
    {
        public PipelineInformation(ElementId pipeline, FamilySymbol familySymbol, XYZ point, string name, double lenght, List<ElementId> elementIds)
        {
            Pipeline = pipeline;
            FamilySymbol = familySymbol;
            Point = point;
            Name = name;
            Lenght = lenght;
            // The caller's list replaces the field's initial empty list, so both refer to the same
            // list; the parameterless constructor keeps the empty list instead.
            ElementIds = elementIds;
        }

        public PipelineInformation()
        {
        }

        public ElementId Pipeline { get; set; }
        public FamilySymbol FamilySymbol { get; set; }
        public XYZ Point{ get; set; }
        public string Name { get; set; }
        public double Lenght { get; set; }
        public List<ElementId> ElementIds=new List<ElementId>();
    }
}

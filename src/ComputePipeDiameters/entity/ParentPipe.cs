using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity
{
    /// <summary>
    /// One node of a traced pipe network: a pipe, fitting or fixture, the nodes it leads to
    /// (SubParentPipes), the nodes it hangs from (NotParentPipes) and the loads summed onto it.
    /// </summary>
    public class ParentPipe
    {
        public ParentType ParentType { get; set; }
        public Element Element { get; set; }
        public List<ParentPipe> SubParentPipes { get; set; }
        public List<ParentPipe> NotParentPipes { get; set; }
        public List<Structure> Structures { get; set; }

        public ParentPipe(ParentType parentType, Element element, List<ParentPipe> subParentPipes, List<ParentPipe> notParentPipes, List<Structure> structures)
        {
            ParentType = parentType;
            Element = element;
            SubParentPipes = subParentPipes;
            NotParentPipes = notParentPipes;
            Structures = structures;
        }
    }
}

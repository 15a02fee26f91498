/*
 * Pairs a ParentPipe with a map from XYZ points to XYZ points. The full constructor stores the
 * caller's dictionary itself, replacing the empty one the field starts with, so later changes to
 * either are shared.
 */
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity
{
    public class PipeFittingsinfo
    {
        public ParentPipe PipeFittings
        {
            get; set;
        }
        public Dictionary<XYZ, XYZ> model_Drawing = new Dictionary<XYZ, XYZ>();

        public PipeFittingsinfo(ParentPipe pipeFittings, Dictionary<XYZ, XYZ> model_Drawing)
        {
            PipeFittings = pipeFittings;
            this.model_Drawing = model_Drawing;
        }

        public PipeFittingsinfo()
        {
        }
    }
}

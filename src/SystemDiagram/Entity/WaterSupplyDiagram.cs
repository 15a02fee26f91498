/*
 * Collects tee family instances and pipes in two public lists that start empty.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Entity
{
    public class WaterSupplyDiagram
    {
        public List<FamilyInstance> teeInstance=new List<FamilyInstance>();
        public List<Pipe> pipes = new List<Pipe>();
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): CompoundStructure, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The layers of a floor or wall type, exterior (top) first.</summary>
    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> layers;
        internal CompoundStructure(List<CompoundStructureLayer> layers) { this.layers = layers; }
        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();
        public double GetWidth() => layers.Sum(l => l.Width);
        public int LayerCount => layers.Count;
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB): GeometryInstance, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The geometry of a family symbol placed by an instance's transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly List<Curve> symbolCurves;

        /// <summary>Solids already in place (the box of the instance), added to the instance geometry.</summary>
        private readonly List<GeometryObject> placedSolids;

        internal GeometryInstance(List<Curve> symbolCurves, Transform transform, List<GeometryObject> placedSolids = null)
        {
            this.symbolCurves = symbolCurves;
            this.placedSolids = placedSolids ?? new List<GeometryObject>();
            Transform = transform;
        }

        public Transform Transform { get; }

        /// <summary>The symbol's geometry in the symbol's own coordinates.</summary>
        public GeometryElement GetSymbolGeometry() => new GeometryElement(symbolCurves);

        /// <summary>The symbol's geometry placed where the instance is, each curve keeping its line style, then the instance's box.</summary>
        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbolCurves.Select(c =>
        {
            var placed = c.CreateTransformed(Transform);
            placed.GraphicsStyleId = c.GraphicsStyleId;
            return (GeometryObject)placed;
        }).Concat(placedSolids));
    }
}


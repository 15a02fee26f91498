// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            Place(location, symbol, ElementId.InvalidElementId, ElementId.InvalidElementId);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(location, symbol, level.Id, ElementId.InvalidElementId);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) =>
            Place(location, symbol, level.Id, host.Id);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType) =>
            Place(location, symbol, host.LevelId, host.Id);

        private FamilyInstance Place(XYZ location, FamilySymbol symbol, ElementId levelId, ElementId hostId)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            var instance = new FamilyInstance();
            instance.Location = new LocationPoint(instance, location, 0);
            instance.TypeId = symbol.Id;
            instance.CategoryValue = symbol.Family?.CategoryValue ?? symbol.CategoryValue;
            instance.Name = symbol.Name;
            instance.HostId = hostId;
            instance.MakeConnectors(symbol.ConnectorDefinitions);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }
    

        /// <summary>Draws a model line or arc on the sketch plane (at the plane's height, on its level).</summary>
        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            ModelCurve element = curve is Arc ? (ModelCurve)new ModelArc() : new ModelLine();
            var z = sketchPlane.GetPlane().Origin.Z;
            var onPlane = curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));
            element.Location = new LocationCurve(element, onPlane);
            element.LevelId = sketchPlane.LevelId;
            return document.AddElement(element);
        }
    }
}

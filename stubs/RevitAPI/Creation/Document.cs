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
            instance.AddInstanceParameters(symbol.InstanceParameterDefinitions);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }

        /// <summary>Places a family type in a view (an annotation or detail family): the instance belongs to the view.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            var category = symbol.Family?.CategoryValue ?? symbol.CategoryValue;
            var instance = category == BuiltInCategory.OST_GenericAnnotation ? new AnnotationSymbol() : new FamilyInstance();
            instance.Location = new LocationPoint(instance, origin, 0);
            instance.TypeId = symbol.Id;
            instance.CategoryValue = category;
            instance.Name = symbol.Name;
            instance.OwnerViewId = specView.Id;
            instance.MakeConnectors(symbol.ConnectorDefinitions);
            instance.AddInstanceParameters(symbol.InstanceParameterDefinitions);
            document.AddElement(instance);
            return instance;
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var curve = geometryCurve is Line ? new DetailLine() : new DetailCurve();
            curve.Location = new LocationCurve(curve, geometryCurve);
            curve.OwnerViewId = view.Id;
            document.AddElement(curve);
            return curve;
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references)
        {
            if (references.Size < 2) throw new Exceptions.ArgumentException("A dimension needs two references at least.");
            var dimension = new Dimension();
            dimension.Location = new LocationCurve(dimension, line);
            dimension.OwnerViewId = view.Id;
            dimension.TypeId = new FilteredElementCollector(document).OfClass(typeof(DimensionType)).FirstElementId();
            document.AddElement(dimension);
            dimension.Measure(line, references);
            return dimension;
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
        {
            var dimension = NewDimension(view, line, references);
            if (dimensionType != null) dimension.TypeId = dimensionType.Id;
            return dimension;
        }

        /// <summary>Groups elements under a new group type named "组 n".</summary>
        public Group NewGroup(System.Collections.Generic.ICollection<ElementId> elementIds)
        {
            var type = new GroupType();
            type.Name = "组 " + (new FilteredElementCollector(document).OfClass(typeof(GroupType)).GetElementCount() + 1);
            document.AddElement(type);
            var group = new Group();
            group.TypeId = type.Id;
            group.members = new System.Collections.Generic.List<ElementId>(elementIds);
            document.AddElement(group);
            group.Name = type.Name;
            return group;
        }
    }
}

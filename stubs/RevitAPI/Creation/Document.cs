// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using System.Linq;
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

        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) => NewFitting("弯头", connector1, connector2);

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) => NewFitting("三通", connector1, connector2, connector3);

        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting("四通", connector1, connector2, connector3, connector4);

        /// <summary>
        /// A fitting joining the connectors, placed where the first one is. Its type stands for the
        /// pipe's routing preferences: the pipe-fitting type whose family has as many connectors and
        /// whose name holds the kind (弯头, 三通, 四通), else any with as many connectors. Its
        /// connectors are joined to the given ones in order; it fails, as Revit does, when the
        /// model has no such type.
        /// </summary>
        private FamilyInstance NewFitting(string kind, params Connector[] ends)
        {
            var symbols = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(s => (s.Family?.CategoryValue ?? s.CategoryValue) == BuiltInCategory.OST_PipeFitting && s.ConnectorDefinitions.Count == ends.Length).ToList();
            var symbol = symbols.FirstOrDefault(s => s.FamilyName.Contains(kind)) ?? symbols.FirstOrDefault()
                ?? throw new Exceptions.InvalidOperationException("failed to insert " + kind + ": no pipe fitting type with " + ends.Length + " connectors.");
            if (!symbol.IsActive) symbol.Activate();
            var fitting = Place(ends[0].Origin, symbol, ends[0].Owner.LevelId, ElementId.InvalidElementId);
            var own = fitting.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
            for (var i = 0; i < ends.Length; i++)
            {
                foreach (Connector other in ends[i].AllRefs) ends[i].DisconnectFrom(other);
                own[i].ConnectTo(ends[i]);
            }
            return fitting;
        }

        public Autodesk.Revit.DB.Plumbing.FlexPipe NewFlexPipe(System.Collections.Generic.IList<XYZ> points, Autodesk.Revit.DB.Plumbing.FlexPipeType flexPipeType) =>
            Autodesk.Revit.DB.Plumbing.FlexPipe.Create(document, points, flexPipeType);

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
            instance.AddStoredParameters(symbol.InstanceParameters);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }
    }
}

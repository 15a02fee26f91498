// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using Autodesk.Revit.DB;
using System.Linq;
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
            if (symbol.InstanceParameters != null) instance.AddStoredParameters(symbol.InstanceParameters);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }

        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) => NewFitting("弯头", connector1, connector2);

        /// <summary>connector1 and connector2 are the run, connector3 the branch.</summary>
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) => NewFitting("三通", connector1, connector2, connector3);

        /// <summary>
        /// A pipe fitting of the loaded fitting family whose name holds the kind (弯头, 三通), placed where
        /// the first and last connectors' runs meet. The pipe ends are brought to that point, and the
        /// fitting gets one connector per end, joined to it.
        /// </summary>
        private FamilyInstance NewFitting(string kind, params Connector[] ends)
        {
            var symbol = document.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.CategoryValue == BuiltInCategory.OST_PipeFitting && (s.FamilyName + s.Name).Contains(kind))
                ?? throw new Exceptions.InvalidOperationException("No " + kind + " fitting is loaded for the pipe type.");
            var at = Meet(ends[0], ends[ends.Length - 1]);
            // Ends joined straight to each other are parted: the fitting goes between them.
            foreach (var a in ends) foreach (var b in ends) if (a != b && a.IsConnectedTo(b)) a.DisconnectFrom(b);
            foreach (var end in ends)
                if (end.Owner is MEPCurve pipe && !end.Origin.IsAlmostEqualTo(at))
                {
                    var line = (LocationCurve)pipe.Location;
                    line.Curve = end.Id == 0 ? Line.CreateBound(at, line.Curve.GetEndPoint(1)) : Line.CreateBound(line.Curve.GetEndPoint(0), at);
                }
            var definitions = new Newtonsoft.Json.Linq.JArray(ends.Select(e => new Newtonsoft.Json.Linq.JObject
            {
                ["origin"] = ModelJson.Write(XYZ.Zero), ["direction"] = ModelJson.Write(e.CoordinateSystem.BasisZ.Negate()), ["radius"] = e.Radius
            }));
            var fitting = new FamilyInstance();
            fitting.Location = new LocationPoint(fitting, at, 0);
            fitting.TypeId = symbol.Id;
            fitting.CategoryValue = BuiltInCategory.OST_PipeFitting;
            fitting.Name = symbol.Name;
            fitting.MakeConnectors(definitions);
            document.AddElement(fitting);
            fitting.LevelId = ends[0].Owner.LevelId;
            for (int i = 0; i < ends.Length; i++) fitting.MEPModel.ConnectorManager.Lookup(i).ConnectTo(ends[i]);
            return fitting;
        }

        /// <summary>The point of the first connector's run nearest the second's (their crossing when they cross).</summary>
        private static XYZ Meet(Connector a, Connector b)
        {
            XYZ p = a.Origin, u = a.CoordinateSystem.BasisZ, q = b.Origin, v = b.CoordinateSystem.BasisZ;
            double uv = u.DotProduct(v), d = 1 - uv * uv;
            if (d < 1e-9) return (p + q) / 2;
            var w = p - q;
            var s = (uv * v.DotProduct(w) - u.DotProduct(w)) / d;
            return p + u * s;
        }

        /// <summary>A group of the elements.</summary>
        public Group NewGroup(System.Collections.Generic.ICollection<ElementId> elementIds)
        {
            var group = new Group();
            group.MemberIds.AddRange(elementIds);
            return document.AddElement(group);
        }

        /// <summary>A hose of the type from the first connector's place to the second's, sized to the first; its ends are left unconnected.</summary>
        public DB.Plumbing.FlexPipe NewFlexPipe(Connector connector1, Connector connector2, DB.Plumbing.FlexPipeType pipeType)
        {
            var hose = new DB.Plumbing.FlexPipe { TypeId = pipeType?.Id ?? ElementId.InvalidElementId };
            hose.Location = new LocationCurve(hose, Line.CreateBound(connector1.Origin, connector2.Origin));
            document.AddElement(hose);
            hose.LevelId = connector1.Owner.LevelId;
            if (connector1.Owner is MEPCurve pipe) hose.SystemTypeId = pipe.SystemTypeId;
            hose.Diameter = connector1.Radius * 2;
            return hose;
        }

        /// <summary>connector1 and connector2 are one run, connector3 and connector4 the other.</summary>
        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting("四通", connector1, connector2, connector3, connector4);
    }
}

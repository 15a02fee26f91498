// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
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
            symbol.AddInstanceParameters(instance);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }

        /// <summary>
        /// An elbow joining two pipe ends: an instance of the document's first pipe-fitting type (one whose
        /// name holds "弯头" first), placed where the two pipes' lines meet, with one connector toward each pipe.
        /// The pipe ends are moved to that point and connected to the elbow.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            NewFitting("弯头", connector1, connector2);

        /// <summary>A detail line in the view.</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var line = new DetailCurve();
            line.Location = new LocationCurve(line, geometryCurve);
            line.OwnerViewId = view.Id;
            document.AddElement(line);
            return line;
        }

        /// <summary>A tee joining three pipe ends (the first two the run, the third the branch), placed like an elbow, at the run's meeting point.</summary>
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            NewFitting("三通", connector1, connector2, connector3);

        /// <summary>A cross joining four pipe ends (the first two one run, the last two the other), placed like a tee.</summary>
        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting("四通", connector1, connector2, connector3, connector4);

        private FamilyInstance NewFitting(string name, params Connector[] ends)
        {
            var symbols = document.Elements.OfType<FamilySymbol>().Where(s => s.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting).ToList();
            var symbol = symbols.FirstOrDefault(s => (s.Name + s.FamilyName).Contains(name)) ?? symbols.FirstOrDefault()
                ?? throw new Exceptions.InvalidOperationException("No pipe fitting type is loaded.");
            var curves = ends.Select(c => (MEPCurve)c.Owner).ToList();
            var a = ((LocationCurve)curves[0].Location).Curve;
            var b = ((LocationCurve)curves[1].Location).Curve;
            var point = Meet(a, b) ?? ends[0].Origin;
            // Ends joined straight to each other are parted: the fitting goes between them.
            foreach (var x in ends) foreach (var y in ends) if (x != y && x.IsConnectedTo(y)) x.DisconnectFrom(y);
            var definitions = new JArray();
            foreach (var end in ends)
            {
                var curve = ((LocationCurve)end.Owner.Location).Curve;
                var far = curve.GetEndPoint(1 - end.Id);
                ((LocationCurve)end.Owner.Location).Curve = end.Id == 0 ? Line.CreateBound(point, far) : Line.CreateBound(far, point);
                definitions.Add(new JObject
                {
                    ["origin"] = new JArray(0.0, 0.0, 0.0),
                    ["direction"] = new JArray((far - point).Normalize().X, (far - point).Normalize().Y, (far - point).Normalize().Z),
                    ["radius"] = end.Radius,
                });
            }
            if (!symbol.IsActive) symbol.Activate();
            var fitting = Place(point, symbol, ends[0].Owner.LevelId, ElementId.InvalidElementId);
            fitting.MakeConnectors(definitions);
            for (int i = 0; i < ends.Length; i++) fitting.MEPModel.ConnectorManager.Lookup(i).ConnectTo(ends[i]);
            return fitting;
        }

        /// <summary>Where the unbounded lines of two curves meet (their closest point), or null when parallel.</summary>
        private static XYZ Meet(Curve a, Curve b)
        {
            XYZ p = a.GetEndPoint(0), d = (a.GetEndPoint(1) - p).Normalize(), q = b.GetEndPoint(0), e = (b.GetEndPoint(1) - q).Normalize();
            var w = p - q;
            double bb = d.DotProduct(e), dd = d.DotProduct(w), ee = e.DotProduct(w), den = 1 - bb * bb;
            if (Math.Abs(den) < 1e-9) return null;
            var s = (bb * ee - dd) / den;
            return p + d * s;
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
    }
}

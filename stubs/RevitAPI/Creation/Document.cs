// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;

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
            instance.AddStoredParameters(symbol.InstanceParameters);
            document.AddElement(instance);
            instance.LevelId = levelId;
            return instance;
        }

        /// <summary>Draws a curve in the view (a detail curve owned by that view).</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var curve = new DetailCurve();
            curve.Location = new LocationCurve(curve, geometryCurve);
            curve.OwnerViewId = view.Id;
            return document.AddElement(curve);
        }

        /// <summary>Joins two pipe ends with an elbow (a pipe-fitting type named 弯头).</summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            Fitting("弯头", connector1, connector2);

        /// <summary>Joins three pipe ends with a tee (a pipe-fitting type named 三通); the third is the branch.</summary>
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            Fitting("三通", connector1, connector2, connector3);

        private FamilyInstance Fitting(string kind, params Connector[] ends)
        {
            var symbol = document.Elements.OfType<FamilySymbol>().FirstOrDefault(f => f.CategoryValue == BuiltInCategory.OST_PipeFitting && (f.Name.Contains(kind) || f.FamilyName.Contains(kind)))
                ?? throw new Exceptions.InvalidOperationException("No " + kind + " fitting type is loaded.");
            XYZ at = ends[0].Origin;
            var instance = new FamilyInstance();
            instance.Location = new LocationPoint(instance, at, 0);
            instance.TypeId = symbol.Id;
            instance.CategoryValue = BuiltInCategory.OST_PipeFitting;
            instance.Name = symbol.Name;
            var defs = new JArray();
            foreach (var c in ends)
                defs.Add(new JObject { ["origin"] = ModelJson.Write(c.Origin - at), ["direction"] = ModelJson.Write(c.CoordinateSystem.BasisZ.Negate()), ["radius"] = c.Radius });
            instance.MakeConnectors(defs);
            document.AddElement(instance);
            instance.LevelId = ends[0].Owner.LevelId;
            var own = instance.MEPModel.ConnectorManager;
            for (int i = 0; i < ends.Length; i++) own.Lookup(i).ConnectTo(ends[i]);
            return instance;
        }

        /// <summary>Draws room separation lines (on the sketch plane) that bound rooms placed later.</summary>
        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            var result = new ModelCurveArray();
            double z = sketchPlane.GetPlane().Origin.Z;
            foreach (Curve c in curves)
            {
                var line = new ModelCurve();
                line.Location = new LocationCurve(line, c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z))));
                line.CategoryValue = BuiltInCategory.OST_RoomSeparationLines;
                document.AddElement(line);
                line.LevelId = view.GenLevel?.Id ?? ElementId.InvalidElementId;
                result.Append(line);
            }
            return result;
        }

        /// <summary>
        /// Places a room at the point on the level, bounded by the smallest loop of the level's room
        /// separation lines and wall lines around it (no boundary when nothing encloses the point).
        /// </summary>
        public Room NewRoom(Level level, UV point)
        {
            var room = new Room();
            var edges = document.Elements.Where(e => e.LevelId == level.Id && (e is Wall || e.CategoryValue == BuiltInCategory.OST_RoomSeparationLines))
                .Where(e => e.Location is LocationCurve).Select(e => (((LocationCurve)e.Location).Curve, e.Id)).ToList();
            var loop = RoomLoops.Enclosing(edges, new XYZ(point.U, point.V, 0), level.Elevation);
            if (loop != null) room.Loops.Add(loop);
            room.Name = "房间";
            document.AddElement(room);
            room.LevelId = level.Id;
            return room;
        }
    }
}

// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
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
            symbol.AddInstanceParameters(instance);
            return instance;
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve) =>
            CurveElement.Make(document, new DetailCurve(), geometryCurve, view.Id);

        /// <summary>Room-separation lines on the plan's level; rooms placed on that level are bounded by them.</summary>
        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            var result = new ModelCurveArray();
            foreach (Curve c in curves)
            {
                var line = CurveElement.Make(document, new ModelCurve { CategoryValue = BuiltInCategory.OST_RoomSeparationLines }, c, ElementId.InvalidElementId);
                line.LevelId = view.LevelId;
                result.Append(line);
            }
            return result;
        }

        /// <summary>A room at a point of a level, bounded by the smallest loop of room-separation lines on that level around the point.</summary>
        public Room NewRoom(Level level, UV point)
        {
            var room = new Room();
            var loop = RoomLoops.Around(document, level, new XYZ(point.U, point.V, level.Elevation));
            document.AddElement(room);
            room.LevelId = level.Id;
            room.Name = "房间";
            if (loop != null) room.Loops.Add(loop);
            return room;
        }

        /// <summary>
        /// An elbow (the curve type's Elbow) where the two runs' lines meet; the runs are drawn to
        /// that point and connected to the elbow's two connectors.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            if (!(connector1.Owner is MEPCurve a) || !(connector2.Owner is MEPCurve b))
                throw new Exceptions.InvalidOperationException("An elbow joins two pipes.");
            var symbol = (document.GetElement(a.GetTypeId()) as MEPCurveType)?.Elbow
                ?? throw new Exceptions.InvalidOperationException("The pipe type has no elbow.");
            Line la = (Line)a.Curve, lb = (Line)b.Curve;
            XYZ da = la.Direction, db = lb.Direction, w = la.GetEndPoint(0) - lb.GetEndPoint(0);
            double ab = da.DotProduct(db), den = 1 - ab * ab;
            if (den < 1e-9) throw new Exceptions.InvalidOperationException("The pipes are parallel.");
            double s = (ab * db.DotProduct(w) - da.DotProduct(w)) / den, t = (db.DotProduct(w) - ab * da.DotProduct(w)) / den;
            var point = (la.GetEndPoint(0) + da * s + lb.GetEndPoint(0) + db * t) / 2;
            if (!symbol.IsActive) symbol.Activate();
            var elbow = Place(point, symbol, a.LevelId, ElementId.InvalidElementId);
            foreach (var (pipe, end) in new[] { (a, connector1.Id), (b, connector2.Id) })
            {
                var other = pipe.Curve.GetEndPoint(1 - end);
                ((LocationCurve)pipe.Location).Curve = end == 0 ? Line.CreateBound(point, other) : Line.CreateBound(other, point);
            }
            var ends = elbow.MEPModel?.ConnectorManager;
            if (ends != null && ends.Connectors.Size >= 2)
            {
                connector1.ConnectTo(ends.Lookup(0));
                connector2.ConnectTo(ends.Lookup(1));
            }
            return elbow;
        }

        /// <summary>An instance drawn in the view only (an annotation symbol for annotation families).</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            var category = symbol.Family?.CategoryValue ?? symbol.CategoryValue;
            var instance = category == BuiltInCategory.OST_GenericAnnotation ? new AnnotationSymbol() : new FamilyInstance();
            instance.Location = new LocationPoint(instance, origin, 0);
            instance.TypeId = symbol.Id;
            instance.CategoryValue = category;
            instance.Name = symbol.Name;
            instance.OwnerViewId = specView.Id;
            instance.MakeConnectors(symbol.ConnectorDefinitions);
            document.AddElement(instance);
            symbol.AddInstanceParameters(instance);
            return instance;
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType) =>
            Dimension.Make(document, view, line, references, dimensionType);
    }
}

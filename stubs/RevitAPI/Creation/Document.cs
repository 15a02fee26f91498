// Stand-in for the Revit API (Autodesk.Revit.Creation): Document, whose creation calls add elements to the in-memory model.
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using System;
using Autodesk.Revit.DB.Plumbing;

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
            // An instance hosted by a wall lies along it (its hand along the wall's line), as in Revit.
            var wallLine = (hostId == null ? null : (document.GetElement(hostId) as Wall)?.Location as LocationCurve)?.Curve as Line;
            instance.Location = new LocationPoint(instance, location, wallLine == null ? 0 : System.Math.Atan2(wallLine.Direction.Y, wallLine.Direction.X));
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

        /// <summary>Draws a curve in the view (a detail curve owned by that view; a line makes a DetailLine, as in Revit).</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var curve = geometryCurve is Line ? new DetailLine() : new DetailCurve();
            curve.Location = new LocationCurve(curve, geometryCurve);
            curve.OwnerViewId = view.Id;
            return document.AddElement(curve);
        }

        /// <summary>
        /// Joins two pipe ends with an elbow (a pipe-fitting type named 弯头). As in Revit, the elbow
        /// goes where the two pipes' lines meet and both ends are brought there (trimmed or
        /// extended); ends that already meet stay where they are. Two connectors joined to each other
        /// (a pipe drawn from the other's connector) are parted and joined through the elbow; a connector
        /// joined to a third element fails, as in Revit.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            bool Third(Connector c, Connector mate) => c.AllRefs.Cast<Connector>().Any(r => r.Owner != mate.Owner || r.Id != mate.Id);
            if (Third(connector1, connector2) || Third(connector2, connector1)) throw new Exceptions.InvalidOperationException("The elbow cannot be inserted: a connector is already connected.");
            if (connector1.IsConnectedTo(connector2)) connector1.DisconnectFrom(connector2);
            if (connector1.Owner is MEPCurve a && connector2.Owner is MEPCurve b
                && a.Location is LocationCurve la && b.Location is LocationCurve lb)
            {
                var point = Meet(la.Curve, lb.Curve);
                if (point != null)
                {
                    connector1.Origin = point;
                    connector2.Origin = point;
                }
            }
            return Fitting("弯头", connector1, connector2);
        }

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
        /// separation lines and wall lines around it, past the islands standing free inside it (no
        /// boundary when nothing encloses the point).
        /// </summary>
        public Room NewRoom(Level level, UV point)
        {
            var room = new Room();
            var edges = document.Elements.Where(e => e.LevelId == level.Id && (e is Wall || e.CategoryValue == BuiltInCategory.OST_RoomSeparationLines))
                .Where(e => e.Location is LocationCurve).Select(e => (((LocationCurve)e.Location).Curve, e.Id)).ToList();
            var loop = DB.Architecture.RoomLoops.Enclosing(edges, new XYZ(point.U, point.V, 0), level.Elevation);
            if (loop != null) room.Loops.Add(loop);
            room.Name = "房间";
            document.AddElement(room);
            room.LevelId = level.Id;
            return room;
        }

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
    

        /// <summary>Draws a model line or arc on the sketch plane (at the plane's height, on its level).</summary>
        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            ModelCurve element = curve is Arc ? new ModelArc() : new ModelLine();
            var z = sketchPlane.GetPlane().Origin.Z;
            var onPlane = curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));
            element.Location = new LocationCurve(element, onPlane);
            element.LevelId = sketchPlane.LevelId;
            return document.AddElement(element);
        }

        /// <summary>Places a family type in a view (an annotation or detail family): the instance belongs to the view.</summary>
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
            instance.AddStoredParameters(symbol.InstanceParameters);
            document.AddElement(instance);
            return instance;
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








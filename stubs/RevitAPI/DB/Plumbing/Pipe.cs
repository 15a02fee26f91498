// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): Pipe, plain, for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>
    /// Creates a pipe as a straight location line added to the document. The connector overloads
    /// take the system type from the connected curve, or else from a piping system type with a
    /// matching classification or any one, set the diameter from the connector's radius and connect
    /// the pipe's ends.
    /// </summary>
    public class Pipe : MEPCurve
    {
        protected internal Pipe() { CategoryValue = BuiltInCategory.OST_PipeCurves; }

        public PipeType PipeType
        {
            get => Document.GetElement(TypeId) as PipeType;
            set => ChangeTypeId(value.Id);
        }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            var type = document.GetElement(pipeTypeId) as PipeType ?? throw new Exceptions.ArgumentException("pipeTypeId is not a pipe type.");
            if (!(document.GetElement(systemTypeId) is PipingSystemType)) throw new Exceptions.ArgumentException("systemTypeId is not a piping system type.");
            var pipe = new Pipe { TypeId = type.Id };
            pipe.Location = new LocationCurve(pipe, Line.CreateBound(startPoint, endPoint));
            document.AddElement(pipe);
            pipe.LevelId = levelId;
            pipe.SystemTypeId = systemTypeId;
            return pipe;
        }

        /// <summary>A pipe from a connector to a point; it takes the connector's system and size and connects to it.</summary>
        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
        {
            var systemTypeId = startConnector.Owner is MEPCurve c ? c.SystemTypeId : FindSystemType(document, startConnector.PipeSystemType);
            var pipe = Create(document, systemTypeId, pipeTypeId, levelId, startConnector.Origin, endPoint);
            pipe.Diameter = startConnector.Radius * 2;
            pipe.ConnectorManager.Lookup(0).ConnectTo(startConnector);
            return pipe;
        }

        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
        {
            var pipe = Create(document, pipeTypeId, levelId, startConnector, endConnector.Origin);
            pipe.ConnectorManager.Lookup(1).ConnectTo(endConnector);
            return pipe;
        }

        private static ElementId FindSystemType(Document document, PipeSystemType kind)
        {
            PipingSystemType any = null;
            foreach (var e in document.Elements)
                if (e is PipingSystemType t) { any = any ?? t; if (t.SystemClassification == kind) return t.Id; }
            return any?.Id ?? ElementId.InvalidElementId;
        }
    }
}

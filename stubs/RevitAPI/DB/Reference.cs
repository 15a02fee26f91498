// Stand-in for the Revit API (Autodesk.Revit.DB): Reference, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A pick or a reference to an element, with the point picked on it.</summary>
    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        internal Reference(ElementId id, XYZ point) { ElementId = id; GlobalPoint = point; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;

        public string ConvertToStableRepresentation(Document document) => "stub-" + ElementId.IntegerValue;

        public static Reference ParseFromStableRepresentation(Document document, string representation) =>
            new Reference(new ElementId(int.Parse(representation.Substring(representation.IndexOf('-') + 1))), null);
    }
}

// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): RoomFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>Passes rooms.</summary>
    public class RoomFilter : ElementSlowFilter
    {
        internal override bool Test(Element e) => e is Room;
    }
}




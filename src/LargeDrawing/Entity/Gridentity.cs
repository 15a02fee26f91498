/*
 * Pairs a Revit grid with a point so both travel together as one record.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.LargeDrawing.Entity
{
    /// <summary>
    /// Grid属性的实体类
    /// </summary>
   public class Gridentity
    {
        public Grid grid { set; get; }
        public XYZ Point { set; get; }
    }
}

using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtAutodeskColor
    {
        /// <summary>The Revit colour of the kind.</summary>
        public static Color GetColor(ColorType colorType) => new Color(255, 165, 0);
    }
}



using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtAutodeskColor
    {
        /// <summary>The Revit colour of the colour type.</summary>
        public static Color GetColor(ColorType colorType)
        {
            switch (colorType)
            {
                default: return new Color(255, 0, 0);
            }
        }
    }
}

using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtAutodeskColor
    {
        public static Color GetColor(ColorType colorType)
        {
            switch (colorType)
            {
                case ColorType.Red: return new Color(255, 0, 0);
                case ColorType.Green: return new Color(0, 255, 0);
                default: return new Color(0, 0, 255);
            }
        }
    }
}

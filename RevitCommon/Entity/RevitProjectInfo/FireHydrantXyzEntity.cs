using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>Where one hydrant stands.</summary>
    public class FireHydrantXyzEntity
    {
        public XYZ XYZ { get; set; }
    }
}

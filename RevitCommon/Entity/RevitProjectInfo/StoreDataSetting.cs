using Autodesk.Revit.DB.ExtensibleStorage;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>The schema a set of ModelData is kept under: its name, documentation and access levels.</summary>
    public class StoreDataSetting
    {
        public string EntityName { get; set; }
        public string SetDocumentation { get; set; }
        public AccessLevel SetReadAccessLevel { get; set; } = AccessLevel.Public;
        public AccessLevel SetWriteAccessLevel { get; set; } = AccessLevel.Public;

        public string SetVendorId { get; set; }
    }
}



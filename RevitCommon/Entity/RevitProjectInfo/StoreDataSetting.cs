using Autodesk.Revit.DB.ExtensibleStorage;

namespace ObnoRex.RevitCommon.Entity.RevitProjectInfo
{
    /// <summary>How JtExtensibleStorage makes the schema values are kept under: its name, documentation and access.</summary>
    public class StoreDataSetting
    {
        public string EntityName { get; set; }
        public string SetDocumentation { get; set; }
        public AccessLevel SetReadAccessLevel { get; set; } = AccessLevel.Public;
        public AccessLevel SetWriteAccessLevel { get; set; } = AccessLevel.Public;

        public string SetVendorId { get; set; }
    }
}

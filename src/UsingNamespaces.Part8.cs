// Namespaces that the AidedMark files name in using lines without using anything from them (as in
// UsingNamespaces.cs): declared here, empty, so that those using lines compile.
namespace DesignTaskBook.Class { }
namespace DesignTaskBook.Lib { }
namespace DesignTaskBook2018.DataCore.SYCX.NeedSetting { }
namespace RWaterMonomerRevitCommon2018.AidedMark.RevitCommon.Form { }
namespace UIExtend { }

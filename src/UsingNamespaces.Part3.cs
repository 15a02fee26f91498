// Namespaces that part 3's files name in using lines but from which they use nothing (as in
// UsingNamespaces.cs): declared here, empty, so that those using lines compile.
namespace CADFactory { }
namespace DesignTaskBook { }
namespace DesignTaskBook.COM { }
namespace DesignTaskBook2018.MyData.ProgramData.数据结构 { }
namespace NetTopologySuite.Geometries { }
namespace RevitBuildingModel { }
namespace RevitCommon.TemplateTopic { }

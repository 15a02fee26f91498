// Namespaces that part 4's files (CreatePipes) name in using lines but from which they use nothing: declared here,
// empty, so that those using lines compile. None of them holds a type.
namespace log4net { }
namespace DotNetLinkNative { }
namespace DesignTaskBook { }
namespace DesignTaskBook.Common { }
namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd { }

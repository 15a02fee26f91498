// Namespaces that part 9's files name in using lines without using anything from them: declared here, empty,
// so that those using lines compile. None of them holds a type.
namespace ObnoRexEngine { }
namespace ObnoRexEngine.Core { }
namespace ObnoRexUI { }
namespace ObnoRexUI.MepCommon { }
namespace ObnoRexUI.Sprinkler { }
namespace ObnoRexUI.Sprinkler.DataModel { }
namespace ObnoRexUI.Sprinkler.UIModel { }
namespace ObnoRexUI.Sprinkler.View { }
namespace DesignTaskBook2018 { }
namespace DesignTaskBook.Models { }
namespace DesignTask.Task { }
namespace RevitApplicationCommon { }
namespace RelationFromRevit.commencement { }
namespace ObnoRex.ResidentialWaterMonomer.Entity { }
namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.Filter { }

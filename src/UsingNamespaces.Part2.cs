// Namespaces that part 2's files name in using lines but from which they use nothing (as in
// UsingNamespaces.cs): declared here, empty, so that those using lines compile.
namespace DesignTaskBook2018 { }
namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.form { }

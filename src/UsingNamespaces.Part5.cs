// Namespace named in a using line of CreatePipes/cmd/DrainageApplicationCmd.cs from which nothing is used (see UsingNamespaces.cs).
namespace DesignTaskBook2015.ExtensibleStorages { }

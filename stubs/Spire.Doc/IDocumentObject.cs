// Stand-in for Spire.Doc (third-party): the interface every node of the document model implements.
namespace Spire.Doc.Interface
{
    /// <summary>A node of the document model, owned by one <see cref="Spire.Doc.Document"/>.</summary>
    public interface IDocumentObject
    {
        Document Document { get; }
    }
}

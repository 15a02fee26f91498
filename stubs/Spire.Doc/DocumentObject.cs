// Stand-in for Spire.Doc (third-party): base class of the document model's nodes.
using DocumentFormat.OpenXml;
using Spire.Doc.Interface;

namespace Spire.Doc
{
    /// <summary>
    /// A node of the in-memory model. Nothing is written until <see cref="Document.SaveToFile"/>,
    /// which asks each node for its Open XML element, so nodes may change after being added.
    /// </summary>
    public abstract class DocumentObject : IDocumentObject
    {
        protected DocumentObject(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        /// <summary>Builds a fresh Open XML element for this node (w:p, w:tbl, w:r or m:oMath).</summary>
        internal abstract OpenXmlElement ToOpenXml();
    }
}

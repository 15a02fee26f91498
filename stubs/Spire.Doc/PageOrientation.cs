// Stand-in for Spire.Doc (third-party): page orientation of a section.
namespace Spire.Doc.Documents
{
    public enum PageOrientation
    {
        Portrait,
        Landscape,
    }
}

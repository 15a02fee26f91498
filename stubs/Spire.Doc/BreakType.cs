// Stand-in for Spire.Doc (third-party): kinds of break a paragraph can hold.
namespace Spire.Doc.Documents
{
    public enum BreakType
    {
        LineBreak,
        PageBreak,
        ColumnBreak,
    }
}

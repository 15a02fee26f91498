// Stand-in for Spire.Doc (third-party): the four page margins of a section, in points.
namespace Spire.Doc.Documents
{
    public class PageMargins
    {
        public float Top { get; set; } = 72f;
        public float Bottom { get; set; } = 72f;
        public float Left { get; set; } = 90f;
        public float Right { get; set; } = 90f;
    }
}

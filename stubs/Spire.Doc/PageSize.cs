// Stand-in for Spire.Doc (third-party): standard paper sizes, in points, portrait.
using System.Drawing;

namespace Spire.Doc.Documents
{
    public static class PageSize
    {
        /// <summary>A4, 210 mm by 297 mm.</summary>
        public static readonly SizeF A4 = new SizeF(595.3f, 841.9f);
    }
}

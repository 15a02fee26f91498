// Stand-in for Spire.Doc (third-party): page size, orientation and margins of a section, in points.
using System;
using System.Drawing;
using Spire.Doc.Documents;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class PageSetup
    {
        public SizeF PageSize { get; set; } = Documents.PageSize.A4;

        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public PageMargins Margins { get; } = new PageMargins();

        /// <summary>Width of the text area in points: page width, as oriented, less the side margins.</summary>
        internal float ClientWidth
        {
            get { return OrientedSize.Width - Margins.Left - Margins.Right; }
        }

        /// <summary>The page size turned to the orientation: landscape is wider than high.</summary>
        private SizeF OrientedSize
        {
            get
            {
                float large = Math.Max(PageSize.Width, PageSize.Height);
                float small = Math.Min(PageSize.Width, PageSize.Height);
                return Orientation == PageOrientation.Landscape ? new SizeF(large, small) : new SizeF(small, large);
            }
        }

        internal static int Twips(float points)
        {
            return (int)Math.Round(points * 20.0);
        }

        internal W.SectionProperties ToOpenXml()
        {
            SizeF size = OrientedSize;
            return new W.SectionProperties(
                new W.PageSize
                {
                    Width = (uint)Twips(size.Width),
                    Height = (uint)Twips(size.Height),
                    Orient = Orientation == PageOrientation.Landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait,
                },
                new W.PageMargin
                {
                    Top = Twips(Margins.Top),
                    Bottom = Twips(Margins.Bottom),
                    Left = (uint)Twips(Margins.Left),
                    Right = (uint)Twips(Margins.Right),
                    Header = 720U,
                    Footer = 720U,
                    Gutter = 0U,
                });
        }
    }
}

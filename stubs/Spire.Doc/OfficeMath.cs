// Stand-in for Spire.Doc (third-party): an equation in a paragraph, given as LaTeX and written as OMML.
using DocumentFormat.OpenXml;

namespace Spire.Doc.Fields.OMath
{
    public class OfficeMath : DocumentObject
    {
        private string latex = string.Empty;

        public OfficeMath(Document document) : base(document)
        {
        }

        /// <summary>
        /// Sets the equation from LaTeX math code. The code is checked now and converted again at
        /// save time, so it may be set before or after the equation is added to a paragraph.
        /// </summary>
        public void FromLatexMathCode(string latexMathCode)
        {
            string code = latexMathCode ?? string.Empty;
            LatexToOmml.Convert(code); // throws FormatException on code the converter cannot read
            latex = code;
        }

        internal override OpenXmlElement ToOpenXml()
        {
            return LatexToOmml.Convert(latex);
        }
    }
}

// Stand-in for Spire.Doc (third-party): a small LaTeX-to-OMML converter behind OfficeMath.FromLatexMathCode.
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using M = DocumentFormat.OpenXml.Math;

namespace Spire.Doc.Fields.OMath
{
    /// <summary>
    /// Recursive-descent reader for a subset of LaTeX math: letters, numbers and operators,
    /// groups {..}, sub- and superscripts, \frac, \sqrt (with optional [degree]),
    /// \left..\right delimiters and a table of named symbols.
    /// </summary>
    internal sealed class LatexToOmml
    {
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>
        {
            { "bullet", "\u2022" }, { "cdot", "\u22C5" }, { "times", "\u00D7" }, { "div", "\u00F7" },
            { "pm", "\u00B1" }, { "leq", "\u2264" }, { "geq", "\u2265" }, { "neq", "\u2260" },
            { "approx", "\u2248" }, { "infty", "\u221E" }, { "sum", "\u2211" }, { "Delta", "\u0394" },
            { "alpha", "\u03B1" }, { "beta", "\u03B2" }, { "gamma", "\u03B3" }, { "delta", "\u03B4" },
            { "lambda", "\u03BB" }, { "mu", "\u03BC" }, { "pi", "\u03C0" }, { "rho", "\u03C1" },
            { "sigma", "\u03C3" }, { "theta", "\u03B8" }, { "omega", "\u03C9" }, { "varphi", "\u03C6" },
            { "%", "%" }, { "{", "{" }, { "}", "}" }, { "_", "_" }, { "#", "#" }, { "&", "&" },
            { ",", "\u2009" }, { ";", "\u2005" }, { " ", " " }, { "quad", "\u2003" },
        };

        private readonly string s;
        private int pos;

        private LatexToOmml(string latex)
        {
            s = latex;
        }

        public static M.OfficeMath Convert(string latex)
        {
            var reader = new LatexToOmml(latex ?? string.Empty);
            List<OpenXmlElement> items = reader.ParseSequence(null);
            return new M.OfficeMath(items);
        }

        /// <summary>Reads items up to the closer ("}", "]" or "\right"), or to the end when closer is null.</summary>
        private List<OpenXmlElement> ParseSequence(string closer)
        {
            var items = new List<OpenXmlElement>();
            while (true)
            {
                SkipSpaces();
                if (pos >= s.Length)
                {
                    if (closer != null)
                        throw Error("missing '" + closer + "'");
                    return items;
                }
                if (closer != null && string.CompareOrdinal(s, pos, closer, 0, closer.Length) == 0)
                    return items;
                if (s[pos] == '}' || LookingAt("\\right"))
                    throw Error("unexpected '" + s[pos] + "'");
                OpenXmlElement[] atom = AttachScripts(ParseAtom());
                foreach (OpenXmlElement e in atom)
                {
                    // Neighbouring plain runs are merged into one run.
                    if (e is M.Run run && items.Count > 0 && items[items.Count - 1] is M.Run last)
                        last.GetFirstChild<M.Text>().Text += run.GetFirstChild<M.Text>().Text;
                    else
                        items.Add(e);
                }
            }
        }

        private List<OpenXmlElement> ParseAtom()
        {
            char c = s[pos];
            if (c == '{')
                return ParseGroup();
            if (c == '_' || c == '^')
                return new List<OpenXmlElement>(); // a script with no base gets an empty one
            if (c == '\\')
                return ParseCommand();
            if (char.IsDigit(c) || c == '.' && pos + 1 < s.Length && char.IsDigit(s[pos + 1]))
            {
                int start = pos;
                while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.'))
                    pos++;
                return One(Run(s.Substring(start, pos - start)));
            }
            pos++;
            return One(Run(c == '-' ? "\u2212" : c.ToString()));
        }

        private List<OpenXmlElement> ParseGroup()
        {
            pos++; // '{'
            List<OpenXmlElement> items = ParseSequence("}");
            pos++; // '}'
            return items;
        }

        /// <summary>The argument of a command or script: a {group} or a single character or command.</summary>
        private List<OpenXmlElement> ParseArgument()
        {
            SkipSpaces();
            if (pos >= s.Length)
                throw Error("missing argument");
            if (s[pos] == '{')
                return ParseGroup();
            if (s[pos] == '\\')
                return ParseCommand();
            if (s[pos] == '}' || s[pos] == '_' || s[pos] == '^')
                throw Error("missing argument");
            return One(Run(s[pos++].ToString()));
        }

        private List<OpenXmlElement> ParseCommand()
        {
            string name = ReadCommandName();
            switch (name)
            {
                case "frac":
                    List<OpenXmlElement> num = ParseArgument();
                    List<OpenXmlElement> den = ParseArgument();
                    return One(new M.Fraction(new M.Numerator(num), new M.Denominator(den)));
                case "sqrt":
                    SkipSpaces();
                    List<OpenXmlElement> degree = null;
                    if (pos < s.Length && s[pos] == '[')
                    {
                        pos++;
                        degree = ParseSequence("]");
                        pos++;
                    }
                    List<OpenXmlElement> radicand = ParseArgument();
                    var radical = new M.Radical();
                    if (degree == null)
                        radical.Append(new M.RadicalProperties(new M.HideDegree { Val = M.BooleanValues.On }));
                    radical.Append(new M.Degree(degree ?? new List<OpenXmlElement>()), new M.Base(radicand));
                    return One(radical);
                case "left":
                    string open = ReadDelimiter();
                    List<OpenXmlElement> inner = ParseSequence("\\right");
                    pos += "\\right".Length;
                    string close = ReadDelimiter();
                    return One(new M.Delimiter(
                        new M.DelimiterProperties(new M.BeginChar { Val = open }, new M.EndChar { Val = close }),
                        new M.Base(inner)));
                case "right":
                    throw Error("\\right without \\left");
                default:
                    string symbol;
                    // An unknown command is shown by its name rather than dropped.
                    return One(Run(Symbols.TryGetValue(name, out symbol) ? symbol : name));
            }
        }

        /// <summary>After '\': a run of letters, or else one character (as in \% or \{).</summary>
        private string ReadCommandName()
        {
            pos++; // '\'
            if (pos >= s.Length)
                throw Error("lone '\\'");
            int start = pos;
            while (pos < s.Length && char.IsLetter(s[pos]))
                pos++;
            if (pos == start)
                pos++;
            return s.Substring(start, pos - start);
        }

        /// <summary>The delimiter after \left or \right; "." stands for none.</summary>
        private string ReadDelimiter()
        {
            SkipSpaces();
            if (pos >= s.Length)
                throw Error("missing delimiter");
            if (s[pos] == '\\')
            {
                string name = ReadCommandName();
                if (name == "{" || name == "}" || name == "|")
                    return name;
                if (name == "langle") return "\u27E8";
                if (name == "rangle") return "\u27E9";
                throw Error("unknown delimiter \\" + name);
            }
            char c = s[pos++];
            return c == '.' ? string.Empty : c.ToString();
        }

        /// <summary>Wraps the atom in a subscript, superscript or both when _ or ^ follow it.</summary>
        private OpenXmlElement[] AttachScripts(List<OpenXmlElement> atom)
        {
            List<OpenXmlElement> sub = null, sup = null;
            while (true)
            {
                SkipSpaces();
                if (pos >= s.Length || (s[pos] != '_' && s[pos] != '^'))
                    break;
                bool isSub = s[pos++] == '_';
                if (isSub ? sub != null : sup != null)
                    throw Error("double " + (isSub ? "subscript" : "superscript"));
                if (isSub) sub = ParseArgument(); else sup = ParseArgument();
            }
            if (sub == null && sup == null)
                return atom.ToArray();
            var e = new M.Base(atom);
            if (sup == null)
                return new OpenXmlElement[] { new M.Subscript(e, new M.SubArgument(sub)) };
            if (sub == null)
                return new OpenXmlElement[] { new M.Superscript(e, new M.SuperArgument(sup)) };
            return new OpenXmlElement[] { new M.SubSuperscript(e, new M.SubArgument(sub), new M.SuperArgument(sup)) };
        }

        private void SkipSpaces()
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }

        private bool LookingAt(string text)
        {
            return string.CompareOrdinal(s, pos, text, 0, text.Length) == 0;
        }

        private static M.Run Run(string text)
        {
            return new M.Run(new M.Text(text));
        }

        private static List<OpenXmlElement> One(OpenXmlElement e)
        {
            return new List<OpenXmlElement> { e };
        }

        private FormatException Error(string message)
        {
            return new FormatException("LaTeX math code \"" + s + "\": " + message + " at position " + pos + ".");
        }
    }
}

// Stand-in for Spire.Doc (third-party): character formatting of a text run.
using Spire.Doc.Documents;

namespace Spire.Doc.Formatting
{
    public class CharacterFormat
    {
        public SubSuperScript SubSuperScript { get; set; } = SubSuperScript.None;
    }
}

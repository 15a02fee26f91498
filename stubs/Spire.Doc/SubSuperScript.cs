// Stand-in for Spire.Doc (third-party): vertical position of a text run.
namespace Spire.Doc.Documents
{
    public enum SubSuperScript
    {
        None,
        SuperScript,
        SubScript,
    }
}

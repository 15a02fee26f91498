// Stand-in for Spire.Doc (third-party): how a table sizes its columns.
namespace Spire.Doc
{
    public enum AutoFitBehaviorType
    {
        /// <summary>Columns follow their contents; the table is only as wide as needed.</summary>
        AutoFitToContents,
        /// <summary>The table spans the width between the page margins.</summary>
        AutoFitToWindow,
    }
}

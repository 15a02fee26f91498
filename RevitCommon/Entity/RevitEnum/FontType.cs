namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The fonts the add-in's text types use.</summary>
    public enum FontType
    {
        SongTi,
        FangSong,
        古典明细表字体,
    }
}

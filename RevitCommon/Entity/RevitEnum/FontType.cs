namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The fonts of the drawing text types (JtText.DFTextNode names a text type after its font).</summary>
    public enum FontType
    {
        宋体,
        Simsun,
        TextFonts,
        WinsorFont,
        HZXHJT,
        WORD,
        黄体,
        FangSong,
        Little,
        Type_chinese_fs,
        HEIGI,
        Arial,
        宋体_仿宋_GB2312,
        SongTi,        古典明细表字体,
        Chinese,
        Black_宋体
    }
}


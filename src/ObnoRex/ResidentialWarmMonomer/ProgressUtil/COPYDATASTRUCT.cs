using System;
using System.Runtime.InteropServices;

namespace ObnoRex.ResidentialWarmMonomer.ProgressUtil
{
    /// <summary>
    /// The data a WM_COPYDATA message carries to the progress program: a tag saying what the text
    /// is (dwData), the byte count of the text with its terminating zero (cbData) and the text,
    /// sent in the system ANSI code page (lpData).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}

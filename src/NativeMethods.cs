/*
 * Declares the Win32 calls and constants used to get shell icons, free GDI handles and icons, and
 * send window messages, plus a helper that packs an LPARAM. When SHGetFileInfo is called with
 * SHGFI_ICON, it puts an icon handle in SHFILEINFO.hIcon, and the caller must free it with
 * DestroyIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalmeVik
{
    /// <summary>
    /// The Win32 calls that the image helpers and the ribbon's repaint use.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// For WM_SIZE, the low word of lParam is the width and the high word is the height, which
        /// is the order MakeLParam uses.
        /// </summary>
        public const int WM_SIZE = 0x0005;
        public const uint SHGFI_ICON = 0x000000100;
        /// <summary>
        /// This flag is zero, so it sets no bits: a large icon is returned unless SHGFI_SMALLICON
        /// is also passed.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x000000000;
        public const uint SHGFI_SMALLICON = 0x000000001;

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Packs two 16-bit values into an LPARAM, the low word first.
        /// </summary>
        public static IntPtr MakeLParam(int aLow, int aHigh)
        {
            // Example: MakeLParam(800, 600) gives (600 << 16) | 800 = 0x02580320.
            return (IntPtr)((aHigh << 16) | (aLow & 0xFFFF));
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// The fixed buffer sizes keep the struct in the layout that SHGetFileInfo expects.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}

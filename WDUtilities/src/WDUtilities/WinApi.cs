/*
 * Declares shell32's SHGetFileInfo with its SHFILEINFO result, plus user32's DestroyIcon. Together
 * they let callers fetch a file's icon and release its handle afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace WDUtilities
{
    /// <summary>
    /// Shell and user32 declarations that WindowHelper does not already hold.
    /// </summary>
    public static class WinApi
    {
        public const uint SHGFI_ICON = 0x000000100;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// With SHGFI_ICON the call fills hIcon, and cbFileInfo should be the marshalled size of
        /// SHFILEINFO.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Call this on each hIcon returned above once the icon is no longer used.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}

/*
 * Holds a file's icon handle, icon index, attributes, display name and type name, the two strings
 * being fixed ANSI buffers of 260 and 80 characters stored inline in the structure.
 */
using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi.Structs
{
    /// <summary>
    /// File information filled in by SHGetFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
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
}

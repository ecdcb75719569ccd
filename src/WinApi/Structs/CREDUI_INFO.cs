using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi.Structs
{
    /// <summary>
    /// Customizes the credential prompt; cbSize must hold the structure's size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CREDUI_INFO
    {
        public int cbSize;
        public IntPtr hwndParent;
        public string pszMessageText;
        public string pszCaptionText;
        public IntPtr hbmBanner;
    }
}

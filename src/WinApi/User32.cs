using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for user 32 API.
    /// </summary>
    public static class User32
    {
        /// <summary>
        ///     Destroys an icon and frees any memory the icon occupied.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}

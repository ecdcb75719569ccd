using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for gdi 32 API.
    /// </summary>
    public static class Gdi32
    {
        /// <summary>
        ///     Deletes a GDI object and frees all system resources associated with it.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}

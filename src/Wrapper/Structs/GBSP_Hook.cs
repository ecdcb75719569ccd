using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    /// <summary>
    /// The two printf-style callbacks handed to GBSP_Init.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GBSP_Hook
    {
        public IntPtr Error;
        public IntPtr Printf;
    }
}

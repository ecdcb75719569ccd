/*
 * Matches the native table field by field in sequence, so moving or dropping a field shifts every
 * pointer after it; each pointer must become a delegate before it can be called.
 */
using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    /// <summary>
    /// The function table GBSP_Init returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GBSP_FuncHook
    {
        public int VersionMajor;
        public int VersionMinor;
        public IntPtr GBSP_CreateBSP;
        public IntPtr GBSP_SaveGBSPFile;
        public IntPtr GBSP_FreeBSP;
        public IntPtr GBSP_VisGBSPFile;
        public IntPtr GBSP_LightGBSPFile;
        public IntPtr GBSP_Cancel;
        public IntPtr GBSP_UpdateEntities;
    }
}

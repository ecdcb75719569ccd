/*
 * Three 32-bit floats in sequence, matching the native vector layout.
 */
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    [StructLayout(LayoutKind.Sequential)]
    public struct geVec3d
    {
        public float X;
        public float Y;
        public float Z;
    }
}

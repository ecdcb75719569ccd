using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    /// <summary>
    /// Parameters of the light stage; the native booleans are 32-bit ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class LightParms
    {
        public int Verbose;
        public int ExtraSamples;
        public float LightScale;
        public int Radiosity;
        public int NumBounce;
        public float PatchSize;
        public int FastPatch;
        public float ReflectiveScale;
        public geVec3d MinLight;
    }
}

using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    /// <summary>
    /// Parameters of the BSP stage; the native booleans are 32-bit ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class BspParms
    {
        public int Verbose;
        public int EntityVerbose;
    }
}

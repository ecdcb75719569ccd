using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Wrapper.Structs
{
    /// <summary>
    /// Parameters of the visibility stage; the native booleans are 32-bit ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VisParms
    {
        public int Verbose;
        public int FullVis;
        public int SortPortals;
    }
}

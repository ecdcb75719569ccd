using System;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.Marshalling
{
    public static class ObjectHelper
    {
        public static IntPtr GetPointer(this object @object)
        {
            try
            {
                GCHandle handle = GCHandle.Alloc(@object, GCHandleType.Pinned);
                IntPtr result = handle.AddrOfPinnedObject();
                // The handle is not freed: the object stays pinned for the life of the process, so
                // the address stays valid while native code uses it.
                return result;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }
}

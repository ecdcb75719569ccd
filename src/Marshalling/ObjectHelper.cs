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
                // Once the handle is freed the object can move again, so the address returned may
                // already be out of date.
                handle.Free();
                return result;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }
}

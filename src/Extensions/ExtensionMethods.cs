using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.Extensions
{
    /// <summary>
    /// Small extension methods shared by the interop helpers.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The file the assembly was loaded from, as a compiler reference expects it.
        /// </summary>
        public static string AssemblyPath(this Assembly assembly)
        {
            return assembly.Location;
        }

        /// <summary>
        /// Copies length bytes from startIndex; throws when the data is too short.
        /// </summary>
        public static byte[] ExtractBytes(this byte[] data, long startIndex, long length)
        {
            var result = new byte[length];
            Array.Copy(data, startIndex, result, 0, length);
            return result;
        }

        public static void Clear<T>(this ConcurrentBag<T> bag)
        {
            T item;
            while (bag.TryTake(out item))
            {
            }
        }

        /// <summary>
        /// The pointer-sized value's bytes in the machine's byte order.
        /// </summary>
        public static byte[] ToBytes(this IntPtr intPtr)
        {
            return IntPtr.Size == 4 ? BitConverter.GetBytes(intPtr.ToInt32()) : BitConverter.GetBytes(intPtr.ToInt64());
        }

        /// <summary>
        /// Copies the native memory the pointer points at into a new T.
        /// </summary>
        public static T ToStruct<T>(this IntPtr intPtr)
        {
            return (T)Marshal.PtrToStructure(intPtr, typeof(T));
        }
    }
}

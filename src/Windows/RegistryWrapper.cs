/*
 * Reads, writes and deletes named values under keys of the current user's Software\Classes, with
 * paths given as backslash-separated subkey names. Each method walks the path one segment at a
 * time from the key GetRoot returns, closing each parent once its child is open. It acts on the
 * value only at the last segment.
 */
using System;
using Microsoft.Win32;

namespace taltaTro.Hurricane.InterOp.Windows
{
    internal class RegistryWrapper
    {
        /// <summary>
        /// Returns null when any segment is missing. Otherwise it returns the raw stored value, so
        /// an expandable string comes back with its %VARIABLES% unexpanded.
        /// </summary>
        public object Read(string path, string valueName)
        {
            var root = GetRoot();
            var names = path.Split('\\');

            if (names == null || names.Length == 0)
            {
                return null;
            }

            for (var index = 0; index < names.Length; index++)
            {
                var parent = root;
                root = root.OpenSubKey(names[index]);
                parent.Close();

                if (root == null)
                {
                    return null;
                }

                if (index == names.Length - 1)
                {
                    using (root)
                        return root.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates any missing key along the path. Strings are stored as strings, Guids in braced
        /// form, and uint or enum values as described below; any other type writes nothing.
        /// </summary>
        public void Write(string path, string valueName, object value)
        {
            var root = GetRoot();
            var previousRoot = root;
            var names = path.Split('\\');

            if (names == null || names.Length == 0)
            {
                return;
            }

            for (var index = 0; index < names.Length; index++)
            {
                root = root.OpenSubKey(names[index], true);

                if (root == null)
                {
                    root = previousRoot.CreateSubKey(names[index]);
                }

                if (index == names.Length - 1)
                {
                    if (value is string)
                    {
                        root.SetValue(valueName, value.ToString());
                    }
                    else if (value is UInt32 || value.GetType().IsEnum)
                    {

                        // A new uint or enum value is stored as a DWORD. An existing value keeps
                        // its stored kind, and a kind other than DWORD, binary or string is left
                        // unchanged.
                        var existing = root.GetValue(valueName, null);
                        if (existing == null)
                        {
                            root.SetValue(valueName, value, RegistryValueKind.DWord);
                        }
                        else
                        {
                            var kind = root.GetValueKind(valueName);
                            if (kind == RegistryValueKind.DWord)
                            {
                                root.SetValue(valueName, value, RegistryValueKind.DWord);
                            }
                            else if (kind == RegistryValueKind.Binary)
                            {
                                // Stored as four bytes, lowest first: 0x12345678 becomes 78 56 34
                                // 12.
                                UInt32 val = Convert.ToUInt32(value);
                                byte[] bytearray = new byte[4];
                                bytearray[0] = (byte)(val & 0xFF);
                                bytearray[1] = (byte)((val & 0xFF00) >> 8);
                                bytearray[2] = (byte)((val & 0xFF0000) >> 16);
                                bytearray[3] = (byte)((val & 0xFF000000) >> 24);
                                root.SetValue(valueName, bytearray, RegistryValueKind.Binary);
                            }
                            else if (kind == RegistryValueKind.String)
                            {
                                // Stored as "x" plus eight uppercase hex digits, so 255 becomes
                                // x000000FF.
                                root.SetValue(valueName, "x" + Convert.ToUInt32(value).ToString("X8"));
                            }
                        }

                    }
                    else if (value is Guid)
                    {
                        root.SetValue(valueName, ((Guid)value).ToString("B"));
                    }
                }

                // Each opened or created key becomes the parent for the next path segment; the
                // parent before it is no longer needed.
                previousRoot.Close();
                previousRoot = root;
            }

            if (root != null)
            {
                root.Close();
            }
        }

        /// <summary>
        /// Returns silently when a segment is missing. Passing false to DeleteValue means an absent
        /// value is not an error either.
        /// </summary>
        public void Delete(string path, string valueName)
        {
            var root = GetRoot();
            var names = path.Split('\\');

            if (names == null || names.Length == 0)
            {
                return;
            }

            for (var index = 0; index < names.Length; index++)
            {
                var parent = root;
                root = root.OpenSubKey(names[index], true);
                parent.Close();

                if (root == null)
                {
                    return;
                }

                if (index == names.Length - 1)
                {
                    root.DeleteValue(valueName, false);
                    root.Close();
                }
            }
        }

        /// <summary>
        /// The Software key is disposed once Classes is open. The caller owns the returned writable
        /// key and must close it, which the walks above do as they move past it.
        /// </summary>
        public static RegistryKey GetRoot()
        {
            using (var software = Registry.CurrentUser.OpenSubKey("Software", true))
                return software.OpenSubKey("Classes", true);
        }
    }

}

using Microsoft.Win32;

namespace taltaTro.Hurricane.InterOp.Windows
{
    /// <summary>
    /// Provides methods to create, update and delete explorer context menu entries.
    /// </summary>
    public static class ExplorerContextMenuEntry
    {
        /// <summary>
        /// Creates a new explorer context menu entry.
        /// </summary>
        /// <param name="fileExtension">The file extension (for example '.bsp').</param>
        /// <param name="menuEntryName">The reference name (non visible).</param>
        /// <param name="menuDescription">The menu description.</param>
        /// <param name="menuCommand">The menu command to execute by clicking the manu entry.</param>
        public static bool Create(string fileExtension, string menuEntryName, string menuDescription, string menuCommand)
        {
            // The extension key's default value names the file type key (for example ".bsp" maps
            // to some type name). The entry is written under HKCR\<type>\shell\<name>. Any
            // exception, including denied write access, returns false.
            try
            {
                // Open the .bsp key
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(fileExtension);
                if (key != null)
                {
                    // Open the default value
                    var defaultValue = key.GetValue("").ToString();
                    // The extension key was opened read-only, so it is closed and the type key is
                    // reopened writable.
                    key.Close();

                    // An empty type name writes nothing but still returns true.
                    if (defaultValue.Length > 0)
                    {
                        key = Registry.ClassesRoot.OpenSubKey(defaultValue, true);
                        if (key != null)
                        {
                            // Create new command shell
                            var shellSubKey = "shell\\" + menuEntryName + "\\command";
                            // CreateSubKey also creates the missing "shell" and name keys. The
                            // command key's default value is the command line Explorer runs.
                            var newSubKey = key.CreateSubKey(shellSubKey);
                            if (newSubKey != null)
                            {
                                newSubKey.SetValue("", menuCommand);
                                newSubKey.Close();

                                // Set description
                                newSubKey = key.OpenSubKey("shell\\" + menuEntryName, true);
                                if (newSubKey != null)
                                {
                                    newSubKey.SetValue("", menuDescription);
                                    newSubKey.Close();
                                }  
                            }

                            key.Close();
                        }
                    }
                }
                else
                {
                    // File extension not found
                    return false;
                }

                // True also covers a missing type key, in which case nothing was written.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the specified the file extension (for example '.bsp').
        /// </summary>
        /// <param name="fileExtension">The file extension (for example '.bsp').</param>
        public static bool Delete(string fileExtension, string menuEntryName)
        {
            try
            {
                // Open the .bsp key
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(fileExtension);
                if (key != null)
                {
                    // Open the default value
                    var defaultValue = key.GetValue("").ToString();
                    key.Close();

                    if (defaultValue != null && defaultValue.Length > 0)
                    {
                        key = Registry.ClassesRoot.OpenSubKey(defaultValue, true);
                        if (key != null)
                        {
                            var shellSubKey = @"shell\" + menuEntryName;
                            // DeleteSubKeyTree throws when the entry does not exist, so Delete
                            // returns false for an entry that was never created; the key is
                            // closed either way.
                            try
                            {
                                key.DeleteSubKeyTree(shellSubKey);
                            }
                            finally
                            {
                                key.Close();
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates an existing explorer context menu entry.
        /// </summary>
        /// <param name="fileExtension">The file extension (for example '.bsp').</param>
        /// <param name="menuEntryName">The reference name (non visible).</param>
        /// <param name="menuDescription">The menu description.</param>
        /// <param name="menuCommand">The menu command to execute by clicking the manu entry.</param>
        public static bool Update(string fileExtension, string menuEntryName, string menuDescription, string menuCommand)
        {
            // Delete's result is ignored, so a missing entry does not stop the create.
            Delete(fileExtension, menuEntryName);
            return Create(fileExtension, menuEntryName, menuDescription, menuCommand);
        }
    }
}

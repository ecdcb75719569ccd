using System;
using System.Runtime.InteropServices;
using taltaTro.Hurricane.InterOp.WinApi.Structs;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for shell 32 API.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// Shell event meaning a file type association has changed. It carries no item, so both
        /// item pointers are zero.
        /// </summary>
        private const uint SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_FLUSH = 0x1000;

        /// <summary>
        ///     Retrieves information about an object in the file system, such as a file, folder, directory, or drive root.
        /// </summary>
        /// <param name="pszPath">The Win32 path being queried.</param>
        /// <param name="dwFileAttributes">File attribute flags.</param>
        /// <param name="psfi">Shell-file info object.</param>
        /// <param name="cbSizeFileInfo">The size of the <see cref="SHFILEINFO" /> structure.</param>
        /// <param name="uFlags">Retrieval flags.</param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi,
            uint cbSizeFileInfo, uint uFlags);

        /// <summary>
        /// See MSDN docs for SHChangeNotify - https://docs.microsoft.com/en-us/windows/desktop/api/shlobj_core/nf-shlobj_core-shchangenotify
        /// We're mostly calling this to clear things out and flush the shell icon cache, when registering
        /// or unregistering the file extension and icon.
        /// </summary>
        /// <param name="wEventId">Describes the event that has occurred. Depending on the event, the uItem1 and uItem2 parameters may indicate or a value other than the 0 being passed here should be used. For a list of possible event values, see the SHCNE_XXX constants in ShlObj.h</param>
        /// <param name="uFlags">Flags that either indicate the meaning of the uItem1 and uItem2 parameters or specify which members of the PIDL union pointed to by uItem1 and uItem2 pointers are valid.</param>
        /// <param name="dwItem1">First event-dependent member of en event.</param>
        /// <param name="dwItem2">Second event-dependent member of an event.</param>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Call after changing file-class registry values so Explorer reloads associations and
        /// icons. Without it, stale icons and verbs can stay visible until the shell refreshes on
        /// its own.
        /// </summary>
        public static void NotifyOfChange()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
        }
    }
}

/*
 * Gets the shell's small or large icon for a file's extension. It creates an empty temporary file
 * with that extension and asks SHGetFileInfo for that file's icon, so only the extension of
 * fileName matters and the file itself is never opened. After SHGetFileInfo, both methods call
 * CleanUp, whether or not an icon came back, which destroys the shell's icon handle and deletes
 * the temporary file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using taltaTro.Hurricane.InterOp.WinApi;
using taltaTro.Hurricane.InterOp.WinApi.Structs;

namespace taltaTro.Hurricane.InterOp.Media
{
    // https://msdn.microsoft.com/en-us/library/5z4891s6(v=vs.110).aspx
    public static class FileIconLoader
    {

        public static Icon GetSmallIcon(string fileName)
        {
            SHFILEINFO fileInfo = new SHFILEINFO();

            // GetTempFileName creates an empty file, and the extension is appended to its name,
            // for example "tmp1A2B.tmp" plus ".mp3" gives "tmp1A2B.tmp.mp3". The first file is
            // then deleted because only the new name is used.
            var tempFile = Path.GetTempFileName();
            var newFileName = tempFile + Path.GetExtension(fileName);

            if (File.Exists(tempFile))
                File.Delete(tempFile);

            // Opening and disposing at once leaves an empty file on disk for the shell to query.
            if (!File.Exists(newFileName))
                using (File.Open(newFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)) { }

            Shell32.SHGetFileInfo(newFileName,
                0,
                ref fileInfo,
                (uint)Marshal.SizeOf(fileInfo),
                Constants.SHGFI_ICON | Constants.SHGFI_SMALLICON);

            // A zero handle means the shell gave no icon, so the caller gets null.
            if (fileInfo.hIcon == IntPtr.Zero)
            {
                CleanUp(fileInfo, newFileName);
                return null;
            }

            // The Icon returned is a copy with a handle of its own, because CleanUp releases the
            // shell's handle right after this.
            var icon = (Icon)Icon.FromHandle(fileInfo.hIcon).Clone();

            CleanUp(fileInfo, newFileName);

            return icon;
        }

        public static Icon GetIcon(string fileName)
        {
            // An empty or whitespace name is rejected, because it carries no extension to look up.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentNullException(nameof(fileName));

            SHFILEINFO fileInfo = new SHFILEINFO();

            var tempFile = Path.GetTempFileName();
            var newFileName = tempFile + Path.GetExtension(fileName);

            if (File.Exists(tempFile))
                File.Delete(tempFile);

            if (!File.Exists(newFileName))
                using (File.Open(newFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)) { }

            Shell32.SHGetFileInfo(newFileName,
                0,
                ref fileInfo,
                (uint)Marshal.SizeOf(fileInfo),
                Constants.SHGFI_ICON | Constants.SHGFI_LARGEICON);

            if (fileInfo.hIcon == IntPtr.Zero)
            {
                CleanUp(fileInfo, newFileName);
                return null;
            }

            var icon = (Icon)Icon.FromHandle(fileInfo.hIcon).Clone();
            CleanUp(fileInfo, newFileName);
            return icon;
        }

        private static void CleanUp(SHFILEINFO shinfo, string tempFile)
        {
            User32.DestroyIcon(shinfo.hIcon);

            if (File.Exists(tempFile))
                File.Delete(tempFile);
        }
    }
}

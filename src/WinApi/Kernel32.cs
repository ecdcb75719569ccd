using System.Runtime.InteropServices;

namespace taltaTro.Hurricane.InterOp.WinApi
{
    /// <summary>
    ///     P/Invoke class for kernel 32 API.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        ///     Determines whether a disk drive is removable, fixed, CD-ROM, RAM disk, or network drive.
        /// </summary>
        /// <param name="lpRootPathName">The root directory for the drive, with a trailing backslash.</param>
        /// <returns>One of the DRIVE_* values in <see cref="Constants" />.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetDriveType(string lpRootPathName);

        /// <summary>
        ///     Defines, redefines, or deletes MS-DOS device names.
        /// </summary>
        /// <param name="dwFlags">The DDD_* flags in <see cref="Constants" />.</param>
        /// <param name="lpDeviceName">The device name, for example "X:".</param>
        /// <param name="lpTargetPath">The path the device is mapped to.</param>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DefineDosDevice(int dwFlags, string lpDeviceName, string lpTargetPath);
    }
}

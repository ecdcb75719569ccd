using System.IO;

using taltaTro.Hurricane.InterOp.WinApi;

namespace taltaTro.Hurricane.InterOp.Media
{
    public class DriveMapper
    {
	    public static bool Create(char driveChar, string path)
	    {
	        return DddOperation(driveChar, path, true);
	    }

	    public static bool Delete(char driveChar, string path)
        {
            return DddOperation(driveChar, path, false);
        }

        /// <summary>
        /// The folder must exist. Creating needs a drive letter that is free; deleting needs one
        /// that is currently a fixed drive.
        /// </summary>
        private static bool DddOperation(char driveChar, string path, bool create)
        {
            // Verify if source path exists
            if (!Directory.Exists(path))
                return false;

            // The drive letter is upper-cased and given a colon; "x" becomes "X:".
            string mountPath = $"{driveChar.ToString().ToUpper()}:";

            // Verify if drive is available
            var driveType = Kernel32.GetDriveType($"{mountPath}{Path.DirectorySeparatorChar}");
            // 0 - DRIVE_UNKNOWN
            // 1 - DRIVE_NO_ROOT_DIR
            // 2 - DRIVE_REMOVABLE
            // 3 - DRIVE_FIXED
            // 4 - DRIVE_REMOTE
            // 5 - DRIVE_CDROM
            // 6 - DRIVE_RAMDISK

            if (create && (driveType != 0 && driveType != 1) || 
                (!create && driveType != 3))
                return false;

            // Create DosDevice
            int flags = 0x1;

            // Removing a mapping must give the same target path as when it was made, since the
            // removal looks for an exact match.
            if (!create)
                flags = flags | 0x2 | 0x4;


            // Example: 'x' and "C:\Data" map X: to "\??\C:\Data".
            return Kernel32.DefineDosDevice(flags, mountPath, $@"{Path.DirectorySeparatorChar}??{Path.DirectorySeparatorChar}{path}");
        }
    }
}

/*
 * Adds or removes a drive letter that points to an existing directory, using DefineDosDevice. Both
 * operations first require the directory to exist and check the drive type of the letter's root.
 */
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

        private static bool DddOperation(char driveChar, string path, bool create)
        {
            // Verify if source path exists
            if (!Directory.Exists(path))
                return false;

            // For example, 'x' becomes "X:".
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

            if (create && (driveType != Constants.DRIVE_UNKNOWN && driveType != Constants.DRIVE_NO_ROOT_DIR) || 
                (!create && driveType != Constants.DRIVE_FIXED))
                return false;

            // Create DosDevice
            int flags = Constants.DDD_RAW_TARGET_PATH;

            // Creation goes ahead only for an unused letter (unknown or no root), and removal only
            // for a letter that reports fixed. Removal matches the target exactly, so Delete needs
            // the same path that Create was given.
            if (!create)
                flags = flags | Constants.DDD_REMOVE_DEFINITION | Constants.DDD_EXACT_MATCH_ON_REMOVE;


            // With a raw target path, 'x' and "C:\Data" map "X:" to "\??\C:\Data".
            return Kernel32.DefineDosDevice(flags, mountPath, $@"{Path.DirectorySeparatorChar}??{Path.DirectorySeparatorChar}{path}");
        }
    }
}

/*
 * Returns the bytes available to the current user on the drive that holds the path, or -1 if that
 * drive is not ready.
 */
using System.IO;

public class DeviceSpaceHelper
{
    public static long GetTotalFreeSpace(string path)
    {
        string driveLetter = Path.GetPathRoot(new FileInfo(path).FullName);

        DriveInfo root = new DriveInfo(driveLetter);

        if (root.IsReady)
        {
            return root.AvailableFreeSpace;
        }

        return -1;
    }
}

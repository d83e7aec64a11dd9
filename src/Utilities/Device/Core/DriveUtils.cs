using System;
using System.Threading.Tasks;
using Mono.Unix.Native;

namespace Utilities.Device.Core
{
    /// <summary>
    /// Size and free space of the file system holding a path. The query runs with a time limit,
    /// so a hung network share or a removed drive fails the call instead of blocking the caller.
    /// </summary>
    public static class DriveUtils
    {
        public static readonly TimeSpan GetDriveInfoDefaultTimeout = TimeSpan.FromSeconds(5);

        public class DriveInformation
        {
            public long TotalSize { get; set; }
            public long AvailableFreeSpace { get; set; }
            public long TotalFreeSpace { get; set; }
        }

        public static bool GetDriveInfo(string path, out DriveInformation driveInformation, TimeSpan timeout)
        {
            driveInformation = null;
            var query = Task.Run(() =>
            {
                if (Syscall.statvfs(path, out Statvfs stat) != 0)
                {
                    return null;
                }
                long blockSize = (long)stat.f_frsize;
                return new DriveInformation
                {
                    TotalSize = (long)stat.f_blocks * blockSize,
                    AvailableFreeSpace = (long)stat.f_bavail * blockSize,
                    TotalFreeSpace = (long)stat.f_bfree * blockSize,
                };
            });
            if (!query.Wait(timeout))
            {
                return false;
            }
            driveInformation = query.Result;
            return driveInformation != null;
        }
    }
}

// Stand-in for the Win32 calls of 001's mass-storage transport (mpr.dll WNetOpenEnum/WNetEnumResource,
// kernel32 GetDiskFreeSpaceEx and QueryDosDevice), which this OS does not have.
// The Remote Desktop client's shared drives are the folders listed (';'-separated) in the setting
// HKEY_CURRENT_USER\Software\BraroLin\GalroNix\RemoteDesktopDrives; each is the share \\tsclient\<folder name>
// and is reached through its folder. Free space comes from the real file system; there are no DOS devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal static class WinApi
    {
        internal static readonly string RegKeyUser = @"HKEY_CURRENT_USER\Software\BraroLin\GalroNix";

        public static IEnumerable<NetResource> WNetResource(RESOURCE_TYPE type, NetResource? parent)
        {
            var setting = Registry.GetValue(RegKeyUser, "RemoteDesktopDrives", null) as string;
            if (type != RESOURCE_TYPE.RESOURCETYPE_DISK || parent != null || string.IsNullOrEmpty(setting))
                yield break;
            foreach (var folder in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (Directory.Exists(folder))
                    yield return new NetResource
                    {
                        dwScope = RESOURCE_SCOPE.RESOURCE_CONNECTED,
                        dwType = RESOURCE_TYPE.RESOURCETYPE_DISK,
                        dwDisplayType = RESOURCE_DISPLAYTYPE.RESOURCEDISPLAYTYPE_SHARE,
                        lpLocalName = Path.GetFullPath(folder),
                        lpRemoteName = @"\\tsclient\" + Path.GetFileName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)),
                        lpProvider = "Microsoft Terminal Services"
                    };
        }

        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
            if (!Directory.Exists(directoryName))
                return false;
            // The drive is the mount point that holds the folder: the longest root that prefixes it.
            char separator = Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(directoryName).TrimEnd(separator) + separator;
            DriveInfo drive = null;
            foreach (var d in DriveInfo.GetDrives())
                if (path.StartsWith(d.Name.TrimEnd(separator) + separator) && (drive == null || d.Name.Length > drive.Name.Length))
                    drive = d;
            if (drive == null)
                return false;
            freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
            totalNumberOfBytes = (ulong)drive.TotalSize;
            totalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
            return true;
        }

        public static int QueryDosDevice(string deviceName, StringBuilder targetPath, int max)
        {
            return 0;
        }
    }
}

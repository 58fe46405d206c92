/*
 * Implements the Android file-access base for devices that Windows exposes as file-system paths.
 * Candidates are removable, writable, non-floppy drives plus disks redirected by Remote Desktop
 * under \\tsclient\. FindDevice returns the first candidate whose app folder holds both the config
 * and database files and that the base ProbeDevice accepts. The file operations map directly onto
 * System.IO calls with full paths and ignore the device argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
	internal class AndroidMassStorageAccess : AndroidFileAccessBase
	{
		private static AndroidMassStorageAccess _instance;

		public static ITerminalAccess Instance()
		{
			if (_instance == null)
			{
				_instance = new AndroidMassStorageAccess();
			}
			return _instance;
		}

		private static class ConstsMassStorage
		{
			internal static readonly string RemoteDesktopPathPrefix = @"\\tsclient\";
		}

		protected override MassStorageDevice FindDevice()
		{
			List<String> drives = new List<string>();

			// IsReady filters out drives with no media inserted.
			foreach (DriveInfo drive in DriveInfo.GetDrives())
				if (drive.DriveType == DriveType.Removable &&
				    drive.IsReady &&
				    (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly && // HP iPAQ File Store is readonly, no need to touch it
				    !IsFloppyDrive(drive))
					drives.Add(drive.RootDirectory.FullName);

			// Adds network disk resources under \\tsclient\, using the mapped drive letter when
			// there is one and the UNC path otherwise; for example, \\tsclient\E with no local
			// name is checked as that UNC path.
			foreach (NetResource remoteDrive in WinApi.WNetResource(RESOURCE_TYPE.RESOURCETYPE_DISK, null))
				if (remoteDrive.lpRemoteName.StartsWith(ConstsMassStorage.RemoteDesktopPathPrefix, StringComparison.CurrentCultureIgnoreCase))
					drives.Add(remoteDrive.lpLocalName ?? remoteDrive.lpRemoteName);

			foreach (string disk in drives)
			{
				String appDataDirectory = Path.Combine(disk, Consts.AppSubDir);
				String configPath = Path.Combine(appDataDirectory, Consts.ConfigFileName);
				String databasePath = Path.Combine(appDataDirectory, Consts.DatabaseFileName);
				if (File.Exists(configPath) &&
					File.Exists(databasePath))
				{
					try
					{
						ulong availableMemory, total, totalFree;
						// If GetDiskFreeSpaceEx fails, the device is still considered with
						// AvailableMemory set to 0 rather than being rejected.
						if (!WinApi.GetDiskFreeSpaceEx(appDataDirectory, out availableMemory, out total, out totalFree))
							availableMemory = 0;
						MassStorageDevice device = new MassStorageDevice
						{
							StorageRoot = disk,
							AppDataDirectory = appDataDirectory,
							ConfigPath = configPath,
							DatabasePath = databasePath,
							AvailableMemory = availableMemory
						};
						// The first accepted candidate wins; an exception on one disk is logged
						// and the next disk is tried, and null means none qualified.
						if (ProbeDevice(device))
						{
							return device;
						}
					}
					catch(Exception ex)
					{
						_log.Warn("Ошибка при проверке подключенного устройства. Путь: " + disk, ex);
						continue;
					}
				}
			}
			return null;
		}

		private static Boolean IsFloppyDrive(DriveInfo drive)
		{
			StringBuilder devicePath = new StringBuilder(260); // MAX_PATH
			// QueryDosDevice takes the drive name without its trailing backslash, so "A:\" becomes
			// "A:". A resulting NT device path that starts with \Device\Floppy marks a floppy. If
			// the call fills nothing, the drive counts as not a floppy.
			WinApi.QueryDosDevice(drive.RootDirectory.FullName.TrimEnd('\\'), devicePath, devicePath.Capacity);
			return devicePath.ToString().StartsWith(@"\Device\Floppy", StringComparison.CurrentCultureIgnoreCase);
		}

		protected override void FileRename(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			File.Move(sourceFileName, destFileName);
		}

		/// <summary>
		/// File.Copy without the overwrite flag throws if the destination already exists.
		/// </summary>
		protected override void FileCopyToDevice(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			File.Copy(sourceFileName, destFileName);
		}

		protected override void FileCopyFromDevice(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			File.Copy(sourceFileName, destFileName);
		}

		protected override void FileDelete(MassStorageDevice device, String path)
		{
			File.Delete(path);
		}

		protected override Boolean FileExists(MassStorageDevice device, String path)
		{
			return File.Exists(path);
		}

		protected override byte[] FileReadAllBytes(MassStorageDevice device, String path)
		{
			return File.ReadAllBytes(path);
		}

		protected override void FileWriteAllBytes(MassStorageDevice device, String path, byte[] bytes)
		{
			File.WriteAllBytes(path, bytes);
		}

		protected override String[] GetDirectories(MassStorageDevice device, String path)
		{
			return Directory.GetDirectories(path);
		}

		protected override String[] GetFiles(MassStorageDevice device, String path)
		{
			return Directory.GetFiles(path);
		}
	}
}

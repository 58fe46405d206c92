/*
 * Implements the shared Android file-access base over ADB. A single lazily created instance points
 * the AdbManager singleton at an Adb folder beside the DLL. FindDevice returns the first connected
 * device whose storage holds both the app config and database files and that the base ProbeDevice
 * accepts. Every file operation then forwards to AdbManager with that device's token and
 * Unix-style paths.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BraroLin.Common.Adb;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
	internal class AndroidAdbAccess : AndroidFileAccessBase
	{
		private static AndroidAdbAccess _instance;

		/// <summary>
		/// Creates the instance on the first call and returns the same one afterwards, so the
		/// constructor's AdbManager setup runs once through this path.
		/// </summary>
		public static ITerminalAccess Instance()
		{
			if (_instance == null)
			{
				_instance = new AndroidAdbAccess();
			}
			return _instance;
		}

		private static class AdbConsts
		{
			internal static readonly string InternalAdbDir = Path.Combine("..", "Android", "Adb"); // from the current DLL directory 
		}

		public AndroidAdbAccess()
		{
			// Resolves the Adb folder against the directory of TSD.DllPath; for a DLL in
			// C:\App\Bin this gives C:\App\Bin\..\Android\Adb, which GetFullPath normalises to
			// C:\App\Android\Adb.
			string adbDir = Path.Combine(Path.GetDirectoryName(TSD.DllPath), AdbConsts.InternalAdbDir);
			adbDir = Path.GetFullPath(adbDir);
			// Sets the directory on the process-wide AdbManager instance, so it applies to every
			// user of that singleton.
			AdbManager.Instance.AdbDirectory = adbDir;
		}

		public override void StartListening()
		{
			base.StartListening();
			AdbManager.Instance.StartListening();
		}

		public override void StopListening()
		{
			base.StopListening();
			AdbManager.Instance.StopListening();
		}

		protected override MassStorageDevice FindDevice()
		{
			// Makes sure the ADB listener runs before devices are enumerated, even if
			// StartListening was not called.
			AdbManager.Instance.StartListening();
			foreach (DeviceToken deviceToken in AdbManager.Instance.GetConnectedDevices())
			{
				String storageRoot = AdbManager.Instance.GetStoragePath(deviceToken);
				// Joins with Unix separators because these paths live on the device, not on
				// Windows.
				String appDataDirectory = AdbManager.CombineUnixPath(storageRoot, Consts.AppSubDir);
				String configPath = AdbManager.CombineUnixPath(appDataDirectory, Consts.ConfigFileName);
				String databasePath = AdbManager.CombineUnixPath(appDataDirectory, Consts.DatabaseFileName);
				// A device lacking either file is skipped without being probed.
				if (AdbManager.Instance.FileExists(deviceToken, configPath) &&
					AdbManager.Instance.FileExists(deviceToken, databasePath))
				{
					try
					{
						UInt64 availableMemory = AdbManager.Instance.GetFreeSpace(deviceToken.DeviceId, storageRoot);
						MassStorageDevice device = new AdbDevice
						{
							StorageRoot = storageRoot,
							AppDataDirectory = appDataDirectory,
							ConfigPath = configPath,
							DatabasePath = databasePath,
							AvailableMemory = availableMemory,
							DeviceToken = deviceToken
						};
						// The first device that ProbeDevice accepts is returned, and later devices
						// are not examined; null means none qualified.
						if (ProbeDevice(device))
						{
							return device;
						}
					}
					catch (Exception ex)
					{
						// A failure on one device is logged and the loop moves on to the next one.
						_log.Warn("Ошибка при проверке подключенного устройства. Путь: " + storageRoot, ex);
						continue;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Each override below casts the device to AdbDevice, the type FindDevice creates, and
		/// passes its DeviceToken to the matching AdbManager call.
		/// </summary>
		protected override void FileRename(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			AdbManager.Instance.FileRename((device as AdbDevice).DeviceToken, sourceFileName, destFileName);
		}

		protected override void FileCopyToDevice(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			AdbManager.Instance.FileCopyToDevice((device as AdbDevice).DeviceToken, sourceFileName, destFileName);
		}

		protected override void FileCopyFromDevice(MassStorageDevice device, String sourceFileName, String destFileName)
		{
			AdbManager.Instance.FileCopyFromDevice((device as AdbDevice).DeviceToken, sourceFileName, destFileName);
		}

		protected override void FileDelete(MassStorageDevice device, String path)
		{
			AdbManager.Instance.FileDelete((device as AdbDevice).DeviceToken, path);
		}

		protected override Boolean FileExists(MassStorageDevice device, String path)
		{
			return AdbManager.Instance.FileExists((device as AdbDevice).DeviceToken, path);
		}

		protected override byte[] FileReadAllBytes(MassStorageDevice device, String path)
		{
			return AdbManager.Instance.FileReadAllBytes((device as AdbDevice).DeviceToken, path);
		}

		protected override void FileWriteAllBytes(MassStorageDevice device, String path, byte[] bytes)
		{
			AdbManager.Instance.FileWriteAllBytes((device as AdbDevice).DeviceToken, path, bytes);
		}

		protected override String[] GetDirectories(MassStorageDevice device, String path)
		{
			return AdbManager.Instance.GetDirectories((device as AdbDevice).DeviceToken, path);
		}

		protected override String[] GetFiles(MassStorageDevice device, String path)
		{
			return AdbManager.Instance.GetFiles((device as AdbDevice).DeviceToken, path);
		}

		/// <summary>
		/// Deletes a local file on a best-effort basis: a failure is only logged as a warning and
		/// is not rethrown.
		/// </summary>
		private void DeleteTempFile(String tempFileName)
		{
			try
			{
				File.Delete(tempFileName);
			}
			catch (Exception ex)
			{
				_log.Warn("Ошибка удаления временного файла", ex);
			}
		}

		private Regex _diskFreeRegexp = new Regex(@"^Filesystem\s+Size\s+Used\s+Free\s+Blksize\s+\S+\s+(\d|\.)+\w\s+(\d|\.)+\w\s+(?<free>(\d|\.)+\w)\s+(\d|\.)+\w\s*$");
	}
}

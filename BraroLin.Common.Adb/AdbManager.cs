using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using log4net;

namespace BraroLin.Common.Adb
{
	/// <summary>
	/// Класс для работы с Android-устройствами через интерфейс adb.
	/// </summary>
	public sealed class AdbManager
	{
		private static class Consts
		{
			internal static readonly string AndroidSdkRegPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Android SDK Tools";
			internal static readonly string AndroidSdkRegPathWow = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Android SDK Tools";
			internal static readonly string AndroidSdkRegValueName = "Path";
			internal static readonly string AndroidSdkAdbSubDir = @"platform-tools";
			internal static readonly string AndroidSdkVS2019PFSubDir = @"Android\android-sdk";
			internal static readonly string AdbExe = Path.DirectorySeparatorChar == '\\' ? "adb.exe" : "adb";
			internal static readonly string PointMobilePM66 = "PM66";
			internal static readonly string PointMobilePM70 = "PM70";
			internal static readonly string PointMobilePM80 = "PM80";
			internal static readonly string HoneywellEDA60K = "EDA60K";
		}

		/// <summary>
		/// Экземпляр класса.
		/// </summary>
		private static AdbManager _instance;

		/// <summary>
		/// Имя файла adb.exe.
		/// </summary>
		private string _adbPath;

		/// <summary>
		/// Заданный каталог с файлом adb.exe.
		/// </summary>
		private string _customAdbDir;

		/// <summary>
		/// Протоколирующий объект.
		/// </summary>
		private ILog _log;

		/// <summary>
		/// Возвращает экземпляр класса, реализованного по паттерну "Одиночка".
		/// </summary>
		public static AdbManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new AdbManager();
				return _instance;
			}
		}

		/// <summary>
		/// Путь к каталогу с файлом adb.exe (установка делается до начала использования adb).
		/// </summary>
		public string AdbDirectory
		{
			get { return _customAdbDir; }
			set
			{
				if (_customAdbDir != value)
				{
					// Once AdbPath has resolved adb.exe the directory is fixed. Setting the same
					// value again is still allowed.
					if (!string.IsNullOrEmpty(_adbPath))
						throw new Exception($"Adb уже используется (путь {_adbPath}). Смена пути к adb.exe невозможна.");
					_customAdbDir = value;
				}
			}
		}

		/// <summary>
		/// Путь к adb.exe, устанавливается при первом обращении к свойству.
		/// </summary>
		private string AdbPath
		{
			get
			{
				// Resolved once and cached. If FindAdb throws nothing is cached, and the next
				// access searches again.
				if (string.IsNullOrEmpty(_adbPath))
					_adbPath = FindAdb();
				return _adbPath;
			}
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		private AdbManager()
		{
			// Используется протоколирование adb-операций
			_log = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// Запускает сервер adb.
		/// </summary>
		public void StartListening()
		{
			ExecuteProgram(AdbPath, "start-server");
		}

		/// <summary>
		/// Останавливает сервер adb.
		/// </summary>
		public void StopListening()
		{
			ExecuteProgram(AdbPath, "kill-server");
		}

		/// <summary>
		/// Установливает имя файла.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="sourceFileName">Текущий путь к файлу.</param>
		/// <param name="destFileName">Новый путь к файлу, включая имя.</param>
		public void FileRename(DeviceToken device, string sourceFileName, string destFileName)
		{
			// The whole remote command is one Windows argument. adb hands it to the device shell,
			// which splits it again, so paths also need the single quotes for that shell.
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("mv " + QuoteShellArgument(sourceFileName) + " " + QuoteShellArgument(destFileName)));
		}

		/// <summary>
		/// Копирует файл на устройство.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="sourceFileName">Полный путь к файлу на ПК.</param>
		/// <param name="destFileName">Полный путь к файлу на устройстве.</param>
		public void FileCopyToDevice(DeviceToken device, string sourceFileName, string destFileName)
		{
			this.StartAdb(device.DeviceId, "push " + QuoteArgument(sourceFileName) + " " + QuoteArgument(destFileName));
		}

		/// <summary>
		/// Читает файл с устройства.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="sourceFileName">Полный путь к файлу на устройстве.</param>
		/// <param name="destFileName">Полный путь к файлу на ПК.</param>
		public void FileCopyFromDevice(DeviceToken device, string sourceFileName, string destFileName)
		{
			// Removing an earlier file first keeps a stale copy from passing as this pull's
			// result.
			if (File.Exists(destFileName))
				File.Delete(destFileName);
			try
			{
				this.StartAdb(device.DeviceId, "pull " + QuoteArgument(sourceFileName) + " " + QuoteArgument(destFileName));
			}
			catch
			{
				// On failure the partial file is removed and the original exception is rethrown. A
				// failed removal is only logged, so it never replaces the adb error.
				try
				{
					if (File.Exists(destFileName))
						File.Delete(destFileName);
				}
				catch (Exception ex)
				{
					this._log.Warn("FileCopyFromDevice: ошибка удаления недокачанного файла", ex);
				}

				throw;
			}
		}

		/// <summary>
		/// Удаляет файл на устройстве.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="path">Полный путь к файлу на устройстве.</param>
		public void FileDelete(DeviceToken device, string path)
		{
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("rm " + QuoteShellArgument(path)));
		}

		/// <summary>
		/// Проверяет существование каталога на устройстве.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="path">Полный путь к каталогу на устройстве.</param>
		public bool DirectoryExists(DeviceToken device, string path)
		{
			string output;
			// An exact "1" means a directory and any other text reads as false. A nonzero adb exit
			// throws instead.
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("if [ -d " + QuoteShellArgument(path) + " ]; then echo 1; else echo 0; fi"), out output);
			return output == "1";
		}

		/// <summary>
		/// Проверяет существование файла на устройстве.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="path">Полный путь к файлу на устройстве.</param>
		public bool FileExists(DeviceToken device, string path)
		{
			string output;
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("if [ -f " + QuoteShellArgument(path) + " ]; then echo 1; else echo 0; fi"), out output);
			return output == "1";
		}

		/// <summary>
		/// Открывает бинарный файл на устройстве для чтения, считывает все его байты в массив и закрывает файл..
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="path">Полный путь к файлу на устройстве.</param>
		public byte[] FileReadAllBytes(DeviceToken device, string path)
		{
			// GetTempFileName creates an empty file. It is removed so that a file present after
			// the pull shows the pull wrote it.
			string tempFileName = Path.GetTempFileName();
			if (File.Exists(tempFileName))
				File.Delete(tempFileName);

			// A file absent on the device returns null rather than throwing. A pull that leaves no
			// local file throws below.
			if (!this.FileExists(device, path))
				return null;

			byte[] buf = null;
			try
			{
				this.FileCopyFromDevice(device, path, tempFileName);
				if (File.Exists(tempFileName))
					buf = File.ReadAllBytes(tempFileName);
			}
			finally
			{
				this.DeleteTempFile(tempFileName);
			}
			if (buf == null)
				throw new Exception("Не удалось считать файл с устройства.");
			return buf;
		}

		/// <summary>
		/// Открывает бинарный файл на устройстве (если не существует,то создает), записивает в него все байты и закрывает файл.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="path">Полный путь к файлу на устройстве.</param>
		/// <param name="bytes">Записываемые байты.</param>
		public void FileWriteAllBytes(DeviceToken device, string path, byte[] bytes)
		{
			string tempFileName = Path.GetTempFileName();
			// This overwrites the empty file GetTempFileName created. The temp file is deleted
			// whether or not the push succeeds.
			File.WriteAllBytes(tempFileName, bytes);
			try
			{
				this.FileCopyToDevice(device, tempFileName, path);
			}
			finally
			{
				this.DeleteTempFile(tempFileName);
			}
		}

		/// <summary>
		/// Отправляет на устройство широковещательное сообщение.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="action">Действие.</param>
		/// <returns>
		/// Код результата. Если результат задан через вторую форму метода setResult(), используется ненулевой код, заданный
		/// пользователем. Возможны отрицательные значения, определенные в классе Activity.
		/// </returns>
		public IntentResult SendIntent(DeviceToken device, string action)
		{
			string output;
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("am broadcast -a " + QuoteShellArgument(action) + " "), out output);
			// Результат отправки intent виден так:
			// Broadcasting: Intent { act=android.intent.action.TIME_SET }
			// Broadcast completed: result=1, data="null", extras: not null
			IntentResult res = IntentResult.Cancelled;
			// With no "Broadcast completed" line, the result stays Cancelled. The sign is captured
			// because OK is -1. A code outside the enum is cast as is, and one beyond int range
			// throws OverflowException.
			Regex r = new Regex(@"Broadcast completed: result=(?<result>-?\d+)");
			Match m = r.Match(output);
			if (m.Success)
				res = (IntentResult)int.Parse(m.Groups["result"].Value);
			return res;
		}

		/// <summary>
		/// Создает связь портов TCP между ПК и устройством.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="localPort">Порт на ПК.</param>
		/// <param name="remotePort">Порт на устройстве.</param>
		public void ForwardPort(DeviceToken device, int localPort, int remotePort)
		{
			this.StartAdb(device.DeviceId, $"forward tcp:{localPort} tcp:{remotePort}");
		}

		/// <summary>
		/// Удаляет связь портов TCP между ПК и устройством.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="localPort">Порт на ПК.</param>
		public void ForwardRemove(DeviceToken device, int localPort)
		{
			this.StartAdb(device.DeviceId, $"forward --remove tcp:{localPort}");
		}

		/// <summary>
		/// Запускает приложение на устройстве.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="package">Имя пекета приложения.</param>
		/// <param name="activityName">Имя активности приложения.</param>
		public void StartActivity(DeviceToken device, string package, string activityName)
		{
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("am start -n " + QuoteShellArgument(package + "/" + activityName)));
		}

		/// <summary>
		/// Возвращает список подключенных готовых к работе устройств.
		/// </summary>
		public DeviceToken[] GetConnectedDevices()
		{
			List<DeviceToken> lst = new List<DeviceToken>();

			string output;
			// -l adds the product, model and device fields that the row parser requires.
			this.StartAdb("devices -l", out output);

			// Парсинг вывода для подключенных устройств:
			// Готовое к работе устройство (адрес7 - IP; адрес2 - USB):
			// 192.168.199.58:5555    device product:nhl model:ED20S device:ED20S
			// SPWCZ080I7USBC0900421 device product:EDA50K model:EDA50K device:EDA50KUS features:cmd,stat_v1,ls_v2
			// SPWCTQNAVZUSBC0900453 device product:EDA60K-G model:EDA60K device:EDA60K transport_id:3
			Regex rowParser = new Regex(@"^(?<deviceId>\S+)\s+device\s+(usb:\S+\s+)?product:(?<product>\S+)\s+model:(?<model>\S+)\s+device:(?<device>\S+)(\s+features:\S+)?(\s+transport_id:\S+)?$");
			// Rows that do not match, such as the header or devices not in the "device" state, are
			// skipped. features and transport_id are accepted only in that order. adb on Linux adds
			// usb:<port> before product: for USB devices.
			foreach (string row in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Match m = rowParser.Match(row);
				if (m.Success)
				{
					string deviceId = m.Groups["deviceId"].Value;
					// A known model costs one more adb call per device for its alternate serial.
					string model = m.Groups["model"].Value;

					// Получаем альтернативный серийный номер PointMobile!
					string altSerialNumber = this.GetAlternateSerialNumber(deviceId, model);

					// Добавляем устройство в список
					DeviceToken token = new DeviceToken(deviceId, model, altSerialNumber);
					lst.Add(token);
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Возвращает альтернативный серийный номер устройства.
		/// </summary>
		/// <param name="deviceId">Базовый идентификатор устройства.</param>
		/// <param name="model">Модель устройства.</param>
		private string GetAlternateSerialNumber(string deviceId, string model)
		{
			// Returns null for unlisted models and when the query fails. Failures are logged, not
			// thrown, so one device cannot stop the listing.
			string serialNumber = null;
			try
			{
				// PointMobile!
				// Модели: PM66, PM70, PM80.
				if (model == AdbManager.Consts.PointMobilePM66 || model == AdbManager.Consts.PointMobilePM70 || model == AdbManager.Consts.PointMobilePM80)
				{
					this.StartAdb(deviceId, $"shell getprop ro.t2m.mfg.sn", out serialNumber);
				}
				// Honeywell!
				// Модель: EDA60K.
				else if (model == AdbManager.Consts.HoneywellEDA60K)
				{
					this.StartAdb(deviceId, $"shell getprop ro.serialno", out serialNumber);
				}
			}
			catch (Exception ex)
			{
				serialNumber = null;
				this._log.Warn($"Ошибка определения альтернативного серийного номера на устройстве {deviceId} модели {model}", ex);
			}
			return serialNumber;
		}

		/// <summary>
		/// Возвращает путь к внутреннему хранилищу файлов.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		public string GetStoragePath(DeviceToken device)
		{
			string output;
			// The variable is expanded by the device shell. Empty output, meaning it is unset
			// there, throws instead of returning an empty path.
			this.StartAdb(device.DeviceId, "shell \"echo $EXTERNAL_STORAGE\"", out output);
			if (string.IsNullOrEmpty(output))
				throw new Exception("Не удалось определить путь к внутреннему хранилищу файлов на устройстве.");
			return output;
		}

		/// <summary>
		/// Возвращает свободное место на диске устройства.
		/// </summary>
		/// <param name="deviceId">Уникальный идентификатор устройства.</param>
		/// <param name="path">Путь на устройстве.</param>
		public ulong GetFreeSpace(string deviceId, string path)
		{
			// Without Multiline, ^ and $ span the whole output, so it must be the header plus
			// exactly one data row; \s+ crosses the line break. The last \w takes the final digit,
			// so a plain block size such as 4096 still matches.
			Regex rowParser = new Regex(@"^Filesystem\s+Size\s+Used\s+Free\s+Blksize\s+\S+\s+(\d|\.)+\w\s+(\d|\.)+\w\s+(?<free>(\d|\.)+\w)\s+(\d|\.)+\w\s*$");

			string output;
			this.StartAdb(deviceId, "shell " + QuoteArgument("df " + QuoteShellArgument(path)), out output);
			if (string.IsNullOrEmpty(output))
				throw new Exception($"Не удалось разрешить символьную ссылку {path}.");

			Match m = rowParser.Match(output);
			// Newer Android (toybox) prints 1K blocks: Filesystem 1K-blocks Used Available Use% Mounted on.
			// Output in any other df layout yields 0, not an exception.
			if (!m.Success)
			{
				m = Regex.Match(output, @"^Filesystem\s+1K-blocks\s+Used\s+Available\s+Use%\s+Mounted on\s+\S+\s+\d+\s+\d+\s+(?<free>\d+)\s");
				return m.Success ? ulong.Parse(m.Groups["free"].Value, CultureInfo.InvariantCulture) * 1024 : 0;
			}

			string s = m.Groups["free"].Value;
			ulong mult;
			switch (s[s.Length - 1])
			{
				case 'G': mult = 1024 * 1024 * 1024; break;
				case 'M': mult = 1024 * 1024; break;
				case 'K': mult = 1024; break;
				case 'B':
				default: mult = 1; break;
			}
			// Example: "1.5G" parses with the invariant culture as 1.5, and 1.5 × 1073741824 =
			// 1610612736 bytes. The ulong cast drops any fraction. A B or unknown suffix counts as
			// bytes.
			return (ulong)(double.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture) * mult);
		}

		/// <summary>
		/// Возвращает записи каталога устройства.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="dir">Каталог на устройстве.</param>
		public string[] GetFileEntries(DeviceToken device, string dir)
		{
			// The trailing slash lets entries be built as directory + name, e.g. "/sdcard" and
			// "a.txt" give "/sdcard/a.txt".
			string remoteDir = dir.EndsWith("/") ? dir : dir + "/";
			string output;
			// Piping through cat makes ls print one name per line, as it does whenever its output
			// is not a terminal.
			this.StartAdb(device.DeviceId, "shell " + QuoteArgument("ls -a " + QuoteShellArgument(remoteDir) + " | cat"), out output);

			List<string> lst = new List<string>();
			// The colon filter also drops any real name that contains ':'.
			foreach (string row in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// ls может вернуть строку Unable to chdir (neutrino), в этом случае имя не добавляется
				if (!string.IsNullOrEmpty(row) && !row.Contains(":") && row != "." && row != "..")
				{
					lst.Add(remoteDir + row);
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Возвращает вложенные каталоги устройства.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="dir">Каталог на устройстве.</param>
		public string[] GetDirectories(DeviceToken device, string dir)
		{
			List<string> entries = new List<string>(this.GetFileEntries(device, dir));
			// One adb call runs per entry after the listing, so N entries cost N + 1 adb
			// processes.
			return entries.FindAll(x => this.DirectoryExists(device, x)).ToArray();
		}

		/// <summary>
		/// Возвращает файлы устройства.
		/// </summary>
		/// <param name="device">Устройство, с которым необходимо работать.</param>
		/// <param name="dir">Каталог на устройстве.</param>
		public string[] GetFiles(DeviceToken device, string dir)
		{
			List<string> entries = new List<string>(this.GetFileEntries(device, dir));
			// Entries that are neither regular files nor directories appear in neither list.
			return entries.FindAll(x => this.FileExists(device, x)).ToArray();
		}

		/// <summary>
		/// Соединяет пути Unix.
		/// </summary>
		/// <param name="path1">Каталог.</param>
		/// <param name="path2">Остаток пути.</param>
		public static string CombineUnixPath(string path1, string path2)
		{
			// An absolute second part replaces the first. Example: ("/sdcard", "a") gives
			// "/sdcard/a", and ("/sdcard", "/data/x") gives "/data/x".
			if (path2.StartsWith("/") || string.IsNullOrEmpty(path1))
				return path2;
			if (!path1.EndsWith("/"))
				path1 += "/";
			return path1 + path2;
		}

		/// <summary>
		/// Заключает аргумент командной строки Windows в кавычки.
		/// </summary>
		/// <param name="value">Аргумент.</param>
		private static string QuoteArgument(string value)
		{
			// Follows the Windows argv rules. Backslashes are literal unless they precede a double
			// quote, so a run before a quote is doubled and one more escapes the quote, and a
			// trailing run is doubled before the closing quote. Example: a\"b gives "a\\\"b",
			// C:\dir\ gives "C:\dir\\". Null gives "".
			StringBuilder sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in value ?? string.Empty)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				backslashes = 0;
				sb.Append(c);
			}
			sb.Append('\\', backslashes * 2);
			return sb.Append('"').ToString();
		}

		/// <summary>
		/// Заключает аргумент команды оболочки устройства в одинарные кавычки.
		/// </summary>
		/// <param name="value">Аргумент.</param>
		private static string QuoteShellArgument(string value)
		{
			// Each embedded single quote becomes '\'', which closes the span, adds an escaped
			// quote and reopens it. Example: it's gives 'it'\''s'. The device shell sees one word
			// with no expansion.
			return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Экранирует специальные символы cmd.exe.
		/// </summary>
		/// <param name="value">Строка аргументов.</param>
		private static string EscapeCmdChars(string value)
		{
			// Each cmd.exe special character, the double quote included, gets a caret, cmd's
			// escape character, so it is not taken as redirection, piping or variable expansion.
			// Only the argument string passes through here; the executable path and redirection
			// targets are joined unescaped.
			return Regex.Replace(value ?? string.Empty, "[()%!^\"<>&|]", "^$0");
		}

		/// <summary>
		/// Удаляет временный файл, если он еще существует.
		/// </summary>
		/// <param name="tempFileName">Полный путь к временному файлу.</param>
		private void DeleteTempFile(string tempFileName)
		{
			try
			{
				if (File.Exists(tempFileName))
					File.Delete(tempFileName);
			}
			catch (Exception ex)
			{
				this._log.Warn("Ошибка удаления временного файла", ex);
			}
		}

		/// <summary>
		/// Ищет в каталоге Android SDK файл adb.exe в предварительно установленном списке.
		/// </summary>
		private string FindAdb()
		{
			// Все возможные пути к adb.exe сохраняются в этой коллекции
			List<string> lst = new List<string>();
			// Каталог "Program Files (x86)" на 64-разрядных системах
			string pf = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			// В Visual Studio 2019 разработчики добавили свраанный с ней Android SDK в подкаталог внутри каталога "Program Files"
			if (!string.IsNullOrEmpty(pf))
				lst.Add(GetAdbPathBySdkDir(Path.Combine(pf, AdbManager.Consts.AndroidSdkVS2019PFSubDir)));
			// Каталог "Program Files" (на 32-разрядных системах и на 64-разрядных — каталог для 64-разрядных подсистем)
			pf = System.Environment.GetEnvironmentVariable("ProgramFiles");
			if (!string.IsNullOrEmpty(pf))
				lst.Add(GetAdbPathBySdkDir(Path.Combine(pf, AdbManager.Consts.AndroidSdkVS2019PFSubDir)));
			// Возможные пути к adb.exe через реестр.
			lst.Add(FindInstalledAdbByRegistry(AdbManager.Consts.AndroidSdkRegPath));
			lst.Add(FindInstalledAdbByRegistry(AdbManager.Consts.AndroidSdkRegPathWow));
			// The custom directory is added last. An existing SDK adb.exe takes precedence over it
			// unless the custom copy is the one running.
			if (!string.IsNullOrEmpty(_customAdbDir))
				lst.Add(Path.GetFullPath(Path.Combine(_customAdbDir, AdbManager.Consts.AdbExe)));
			// Off Windows adb is also looked for on the PATH, after the custom directory.
			if (Path.DirectorySeparatorChar == '/')
				foreach (string dir in (System.Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
					if (dir != "")
						lst.Add(Path.Combine(dir, AdbManager.Consts.AdbExe));
			// Drops registry lookups that found nothing.
			lst.RemoveAll(x => string.IsNullOrEmpty(x));
			// Проверка существующих запущенных процессов
			try
			{
				// A running adb whose path is among the candidates wins over list order, so an
				// already running copy is reused.
				foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName("adb"))
				{
					try
					{
						// MainModule can throw for processes that may not be inspected, and the
						// empty catch skips them.
						string runningAdb = Path.GetFullPath(p.MainModule.FileName);
						// проверка путей
						if (lst.Find(x => x.Equals(runningAdb, StringComparison.CurrentCultureIgnoreCase)) != null)
						{
							this._log.Debug("Обнаружен запущенный \"" + runningAdb + "\"");
							return runningAdb;
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			// Проверка существующих файлов - так как в нужном каталоге файла adb.exe может не быть
			foreach (string p in lst)
			{
				// Otherwise the first existing candidate in list order is used, and none found
				// throws.
				if (File.Exists(p))
				{
					this._log.Debug("Обнаружен \"" + p + "\"");
					return p;
				}
			}
			throw new Exception("adb.exe не найден!");
		}

		/// <summary>
		/// Путь к файлу adb.exe через реестр.
		/// </summary>
		/// <param name="regKey">Ключ.</param>
		private string FindInstalledAdbByRegistry(string regKey)
		{
			// Путь к adb.exe
			string adbPath = null;
			// GetValue returns null for a missing key, and the as cast turns a non-string value
			// into null as well.
			string sdkDir = Registry.GetValue(regKey, AdbManager.Consts.AndroidSdkRegValueName, null) as string;
			if (!string.IsNullOrEmpty(sdkDir))
			{
				this._log.Debug("Проверка Platform SDK в каталоге \"" + sdkDir + "\" (определён по ключу реестра \"" + regKey + "\")");
				adbPath = GetAdbPathBySdkDir(sdkDir);
			}
			else
				this._log.DebugFormat("Поиск {0}: нет данных в ключе реестра \"{1}\"", AdbManager.Consts.AdbExe, regKey);
			return adbPath;
		}

		/// <summary>
		/// Путь к файлу platform-tools\adb.exe (без проверки существования файла).
		/// </summary>
		/// <param name="sdkDir">Каталог SDK.</param>
		private string GetAdbPathBySdkDir(string sdkDir)
		{
			return Path.Combine(Path.Combine(sdkDir, AdbManager.Consts.AndroidSdkAdbSubDir), AdbManager.Consts.AdbExe);
		}

		/// <summary>
		/// Отправка команды adb.exe в WinAPI.
		/// </summary>
		/// <param name="args">Аргументы.</param>
		private void StartAdb(string args)
		{
			StartAdb(null, args);
		}

		/// <summary>
		/// Отправка команды adb.exe в WinAPI.
		/// </summary>
		/// <param name="deviceId">Уникальный идентификатор устройства, к которому относится команда.</param>
		/// <param name="args">Аргументы.</param>
		private void StartAdb(string deviceId, string args)
		{
			string output;
			this.StartAdb(deviceId, args, out output);
		}

		/// <summary>
		/// Отправка команды adb.exe в WinAPI.
		/// </summary>
		/// <param name="args">Аргументы.</param>
		/// <param name="output">Выходные данные процесса.</param>
		private void StartAdb(string args, out string output)
		{
			this.StartAdb(null, args, out output);
		}

		/// <summary>
		/// Отправка команды adb.exe в WinAPI.
		/// </summary>
		/// <param name="deviceId">Устройство, с которым необходимо работать.</param>
		/// <param name="args">Аргументы.</param>
		/// <param name="output">Выходные данные процесса.</param>
		private void StartAdb(string deviceId, string args, out string output)
		{
			// -s with the quoted serial sends the command to that one device. Without an id, adb
			// needs exactly one device attached.
			if (!string.IsNullOrEmpty(deviceId))
				args = string.Format("-s {0} ", QuoteArgument(deviceId)) + args;

			int exitCode;
			string errorOutput;
			this.ExecuteProgram(this.AdbPath, args, out exitCode, out output, out errorOutput);
			// Only a nonzero exit counts as failure. The exception carries stderr text alone.
			if (exitCode != 0)
				throw new Exception("adb.exe: " + errorOutput);
		}

		/// <summary>
		/// Выполняет программу.
		/// </summary>
		/// <param name="executable">Имя модуля, который требуется выполнить.</param>
		/// <param name="arguments">Аргументы программы.</param>
		private void ExecuteProgram(string executable, string arguments)
		{
			int exitCode;
			string output, errorOutput;
			// The exit code is dropped here, so a failing start-server or kill-server does not
			// throw.
			this.ExecuteProgram(executable, arguments, out exitCode, out output, out errorOutput);
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int waitpid(int pid, out int status, int options);

		/// <summary>
		/// Выполняет программу.
		/// </summary>
		/// <param name="executable">Имя модуля, который требуется выполнить.</param>
		/// <param name="arguments">Аргументы программы.</param>
		/// <param name="exitCode">Код завершения процесса.</param>
		/// <param name="output">Выходные данные процесса.</param>
		/// <param name="errorOutput">Данные об ошибках.</param>
		private void ExecuteProgram(string executable, string arguments, out int exitCode, out string output, out string errorOutput)
		{
			this._log.DebugFormat("Запуск {0} {1}", executable, arguments);

			// Off Windows there is no cmd.exe or CreateProcess: adb is started directly, its output read
			// through pipes. Mono reaps child processes on its finalizer thread and has no thread pool
			// at shutdown, so neither is waited for: this also runs from 002's finalizer. adb writes
			// little to stderr, which is read after stdout.
			if (Path.DirectorySeparatorChar == '/')
			{
				System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(executable, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 };
				using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psi))
				{
					output = process.StandardOutput.ReadToEnd().Trim(new char[] { '\r', '\n' });
					errorOutput = process.StandardError.ReadToEnd().Trim(new char[] { '\r', '\n' });
					int status;
					if (waitpid(process.Id, out status, 0) == process.Id)
						exitCode = (status >> 8) & 0xff;
					else
					{
						process.WaitForExit();
						exitCode = process.ExitCode;
					}
				}
				this._log.DebugFormat("Код возврата: {0}", exitCode);
				return;
			}

			// Получение пути к cmd.exe
			string cmdexe = System.Environment.GetEnvironmentVariable("COMSPEC");
			if (string.IsNullOrEmpty(cmdexe))
				throw new Exception("Не задана переменная окружения COMSPEC.");
			// Временные файлы для потоков вывода
			string outFileName = Path.GetTempFileName();
			// Output goes to temp files through cmd redirection because Process2 starts the child
			// with no pipes.
			string errFileName = Path.GetTempFileName();
			// With /s, cmd.exe strips the first and last quote after /c and runs the rest as is.
			// The outer pair therefore keeps the quoted adb path and the redirections intact, e.g.
			// ""C:\sdk\adb.exe" devices -l 1>"o.tmp" 2>"e.tmp"".
			string command = string.Format("/s /c \"\"{0}\" {1} 1>\"{2}\" 2>\"{3}\"\"", executable, EscapeCmdChars(arguments), outFileName, errFileName);
			using (Process2 p = Process2.Start(cmdexe, command, true))
			{
				// ожидание завершения процесса
				while (!p.HasExited)
				{
					if (p.WaitForExit(1000))
						break;
				}
				// Вывод adb.exe в кодировке UTF-8 (cmd.exe переносит его в файлы без перекодирования)
				Encoding adbEncoding = Encoding.UTF8;
				// Only CR and LF are trimmed, so spaces and tabs stay and callers compare against
				// exact text.
				output = File.ReadAllText(outFileName, adbEncoding).Trim(new char[] { '\r', '\n' });
				errorOutput = File.ReadAllText(errFileName, adbEncoding).Trim(new char[] { '\r', '\n' });
				// Удаление временных файлов потоков
				this.DeleteTempFile(outFileName);
				this.DeleteTempFile(errFileName);
				this._log.DebugFormat("Код возврата: {0}", p.ExitCode);
				this._log.Debug("output: " + output);
				this._log.Debug("error output: " + errorOutput);
				// Read after the wait, so this is the final code and not the still-running value.
				exitCode = p.ExitCode;
			}
		}
	}
}

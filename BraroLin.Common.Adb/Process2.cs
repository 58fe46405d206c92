/*
 * Starts a Windows program with CreateProcess, optionally without a console window, and wraps the
 * returned process and thread handles. Start fills the startup and security structures, launches
 * the process and keeps the resulting ProcessInformation. HasExited, WaitForExit and ExitCode then
 * query the process handle. Dispose closes both handles, so every query must happen before it;
 * AdbManager reads ExitCode inside its using block for this reason. Handles are not inherited and
 * no standard handles are passed, so the caller captures output through redirections in the
 * command line instead.
 */
using System;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.ComponentModel;

namespace BraroLin.Common.Adb
{
	/// <summary>
	/// Процесс-потомок. Позволяет выполнять программу с указанием флага создания нового окна и
	/// при этом получать выводимый ею текст.
	/// </summary>
	class Process2 : IDisposable
	{
		/// <summary>
		/// Sequential layout matching the native PROCESS_INFORMATION; CreateProcess writes the
		/// handles and ids here, and the handles are later used for waiting, reading the exit code
		/// and closing.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class ProcessInformation
		{
			public IntPtr hProcess = IntPtr.Zero;
			public IntPtr hThread = IntPtr.Zero;
			public int dwProcessId = 0;
			public int dwThreadId = 0;
		}

		/// <summary>
		/// Start never sets any of these, so dwFlags stays 0 and the child ignores the window, size
		/// and standard-handle fields of StartupInfo.
		/// </summary>
		private enum StartFlags
		{
			STARTF_USESHOWWINDOW = 0x00000001,
			STARTF_USESIZE = 0x00000002,
			STARTF_USEPOSITION = 0x00000004,
			STARTF_USECOUNTCHARS = 0x00000008,
			STARTF_USEFILLATTRIBUTE = 0x00000010,
			STARTF_RUNFULLSCREEN = 0x00000020,
			STARTF_FORCEONFEEDBACK = 0x00000040,
			STARTF_FORCEOFFFEEDBACK = 0x00000080,
			STARTF_USESTDHANDLES = 0x00000100,
			STARTF_USEHOTKEY = 0x00000200,
			STARTF_TITLEISLINKNAME = 0x00000800,
			STARTF_TITLEISAPPID = 0x00001000,
			STARTF_PREVENTPINNING = 0x00002000
		}

		[StructLayout(LayoutKind.Sequential)]
		private class StartupInfo
		{
			public int cb;
			public IntPtr lpReserved = IntPtr.Zero;
			public IntPtr lpDesktop = IntPtr.Zero;
			public IntPtr lpTitle = IntPtr.Zero;
			public int dwX = 0;
			public int dwY = 0;
			public int dwXSize = 0;
			public int dwYSize = 0;
			public int dwXCountChars = 0;
			public int dwYCountChars = 0;
			public int dwFillAttribute = 0;
			[MarshalAs(UnmanagedType.I4)]
			public StartFlags dwFlags = 0;
			public short wShowWindow = 0;
			public short cbReserved2 = 0;
			public IntPtr lpReserved2 = IntPtr.Zero;
			public SafeFileHandle hStdInput = new SafeFileHandle(IntPtr.Zero, false);
			public SafeFileHandle hStdOutput = new SafeFileHandle(IntPtr.Zero, false);
			public SafeFileHandle hStdError = new SafeFileHandle(IntPtr.Zero, false);

			public StartupInfo()
			{
				dwY = 0;
				// cb must hold the marshalled size of the whole structure so that CreateProcess
				// accepts it; it is computed from the managed layout declared above.
				cb = Marshal.SizeOf(this);
			}

			/// <summary>
			/// The default handles wrap IntPtr.Zero, which counts as invalid, so they are skipped
			/// here. Only handles assigned later would be closed. Each closed field is then set to
			/// null, so a second call does nothing.
			/// </summary>
			public void Dispose()
			{
				if (hStdInput != null && !hStdInput.IsInvalid)
				{
					hStdInput.Close();
					hStdInput = null;
				}
				if (hStdOutput != null && !hStdOutput.IsInvalid)
				{
					hStdOutput.Close();
					hStdOutput = null;
				}
				if (hStdError != null && !hStdError.IsInvalid)
				{
					hStdError.Close();
					hStdError = null;
				}
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private class SecurityAttributes
		{
			public int nLength = 12;
			/// <summary>
			/// The wrapper holds a zero pointer that it does not own, so the process gets the
			/// default security descriptor and nothing is ever freed for it.
			/// </summary>
			public SafeLocalMemHandle lpSecurityDescriptor = new SafeLocalMemHandle(IntPtr.Zero, false);
			public bool bInheritHandle = false;
		}

		[SuppressUnmanagedCodeSecurity, HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
		private sealed class SafeLocalMemHandle : SafeHandleZeroOrMinusOneIsInvalid
		{
			[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
			internal static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
				string stringSecurityDescriptor,
				int stringSDRevision,
				out SafeLocalMemHandle pSecurityDescriptor,
				IntPtr securityDescriptorSize);

			[DllImport("kernel32.dll")]
			[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
			private static extern IntPtr LocalFree(IntPtr hMem);

			internal SafeLocalMemHandle() : base(true) { }

			[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
			internal SafeLocalMemHandle(IntPtr existingHandle, bool ownsHandle) : base(ownsHandle)
			{
				base.SetHandle(existingHandle);
			}

			/// <summary>
			/// Frees memory allocated by ConvertStringSecurityDescriptorToSecurityDescriptor.
			/// LocalFree returns null on success, so that result maps to true.
			/// </summary>
			protected override bool ReleaseHandle()
			{
				return (LocalFree(handle) == System.IntPtr.Zero);
			}
		}

		private enum CreationFlags
		{
			CREATE_NO_WINDOW = 0x08000000,
			NORMAL_PRIORITY_CLASS = 0x00000020
		}

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		private static extern bool CreateProcess(
			[MarshalAs(UnmanagedType.LPTStr)] string applicationName,
			StringBuilder commandLine,
			SecurityAttributes processAttributes,
			SecurityAttributes threadAttributes,
			bool inheritHandles,
			[MarshalAs(UnmanagedType.I4)] CreationFlags creationFlags,
			IntPtr environment,
			[MarshalAs(UnmanagedType.LPTStr)] string currentDirectory,
			StartupInfo startupInfo,
			ProcessInformation processInformation);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool GetExitCodeProcess(IntPtr hProcess, out int lpExitCode);

		[DllImport("kernel32", SetLastError = true)]
		private static extern uint WaitForSingleObject(IntPtr handle, uint dwMilliseconds);
		private const uint WAIT_TIMEOUT = 0x102;

		[DllImport("kernel32", SetLastError = true)]
		private static extern uint CloseHandle(IntPtr handle);

		/// <summary>
		/// Информация о процессе.
		/// </summary>
		private ProcessInformation _processInformation;

		/// <summary>
		/// Конструктор экземпляра класса.
		/// </summary>
		/// <param name="processInformation">Информация о процессе.</param>
		private Process2(ProcessInformation processInformation)
		{
			this._processInformation = processInformation;
		}

		/// <summary>
		/// Запуск процесса для выполнения указанной программы.
		/// </summary>
		/// <param name="executable">Путь к исполняемому файлу.</param>
		/// <param name="commandLine">Командная строка.</param>
		/// <param name="hideWindow">Признак сокрытия окна процесса.</param>
		public static Process2 Start(string executable, string commandLine, bool hideWindow)
		{
			// CreateProcess may write into the command-line buffer, so the string is passed as a
			// mutable StringBuilder.
			StringBuilder cmdBuilder = new StringBuilder(commandLine);
			ProcessInformation pi = new ProcessInformation();
			StartupInfo si = new StartupInfo();
			SecurityAttributes processSecurityAttributes = new SecurityAttributes();
			SecurityAttributes threadSecurityAttributes = new SecurityAttributes();
			CreationFlags createFlags = CreationFlags.NORMAL_PRIORITY_CLASS;
			// For example, when hideWindow is true the flags become 0x08000020, which is normal
			// priority with no console window.
			if (hideWindow)
				createFlags = createFlags | CreationFlags.CREATE_NO_WINDOW;

			// Overwrites the preset length of 12 with the actual marshalled size for the current
			// platform.
			processSecurityAttributes.nLength = Marshal.SizeOf(processSecurityAttributes);
			threadSecurityAttributes.nLength = Marshal.SizeOf(threadSecurityAttributes);
			// inheritHandles is false, so the child receives none of this process's handles. On
			// failure, the Win32 error code is turned into a Win32Exception.
			if (!CreateProcess(executable, cmdBuilder, processSecurityAttributes, threadSecurityAttributes,
				false, createFlags, IntPtr.Zero, null, si, pi))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			return new Process2(pi);
		}

		/// <summary>
		/// Признак, указывающий, что связанный процесс завершился.
		/// </summary>
		public bool HasExited
		{
			// A zero timeout only polls the process handle; it never blocks.
			get { return this.WaitForExit(0); }
		}

		/// <summary>
		/// Код завершения процесса.
		/// </summary>
		public int ExitCode
		{
			get
			{
				int exitCode;
				// While the process is still running, Windows reports STILL_ACTIVE (259) here, so
				// the value is meaningful only after WaitForExit has returned true.
				if (!GetExitCodeProcess(_processInformation.hProcess, out exitCode))
					throw new Win32Exception(Marshal.GetLastWin32Error());
				else
					return exitCode;
			}
		}

		/// <summary>
		/// Ожидает завершения процесса.
		/// </summary>
		/// <param name="timeout">Максимальное время ожидания.</param>
		public bool WaitForExit(uint timeout)
		{
			// A return of 0 means the process handle is signalled, so the process has ended.
			// WAIT_TIMEOUT means it is still running after the given number of milliseconds. Any
			// other result, such as a failed wait, becomes an exception.
			uint retVal = WaitForSingleObject(_processInformation.hProcess, timeout);
			if (retVal == 0)
				return true;
			else if (retVal == WAIT_TIMEOUT)
				return false;
			else
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// Освобождает ресурсы, связанные с текущим процессом.
		/// </summary>
		public void Dispose()
		{
			// Releases the process and thread handles. HasExited, WaitForExit and ExitCode must
			// not be called after this, because they use the closed process handle.
			CloseHandle(_processInformation.hProcess);
			CloseHandle(_processInformation.hThread);
		}
	}
}

// Stand-in for ActiveSync's rapi.dll (Remote API to a docked Windows CE device), which can't be had here.
// The "device" is this machine: device files are this machine's files, the device registry is this
// machine's registry (Mono's registry, the one the 007 client writes here). Only the members 009 calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace BraroLin.Sertify1CWin.Driver1C
{
  internal static class RAPI
  {
    [StructLayout(LayoutKind.Sequential)]
    public struct RAPIINIT
    {
      public int cbSize;
      public IntPtr heRapiInit;
      public int hrRapiInit;
    }

    public enum DesiredAccess : uint { GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000 }

    public const uint CERAPI_E_ALREADYINITIALIZED = 0x80041001;
    public const int REG_SZ = 1, REG_DWORD = 4;
    const int ERROR_FILE_NOT_FOUND = 2, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_HANDLE = 6, ERROR_SHARING_VIOLATION = 32, ERROR_MORE_DATA = 234;
    static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr)(-1);

    // The init event is signalled at once: the device is always there. WaitForSingleObjectEx of the
    // libkernel32 stand-in reports any non-null handle as signalled.
    static readonly IntPtr InitEvent = (IntPtr)1;

    static bool _initialized;
    static int _lastError;
    static int _nextHandle = 0x100;
    static readonly Dictionary<IntPtr, IDisposable> _handles = new Dictionary<IntPtr, IDisposable>();

    public static uint CeRapiInitEx(IntPtr pRapiInit)
    {
      if (_initialized)
        return CERAPI_E_ALREADYINITIALIZED;
      _initialized = true;
      var init = (RAPIINIT)Marshal.PtrToStructure(pRapiInit, typeof(RAPIINIT));
      init.heRapiInit = InitEvent;
      init.hrRapiInit = 0;
      Marshal.StructureToPtr(init, pRapiInit, false);
      return 0;
    }

    public static int CeRapiUninit()
    {
      _initialized = false;
      return 0;
    }

    public static int CeGetLastError()
    {
      return _lastError;
    }

    static IntPtr AddHandle(IDisposable obj)
    {
      lock (_handles)
      {
        var h = (IntPtr)(++_nextHandle);
        _handles[h] = obj;
        return h;
      }
    }

    static T GetHandle<T>(IntPtr h) where T : class
    {
      IDisposable obj;
      lock (_handles)
        _handles.TryGetValue(h, out obj);
      return obj as T;
    }

    static int ErrorOf(Exception x)
    {
      if (x is FileNotFoundException || x is DirectoryNotFoundException) return ERROR_FILE_NOT_FOUND;
      if (x is UnauthorizedAccessException) return ERROR_ACCESS_DENIED;
      return ERROR_SHARING_VIOLATION;
    }

    public static IntPtr CeCreateFile(string fileName, DesiredAccess access, FileShare share, IntPtr security,
      FileMode creation, int flags, IntPtr template)
    {
      var fileAccess = (access & DesiredAccess.GENERIC_WRITE) == 0 ? FileAccess.Read
        : (access & DesiredAccess.GENERIC_READ) == 0 ? FileAccess.Write : FileAccess.ReadWrite;
      try
      {
        return AddHandle(new FileStream(fileName, creation, fileAccess, share));
      }
      catch (Exception x)
      {
        _lastError = ErrorOf(x);
        return INVALID_HANDLE_VALUE;
      }
    }

    public static bool CeCloseHandle(IntPtr handle)
    {
      IDisposable obj;
      lock (_handles)
      {
        if (!_handles.TryGetValue(handle, out obj)) { _lastError = ERROR_INVALID_HANDLE; return false; }
        _handles.Remove(handle);
      }
      obj.Dispose();
      return true;
    }

    public static int CeSetFilePointer(IntPtr handle, int distance, IntPtr distanceHigh, SeekOrigin origin)
    {
      // The stub ignores distanceHigh and returns only the low 32 bits of the position. An unknown
      // handle throws NullReferenceException here, unlike rapi, which returns
      // INVALID_SET_FILE_POINTER and sets the last error.
      return (int)GetHandle<FileStream>(handle).Seek(distance, origin);
    }

    public static bool CeReadFile(IntPtr handle, byte[] buffer, int count, ref int read, IntPtr overlapped)
    {
      var fs = GetHandle<FileStream>(handle);
      if (fs == null) { _lastError = ERROR_INVALID_HANDLE; return false; }
      read = fs.Read(buffer, 0, count);
      return true;
    }

    public static bool CeWriteFile(IntPtr handle, byte[] buffer, int count, ref int written, IntPtr overlapped)
    {
      var fs = GetHandle<FileStream>(handle);
      if (fs == null) { _lastError = ERROR_INVALID_HANDLE; return false; }
      fs.Write(buffer, 0, count);
      written = count;
      return true;
    }

    public static bool CeDeleteFile(string fileName)
    {
      try { File.Delete(fileName); return true; }
      catch (Exception x) { _lastError = ErrorOf(x); return false; }
    }

    public static bool CeMoveFile(string existingFileName, string newFileName)
    {
      try { File.Move(existingFileName, newFileName); return true; }
      catch (Exception x) { _lastError = ErrorOf(x); return false; }
    }

    public static uint GetHiveUint(string hive)
    {
      switch (hive)
      {
        case "HKEY_CLASSES_ROOT": return 0x80000000;
        case "HKEY_CURRENT_USER": return 0x80000001;
        case "HKEY_LOCAL_MACHINE": return 0x80000002;
        case "HKEY_USERS": return 0x80000003;
      }
      throw new ArgumentException(hive, "hive");
    }

    public static int CeRegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, ref IntPtr result)
    {
      // The hive codes of GetHiveUint are those of RegistryHive.
      var key = RegistryKey.OpenBaseKey((RegistryHive)(int)hKey, RegistryView.Default).OpenSubKey(subKey, true);
      if (key == null)
        return ERROR_FILE_NOT_FOUND;
      result = AddHandle(key);
      return 0;
    }

    public static int CeRegQueryValueEx(IntPtr hKey, string valueName, IntPtr reserved, ref int type, byte[] data, ref int dataSize)
    {
      var key = GetHandle<RegistryKey>(hKey);
      if (key == null) return ERROR_INVALID_HANDLE;
      // Only DWORD and string values keep their type in this stub. Any other value, such as a
      // binary or multi-string one, comes back as REG_SZ text of the value, unlike rapi, which
      // returns its own type and bytes.
      var value = key.GetValue(valueName);
      byte[] bytes;
      if (value is int)
      {
        type = REG_DWORD;
        bytes = BitConverter.GetBytes((int)value);
      }
      else if (value != null)
      {
        type = REG_SZ;
        bytes = Encoding.Unicode.GetBytes(value + "\0");
      }
      else
        return ERROR_FILE_NOT_FOUND;
      bool fits = data != null && bytes.Length <= dataSize;
      if (fits)
        Array.Copy(bytes, data, bytes.Length);
      dataSize = bytes.Length;
      return fits || data == null ? 0 : ERROR_MORE_DATA;
    }

    public static int CeRegSetValueEx(IntPtr hKey, string valueName, IntPtr reserved, int type, byte[] data, int dataSize)
    {
      var key = GetHandle<RegistryKey>(hKey);
      if (key == null) return ERROR_INVALID_HANDLE;
      // Every type other than REG_DWORD is stored as a string in this stub, unlike rapi, which
      // stores the data under the type it is given.
      if (type == REG_DWORD)
        key.SetValue(valueName, BitConverter.ToInt32(data, 0), RegistryValueKind.DWord);
      else
        key.SetValue(valueName, Encoding.Unicode.GetString(data, 0, dataSize).TrimEnd('\0'));
      return 0;
    }

    public static int CeRegCloseKey(IntPtr hKey)
    {
      return CeCloseHandle(hKey) ? 0 : ERROR_INVALID_HANDLE;
    }
  }
}

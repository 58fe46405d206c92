/*
 * Managed layouts of two Win32 structures. LayoutKind.Sequential keeps the fields in their
 * declared order, so that order must match the native definitions.
 */
using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Win32 MEMORYSTATUS (GlobalMemoryStatus).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MEMORYSTATUS
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public uint dwTotalPhys;
        public uint dwAvailPhys;
        public uint dwTotalPageFile;
        public uint dwAvailPageFile;
        public uint dwTotalVirtual;
        public uint dwAvailVirtual;
    }

    /// <summary>
    /// Win32 SYSTEMTIME (SetLocalTime).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEMTIME
    {
        /// <summary>
        /// Every field is a 16-bit value as in the native SYSTEMTIME, and wDayOfWeek sits between
        /// wMonth and wDay.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}

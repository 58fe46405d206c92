/*
 * Command-line tool that installs the .inf file named by its first argument through the Windows
 * SetupAPI call SetupCopyOEMInf, giving the folder that holds the file as the source media
 * location. The exit code reports the outcome: 0 on success, 1 when no argument is given, 3 when
 * the API call returns false (its Win32 error is printed), and 2 for any other exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BraroLin.IxbeNia.DriverInstaller
{
  class Program
  {
    /// <summary>
    /// SetLastError = true keeps the Win32 error code from this call, so Marshal.GetLastWin32Error
    /// in Main can read it after a failure.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true)]
    static extern bool SetupCopyOEMInf(
      string SourceInfFileName,
      string OEMSourceMediaLocation,
      OemSourceMediaType OEMSourceMediaType, 
      OemCopyStyle CopyStyle,
      StringBuilder DestinationInfFileName,
      int DestinationInfFileNameSize,
      ref int RequiredSize,
      StringBuilder DestinationInfFileNameComponent);

    /// <summary>
    /// Copy-style flag values for the CopyStyle argument; Main passes only SP_COPY_NEWER.
    /// </summary>
    internal enum OemCopyStyle
    {
      SP_COPY_DELETESOURCE = 0x0000001,
      SP_COPY_REPLACEONLY = 0x0000002,
      SP_COPY_NEWER = 0x0000004,
      SP_COPY_NEWER_OR_SAME = 0x0000004,
      SP_COPY_NOOVERWRITE = 0x0000008,
      SP_COPY_NODECOMP = 0x0000010,
      SP_COPY_LANGUAGEAWARE = 0x0000020,
      SP_COPY_SOURCE_ABSOLUTE = 0x0000040,
      SP_COPY_SOURCEPATH_ABSOLUTE = 0x0000080,
      SP_COPY_IN_USE_NEEDS_REBOOT = 0x0000100,
      SP_COPY_FORCE_IN_USE = 0x0000200,
      SP_COPY_NOSKIP = 0x0000400,
      SP_FLAG_CABINETCONTINUATION = 0x0000800,
      SP_COPY_FORCE_NOOVERWRITE = 0x0001000,
      SP_COPY_FORCE_NEWER = 0x0002000,
      SP_COPY_WARNIFSKIP = 0x0004000,
      SP_COPY_NOBROWSE = 0x0008000,
      SP_COPY_NEWER_ONLY = 0x0010000,
      SP_COPY_SOURCE_SIS_MASTER = 0x0020000,
      SP_COPY_OEMINF_CATALOG_ONLY = 0x0040000,
      SP_COPY_REPLACE_BOOT_FILE = 0x0080000,
      SP_COPY_NOPRUNE = 0x0100000,
    }

    /// <summary>
    /// Main passes SPOST_PATH, so the media location argument is read as a file-system path.
    /// </summary>
    internal enum OemSourceMediaType
    {
        SPOST_NONE = 0,
        SPOST_PATH = 1,
        SPOST_URL = 2,
        SPOST_MAX = 3,
    }

    static int Main(string[] args)
    {
      try
      {
        if (args.Length < 1)
        {
          Console.WriteLine("No .inf file specified");
          return 1;
        }

        string fileName = args[0];
        string directory = System.IO.Path.GetDirectoryName(fileName);
        int requiredSize = 0;

        // Both buffers hold up to 255 characters, and that capacity is passed as the destination
        // size; requiredSize is also sent by reference to the API.
        StringBuilder destFileName = new StringBuilder(255);
        StringBuilder destComponentFileName = new StringBuilder(255);
        if (!SetupCopyOEMInf(fileName, directory, OemSourceMediaType.SPOST_PATH, OemCopyStyle.SP_COPY_NEWER, destFileName, destFileName.Capacity, ref requiredSize, destComponentFileName))
        {
          Console.WriteLine("SetupCopyOEMInf failed. Error code: {0}", Marshal.GetLastWin32Error());
          return 3;
        }

        Console.WriteLine("Success");
        return 0;
      }
      catch (System.Exception e)
      {
        Console.WriteLine(e.ToString());
        return 2;
      }
    }
  }
}

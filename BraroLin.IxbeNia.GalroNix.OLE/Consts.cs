/*
 * Holds fixed strings: an application name, a fallback model label, a registry path and x86 and
 * amd64 subdirectory names, as static readonly fields read at run time.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE
{
	static class Consts
	{
		internal static readonly string AppName = "GalroNix";

		internal static readonly string UnknownModel = "Unknown";
		// ReSharper disable once NotAccessedField.Local
		internal static readonly string RegPathFull = @"HKEY_LOCAL_MACHINE\Software\BRAROLIN\IXBENIA Standart";
		// ReSharper disable once NotAccessedField.Local
		internal static readonly string x86subdir = "x86";
		internal static readonly string x64subdir = "amd64";
	}
}

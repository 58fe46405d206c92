using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("BraroLin.IxbeNia.GalroNix.ManagedCelDriver")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion(VersionConsts.VersionString)]

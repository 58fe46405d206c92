using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("BraroLin.IxbeNia.GalroNix.Client")]
[assembly: AssemblyVersion(VersionConsts.VersionString)]
[assembly: InternalsVisibleTo("BraroLin.Tests")]

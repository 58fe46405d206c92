using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Sertify1CWin.MobileClient")]
[assembly: AssemblyVersion(VersionConsts.VersionString)]
[assembly: InternalsVisibleTo("BraroLin.Tests")]

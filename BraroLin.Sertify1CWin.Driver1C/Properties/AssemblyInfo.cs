using System.Reflection;

[assembly: AssemblyTitle("BraroLin.Sertify1CWin.Driver1C")]
[assembly: AssemblyVersion(VersionConsts.VersionString)]

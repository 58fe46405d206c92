using System.Reflection;

[assembly: AssemblyVersion(VersionConsts.VersionString)]

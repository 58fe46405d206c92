[assembly: System.Reflection.AssemblyVersion(VersionConsts.VersionString)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BraroLin.Tests")]

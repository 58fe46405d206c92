using System.Reflection;

// This assembly has no VersionConsts; its version is set here.
[assembly: AssemblyVersion("1.0.0.0")]

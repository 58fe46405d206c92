/*
 * Holds a version string as an internal compile-time constant.
 */
using System.Runtime.CompilerServices;

internal class VersionConsts
{
	internal const string VersionString = "4.6.28.1064";
}

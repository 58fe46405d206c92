/*
 * Holds a version string as a compile-time constant, declared outside any namespace.
 */
using System;

class VersionConsts
{
	internal const String VersionString = "4.6.28.1064";
}

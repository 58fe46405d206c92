/// This file is generated automatically when project is built.
/// You should not manually edit it.

class VersionConsts
{
  /// <summary>
  /// Generated at build time, so changes here are overwritten.
  /// </summary>
  internal const string VersionString = "4.6.28.1064";
}

/// <summary>
/// Holds the version string as a compile-time constant.
/// </summary>
class VersionConsts
{
  internal const string VersionString = "4.5.15.938";
}

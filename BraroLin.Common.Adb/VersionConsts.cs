/// <summary>
/// Версия сборки.
/// </summary>
internal class VersionConsts
{
	/// <summary>
	/// As a const, the value is compiled into each place that reads it.
	/// </summary>
	internal const string VersionString = "3.7.5.238";
}

/*
 * Holds the version text as a constant; const values are copied into every place that uses them.
 */
#pragma warning disable

internal class VersionConsts
{
    internal const string VersionString = "4.5.15.938";
}

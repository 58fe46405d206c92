/*
 * Holds the registry hive and key path as shared read-only strings.
 */
namespace BraroLin.Sertify1CWin.Common
{
    static internal class DLM1c_common
    {
        public static readonly string RegPath = @"Software\FABRIKAM\Sertify1CWin";   
        public static readonly string RegHive = @"HKEY_LOCAL_MACHINE";
    }
}

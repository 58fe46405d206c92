using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using log4net;
using System.Runtime.Remoting;
using System.Data.SqlServerCe;
using BraroLin.Terminal;
using BraroLin.Sertify1CWin.Common;
using Microsoft.Win32;
using BraroLin.Sertify1CWin.MobileClient;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;

namespace BraroLin.Sertify1CWin.MobileClient
{
    /// <summary>
    /// Static helpers shared by the mobile client: database location and connection,
    /// registry-backed exchange state, and the main window reference.
    /// </summary>
    class Common
    {
        // main log
        private static ILog _log = LogManager.GetLogger("Common");

        // database
        private static string _databasePath = null;

        private static string GetDefaultDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        private static string DatabasePath
        {
            get
            {
                // The path is only ever set here, so the registry value is always overwritten with
                // the default next to the program on first use.
                if (String.IsNullOrEmpty(_databasePath))
                {
                    // generate default database path
                    string defaultPath = Path.Combine(GetDefaultDirectory(), "Sertify1CWin.sdf");

                    // save this path in registry
                    SetValue("DatabasePath", defaultPath);

                    // save default path
                    _databasePath = defaultPath;
                }

                return _databasePath;
            }
        }

        public static SqlCeConnection OpenDBConnection()
        {
            string connectionString = "Data Source=" + DatabasePath;
                
            // if database file not found - create it
            if (!File.Exists(DatabasePath))
            {
                // Creation must happen before the connection opens, since opening a missing file
                // fails.
                ObjectModel.DataLayer.CreateDatabase(DatabasePath, connectionString);
            }

            SqlCeConnection conn = new SqlCeConnection(connectionString);
            // The caller owns the open connection and must close or dispose it.
            conn.Open();

            _log.DebugFormat("Открыта база данных: {0}", connectionString);

            return conn;
        }

        public static frmMain MainForm = null;

        internal static readonly string RegKeyName = DLM1c_common.RegHive + @"\" + DLM1c_common.RegPath;

        public static DataExchangeState ExchangeState
        {
            get
            {
                // Registry.GetValue returns null when the key itself is absent, and the cast then
                // throws; a missing value alone yields Unready.
                return (DataExchangeState)GetValue("ExchangeState", DataExchangeState.Unready);
            }
            set
            {
                // Stored as an integer so the getter can cast it back to the enum.
                SetValue("ExchangeState", (int)value);
            }
        }

        /// <summary>
        /// Registry.GetValue and SetValue leave the key open, and Mono keeps the values of an open key
        /// cached in the process, so the host driver's writes from the PC would never be read here. These open and
        /// close RegKeyName's key on each call, and every use of that key goes through them, since one key
        /// left open keeps the cache. Like Registry.GetValue, GetValue gives null when the key is absent.
        /// </summary>
        internal static object GetValue(string valueName, object defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DLM1c_common.RegPath))
                return key == null ? null : key.GetValue(valueName, defaultValue);
        }

        internal static void SetValue(string valueName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DLM1c_common.RegPath))
                key.SetValue(valueName, value);
        }
    }
}

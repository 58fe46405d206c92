/*
 * Holds application settings in static fields that start with built-in defaults until Initialize
 * reads them from the database. Each property setter writes through: a changed value updates its
 * field and saves all six fields in one data-layer call. Assigning an equal value does nothing.
 * Initialize also takes a one-time language override from a registry value, saves it, and deletes
 * that value so later starts keep the database choice.
 */
using System.Data.SqlServerCe;
using System.Data;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using BraroLin.Common;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace BraroLin.Sertify1CWin.MobileClient
{
  class Settings
  {
    #region Sertify1CWin consts
    internal static class Consts
    {
      internal static readonly string NeutralLanguage = "ru";
      public static readonly string RegKey = "SOFTWARE\\Apps\\BRAROLIN Sertify1cWin";
      public static readonly string RegKeyFull = "HKEY_LOCAL_MACHINE\\" + RegKey;
    }
    #endregion

    #region Param definitions
    /// <summary>
    /// These defaults are passed by ref to GetSettings in Initialize, which can overwrite them with
    /// the stored values.
    /// </summary>
    private static bool _enableQtyControl = true;
    private static bool _clearCollectedTasks = false;
    private static bool _downloadOriginalDB = true;
    private static bool _allowUnknownBarcodes = true;
    private static bool _autoSaveQty = false;
    private static string _language = Consts.NeutralLanguage;
    #endregion

    #region Initialize & save
    public static void Initialize()
    {
      SqlCeConnection conn = Common.OpenDBConnection();
      using (DataLayer dl = new DataLayer(conn))
      {
        dl.GetSettings(ref _enableQtyControl,
          ref _clearCollectedTasks, ref _downloadOriginalDB,
          ref _allowUnknownBarcodes, ref _autoSaveQty, ref _language);
      }

      // Read additional settings not from db
      {
        // Registry.GetValue returns null when the key or value is missing, so an absent override
        // is skipped by the IsNullOrEmpty check.
        string language = (string)Registry.GetValue(Consts.RegKeyFull, "SetLanguage", null);
        if (!string.IsNullOrEmpty(language))
        {
          // The assignment goes through the property, so a language that differs from the stored
          // one is written to the database; an equal one writes nothing.
          Language = language;   // And saves to db
          // Remove regkey to prevent overriding
          using (RegistryKey key =
            Registry.LocalMachine.OpenSubKey(Consts.RegKey, true))
          {
            // Passing false means no exception is raised if the value is already gone.
            key.DeleteValue("SetLanguage", false);
          }
        }
      }
    }

    static void SaveSettings()
    {
      // Each changed setting opens a new connection and writes every setting, not only the changed
      // one.
      SqlCeConnection conn = Common.OpenDBConnection();
      using (DataLayer dl = new DataLayer(conn))
      {
        dl.SetSettings(_enableQtyControl,
          _clearCollectedTasks, _downloadOriginalDB,
          _allowUnknownBarcodes, _autoSaveQty, _language);
      }
    }
    #endregion

    #region Settings accessors
    public static bool EnableQtyControl
    {
      get { return _enableQtyControl; }
      set
      {
        if (_enableQtyControl != value)
        {
          _enableQtyControl = value;
          SaveSettings();
        }
      }
    }

    public static bool ClearCollectedTasks
    {
      get { return _clearCollectedTasks; }
      set
      {
        if (_clearCollectedTasks != value)
        {
          _clearCollectedTasks = value;
          SaveSettings();
        }
      }
    }

    public static bool DownloadOriginalDB
    {
      get { return _downloadOriginalDB; }
      set
      {
        if (_downloadOriginalDB != value)
        {
          _downloadOriginalDB = value;
          SaveSettings();
        }
      }
    }

    public static bool AllowUnknownBarcodes
    {
      get { return _allowUnknownBarcodes; }
      set
      {
        if (_allowUnknownBarcodes != value)
        {
          _allowUnknownBarcodes = value;
          SaveSettings();
        }
      }
    }

    public static bool AutoSaveQty
    {
      get { return _autoSaveQty; }
      set
      {
        if (_autoSaveQty != value)
        {
          _autoSaveQty = value;
          SaveSettings();
        }
      }
    }

    public static string Language
    {
      get { return _language; }
      set
      {
        // String != is ordinal and case-sensitive, so changing "ru" to "RU" counts as a change and
        // triggers a save.
        if (_language != value)
        {
          _language = value;
          SaveSettings();
        }
      }
    }
    #endregion
  }
}

/*
 * Writes an exception's text and stack trace to the given log, adding the SQL error code when the
 * inner exception is a SqlCeException. It then shows the user a warning box. The message depends
 * on whether the exception itself is a SQL Server CE out-of-memory error.
 */
using System;
using System.Windows.Forms;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using BraroLin.Common;
using BraroLin.Common.Translation;
using System.Data.SqlServerCe;
using log4net;
using BraroLin.Sertify1CWin.MobileClient;

namespace BraroLin.Sertify1CWin.MobileClient
{
  internal class LocalLog
  {
    /// <summary>
    /// This is the out-of-memory HRESULT; the unchecked cast turns the unsigned hex literal into
    /// the negative int that HResult holds.
    /// </summary>
    private const int E_OUTOFMEMORY = unchecked((int)0x8007000E);

    public static void HandleException(ILog log, string MethodName, Exception x)
    {
      SqlCeException sqlCeEx = null;
      if (x.InnerException is SqlCeException) sqlCeEx = x.InnerException as SqlCeException;

      if (sqlCeEx != null)
        log.ErrorFormat ("[{0}] Возникло непредусмотренное исключение:\r\n{1}\r\nStack trace: {2}\r\nSql exception code: {3}", 
          MethodName, x.ToString(), x.StackTrace, sqlCeEx.HResult.ToString());
      else
        log.ErrorFormat("[{0}] Возникло непредусмотренное исключение:\r\n{1}\r\nStack trace: {2}",
          MethodName, x.ToString(), x.StackTrace);
      
      // This tests the outer exception, not the inner one inspected above, so a wrapped
      // out-of-memory error gets the generic message instead.
      if (x is SqlCeException && ((SqlCeException) x).HResult == E_OUTOFMEMORY)
      {
        MessageBox.Show(string.Format(TranslationTools.Translate("Возникла внутренняя ошибка SQL Server. Возможно, не хватает памяти для запуска приложения."), x.Message),
          "Sertify1CWin", MessageBoxButtons.OK,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        return;
      }

      MessageBox.Show(string.Format(TranslationTools.Translate("Возникла непредвиденная ошибка ({0})."), x.Message),
        "Sertify1CWin", MessageBoxButtons.OK,
        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
    }
  }
}

/*
 * Reads and writes task rows and collected scan data in a SQL Server Compact database, with each
 * row scoped by a database number. The constructor builds every command once against the passed
 * connection. Each method then sets that command's parameter values and executes it, so a value
 * stays in place until the next call overwrites it. AddTaskRow skips duplicates, matching by item
 * id when one is present and by barcode otherwise. GetCollectedData picks one of three queries
 * from its flag and from a settings row it reads on every call.
 */
using System;
using System.Data.SqlServerCe;
using BraroLin.Sertify1CWin.Driver1C.Entites;

namespace BraroLin.Sertify1CWin.Driver1C
{
  internal class DataLayer
  {
    /// <summary>
    /// Every command below shares this connection; it must already be open before any method runs,
    /// and Close closes it for all of them.
    /// </summary>
    private SqlCeConnection mcn; //Connection

    /// <summary>
    /// Created once in the constructor and reused; parameters are declared there and get their
    /// values only inside the methods.
    /// </summary>
    SqlCeCommand cmdClearTasks;
    SqlCeCommand cmdClearCollectedData;
    SqlCeCommand cmdAddTaskRow;
    SqlCeCommand cmdGetCollectedData;
    SqlCeCommand cmdGetCollectedDataGroupedByBarcode;
    SqlCeCommand cmdGetOriginalData;
    SqlCeCommand cmdGetSettings;
    SqlCeCommand cmdTaskRowExists;
    SqlCeCommand cmdTaskRowExistsWithItemId;

    /// <summary>
    /// Data layer constructor
    /// </summary>
    /// <param name="cn">Connection</param>
    public DataLayer(SqlCeConnection cn)
    {
      mcn = cn;

      // Init commands
      cmdClearTasks = new SqlCeCommand(
  @"	DELETE FROM Tasks
					WHERE DBNumber = @DBNumber", mcn);
      cmdClearTasks.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);

      cmdClearCollectedData = new SqlCeCommand(
  @"	DELETE FROM CollectedData
					WHERE DBNumber = @DBNumber", mcn);
      cmdClearCollectedData.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);

      cmdAddTaskRow = new SqlCeCommand(
  @"	INSERT INTO Tasks(DBNumber, ItemId, Barcode, Name, Unit, GoodsDescription, GoodsSeries, Quality, Price, Quantity)
					VALUES(@DBNumber, @ItemId, @Barcode, @Name, @Unit, @GoodsDescription, @GoodsSeries, @Quality, @Price, @Quantity)", mcn);
      cmdAddTaskRow.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);
      cmdAddTaskRow.Parameters.Add("@ItemId", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@Barcode", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@Unit", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@GoodsDescription", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@GoodsSeries", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@Quality", System.Data.SqlDbType.NVarChar);
      cmdAddTaskRow.Parameters.Add("@Price", System.Data.SqlDbType.Money);
      cmdAddTaskRow.Parameters.Add("@Quantity", System.Data.SqlDbType.Float);

      cmdGetCollectedData = new SqlCeCommand(
@"	SELECT Barcode, ItemId, CollectedQty AS Qty
					FROM CollectedData
					WHERE CollectedData.DBNumber = @DBNumber", mcn);
      cmdGetCollectedData.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);

      // Only barcodes that also exist in Tasks for the same database number are kept; each
      // collected row is summed once, however many task lines share its barcode.
      cmdGetCollectedDataGroupedByBarcode = new SqlCeCommand(
  @"	SELECT CollectedData.Barcode AS Barcode, SUM(CollectedData.CollectedQty) AS Qty
					FROM CollectedData
					WHERE CollectedData.DBNumber = @DBNumber
						AND EXISTS (SELECT * FROM Tasks
							WHERE Tasks.Barcode = CollectedData.Barcode
								AND Tasks.DBNumber = CollectedData.DBNumber)
					GROUP BY CollectedData.Barcode", mcn);
      cmdGetCollectedDataGroupedByBarcode.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);

      cmdGetOriginalData = new SqlCeCommand(
  @"	SELECT Barcode, Quantity AS Qty
					FROM Tasks
					WHERE DBNumber = @DBNumber", mcn);      
      cmdGetOriginalData.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);

      // The settings query has no filter; DownloadOriginalDB reads only its first row.
      cmdGetSettings = new SqlCeCommand();
      cmdGetSettings.Connection = mcn;
      cmdGetSettings.CommandText =
@"	SELECT DownloadOriginalDB
					FROM Settings";

      cmdTaskRowExists = new SqlCeCommand();
      cmdTaskRowExists.Connection = mcn;
      cmdTaskRowExists.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);
      cmdTaskRowExists.Parameters.Add("@Barcode", System.Data.SqlDbType.NVarChar);
      cmdTaskRowExists.CommandText =
  @"	SELECT COUNT(*)
					FROM Tasks
					WHERE DBNumber = @DBNumber
						AND Barcode = @Barcode";

      cmdTaskRowExistsWithItemId = new SqlCeCommand();
      cmdTaskRowExistsWithItemId.Connection = mcn;
      cmdTaskRowExistsWithItemId.Parameters.Add("@DBNumber", System.Data.SqlDbType.Int);
      cmdTaskRowExistsWithItemId.Parameters.Add("@ItemId", System.Data.SqlDbType.NVarChar);
      cmdTaskRowExistsWithItemId.CommandText =
  @"	SELECT COUNT(*)
					FROM Tasks
					WHERE DBNumber = @DBNumber
						AND ItemId = @ItemId";
    }

    public void Close()
    {
      mcn.Close();
    }

    /// <summary>
    /// Clear tasks data
    /// </summary>
    /// <param name="DBNumber">Database number</param>
    public void ClearTasks(int DBNumber)
    {
      ClearTasks(DBNumber, true, true);
    }

    /// <summary>
    /// Clear tasks data
    /// </summary>
    /// <param name="DBNumber">Database number</param>
    public void ClearTasks(int DBNumber, Boolean ClearTask, Boolean ClearCollectedData)
    {
      // ClearTask takes priority and deletes both tables, collected data first, then tasks.
      // ClearCollectedData counts only when ClearTask is false: (5, false, true) deletes only the
      // CollectedData rows for number 5, and (5, false, false) deletes nothing.
      if (ClearTask)
      {
        cmdClearCollectedData.Parameters["@DBNumber"].Value = DBNumber;
        cmdClearCollectedData.ExecuteNonQuery();

        cmdClearTasks.Parameters["@DBNumber"].Value = DBNumber;
        cmdClearTasks.ExecuteNonQuery();        
      }
      else if (ClearCollectedData)
      {
        cmdClearCollectedData.Parameters["@DBNumber"].Value = DBNumber;
        cmdClearCollectedData.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns false without inserting when a duplicate exists for dbNumber, and true after
    /// inserting. For example, a record with an empty ItemId and a barcode already in Tasks for
    /// that number returns false, even if its other fields differ.
    /// </summary>
    public Boolean AddTaskRow(int dbNumber, TaskLine record)
    {
      if (!string.IsNullOrEmpty(record.ItemId))
      {
        if (this.TaskRowExistsWithItemId(dbNumber, record.ItemId)) return false;
      }
      else 
      {
        if (TaskRowExists(dbNumber, record.Barcode)) return false;
      }

      // gather parameters
      cmdAddTaskRow.Parameters["@DBNumber"].Value = dbNumber;
      // A null or empty item id is stored as NULL rather than as an empty string.
      cmdAddTaskRow.Parameters["@ItemId"].Value = string.IsNullOrEmpty(record.ItemId) ? DBNull.Value :(object)record.ItemId;
      cmdAddTaskRow.Parameters["@Barcode"].Value = record.Barcode;
      cmdAddTaskRow.Parameters["@Name"].Value = record.Name;
      // Null Unit, GoodsDescription and GoodsSeries are stored as empty strings; Barcode, Name and
      // Quality are passed as they are.
      cmdAddTaskRow.Parameters["@Unit"].Value = record.Unit ?? "";
      cmdAddTaskRow.Parameters["@GoodsDescription"].Value = record.GoodsDescription ?? "";
      cmdAddTaskRow.Parameters["@GoodsSeries"].Value = record.GoodsSeries ?? "";
      cmdAddTaskRow.Parameters["@Quality"].Value = record.Quality;
      cmdAddTaskRow.Parameters["@Price"].Value = record.Price;
      cmdAddTaskRow.Parameters["@Quantity"].Value = record.Quantity;

      cmdAddTaskRow.ExecuteNonQuery();
      return true;
    }

    /// <summary>
    /// Tests if row already exists
    /// </summary>
    /// <param name="DBNumber">Database number</param>
    /// <param name="Barcode">Barcode</param>
    /// <returns>True if exists</returns>
    private bool TaskRowExists(int DBNumber, string Barcode)
    {
      cmdTaskRowExists.Parameters["@DBNumber"].Value = DBNumber;
      cmdTaskRowExists.Parameters["@Barcode"].Value = Barcode;

      // The COUNT(*) result is unboxed as Int32; any nonzero count is treated as a duplicate.
      Int32 Count = (Int32)cmdTaskRowExists.ExecuteScalar();
      return Count != 0;
    }

    private bool TaskRowExistsWithItemId(int dbNumber, string itemId)
    {
      cmdTaskRowExistsWithItemId.Parameters["@DBNumber"].Value = dbNumber;
      cmdTaskRowExistsWithItemId.Parameters["@ItemId"].Value = itemId;
      Int32 count = (Int32)cmdTaskRowExistsWithItemId.ExecuteScalar();
      return count != 0;
    }

    internal SqlCeDataReader GetCollectedData(int DBNumber, bool GroupByBarcode)
    {
      // If GroupByBarcode is false, every collected row comes back with its item id. If it is true
      // and the setting is on, task quantities are returned instead of scanned ones. If it is true
      // and the setting is off, collected quantities are summed per barcode for barcodes that are
      // present in Tasks.
      SqlCeCommand c = GroupByBarcode ? (DownloadOriginalDB ? cmdGetOriginalData : cmdGetCollectedDataGroupedByBarcode) : cmdGetCollectedData;
      c.Parameters["@DBNumber"].Value = DBNumber;
     
      // The caller receives an open reader on the shared connection and must dispose it.
      return c.ExecuteReader();
    }

    private bool DownloadOriginalDB
    {
      get
      {
        using (SqlCeDataReader dr = cmdGetSettings.ExecuteReader())
        {
          // The value is cast straight to bool, so this expects a non-null bit in the first
          // Settings row.
          if (dr.Read()) return (bool)dr["DownloadOriginalDB"];
          // With an empty Settings table, grouped reads return the original task quantities.
          return true; // default
        }
      }
    }
  }
}

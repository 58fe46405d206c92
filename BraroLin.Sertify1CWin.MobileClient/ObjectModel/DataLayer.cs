/*
 * Wraps one open SQL Server Compact connection as the data layer for the application's settings,
 * its preloaded tasks and the quantities collected against them. The constructor first adds any
 * missing Settings columns and then builds one reusable parameterized command per query. Each
 * public or internal method fills its command's parameters, runs it, and maps the result into
 * plain values, Task objects or CollectedItem objects. Every method that touches the commands
 * locks _syncRoot, because the command objects and their parameter values are shared between
 * calls. The static CreateDatabase builds a new file holding the three tables before any instance
 * exists, and Dispose closes the connection that was handed to the constructor.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.IO;
using log4net;

namespace BraroLin.Sertify1CWin.MobileClient.ObjectModel
{
    using System.Data.Common;

    /// <summary>
    /// Caches no rows. Every call queries the database, so each result reflects the table contents
    /// at the moment of the call.
    /// </summary>
    class DataLayer : IDisposable
    {
        /// <summary>
        /// The connection must already be open, because AddColumn runs its queries here, before any
        /// command is built. A database made by CreateDatabase lacks only the Language column, so
        /// the first call adds it and the other two calls find their columns already present. A
        /// file that lacks the two bit columns gets them with the defaults in their type text.
        /// Dispose later closes this same connection.
        /// </summary>
        public DataLayer( SqlCeConnection cn )
        {
            _connection = cn;

            AddColumn( "Settings", "Language", "nvarchar(16)" );
            AddColumn( "Settings", "AllowUnknownBarcodes", @"
				bit not null constraint DF_Settings_AllowUnknownBarcodes default( 1 )" );
            AddColumn( "Settings", "AutoSaveQty", @"
				bit not null constraint DF_Settings_AutoSaveQty default( 0 )" );

            // Commands are only created here and given typed parameter slots. Values are assigned
            // by name just before each execution in the methods below.
            getSettingsCommand = new SqlCeCommand( getSettingsCommandText, _connection );
            setSettingsCommand = new SqlCeCommand( setSettingsCommandText, _connection );
            setSettingsCommand.Parameters.Add( "@EnableQtyControl", SqlDbType.Bit );
            setSettingsCommand.Parameters.Add( "@ClearCollectedTasks", SqlDbType.Bit );
            setSettingsCommand.Parameters.Add( "@DownloadOriginalDB", SqlDbType.Bit );
            setSettingsCommand.Parameters.Add( "@AllowUnknownBarcodes", SqlDbType.Bit );
            setSettingsCommand.Parameters.Add( "@AutoSaveQty", SqlDbType.Bit );
            setSettingsCommand.Parameters.Add( "@Language", SqlDbType.NVarChar, 16 );
            clearSettingsCommand = new SqlCeCommand( clearSettingsCommandText, _connection );

            getTaskCommand = new SqlCeCommand( getTaskCommandText, _connection );
            // Parameters are looked up by name in the methods, so the order in which they are
            // added here need not follow the order of the placeholders in the SQL text.
            getTaskCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getTaskCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );

            getTasksBarcodesCommand = new SqlCeCommand( getTasksBarcodesCommandText, _connection );
            getTasksBarcodesCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            hasTasksCommand = new SqlCeCommand( hasTasksCommandText, _connection );
            hasTasksCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            hasCollectedTasksCommand = new SqlCeCommand( hasCollectedTasksCommandText, _connection );
            hasCollectedTasksCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            getTasksBarcodesWithCollectedDataCommand = new SqlCeCommand( getTasksBarcodesWithCollectedDataCommandText, _connection );
            getTasksBarcodesWithCollectedDataCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            getFirstTaskBarcodeWithCollectedDataCommand = new SqlCeCommand( getFirstTaskBarcodeWithCollectedDataCommandText, _connection );
            getFirstTaskBarcodeWithCollectedDataCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            getCollectedQtyCommand = new SqlCeCommand( getCollectedQtyCommandText, _connection );
            getCollectedQtyCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getCollectedQtyCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );

            getCollectedQtyByItemIdCommand = new SqlCeCommand( getCollectedQtyByItemIdCommandText, _connection );
            getCollectedQtyByItemIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getCollectedQtyByItemIdCommand.Parameters.Add( "@ItemId", SqlDbType.NVarChar );

            getCollectedQtyByIdCommand = new SqlCeCommand( getCollectedQtyByIdCommandText, _connection );
            getCollectedQtyByIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getCollectedQtyByIdCommand.Parameters.Add( "@Id", SqlDbType.Int );

            // Each insert command declares every placeholder its SQL uses. ItemId and TaskId
            // accept DBNull when a row has no task or no item code.
            addCollectedRowCommand = new SqlCeCommand( addCollectedRowCommandText, _connection );
            addCollectedRowCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            addCollectedRowCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );
            addCollectedRowCommand.Parameters.Add( "@CollectedQty", SqlDbType.Float );
            addCollectedRowCommand.Parameters.Add( "@TaskId", SqlDbType.Int );

            addCollectedRowByItemIdCommand = new SqlCeCommand( addCollectedRowByItemIdCommandText, _connection );
            addCollectedRowByItemIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            addCollectedRowByItemIdCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );
            addCollectedRowByItemIdCommand.Parameters.Add( "@ItemId", SqlDbType.NVarChar );
            addCollectedRowByItemIdCommand.Parameters.Add( "@CollectedQty", SqlDbType.Float );
            addCollectedRowByItemIdCommand.Parameters.Add( "@TaskId", SqlDbType.Int );

            getCollectedRowsCommand = new SqlCeCommand( getCollectedRowsCommandText, _connection );
            getCollectedRowsCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getCollectedRowsCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );

            getCollectedRowsByItemIdCommand = new SqlCeCommand( getCollectedRowsByItemIdCommandText, _connection );
            getCollectedRowsByItemIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getCollectedRowsByItemIdCommand.Parameters.Add( "@ItemId", SqlDbType.NVarChar );

            hasCollectedRowsCommand = new SqlCeCommand( hasCollectedRowsCommandText, _connection );
            hasCollectedRowsCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            hasCollectedRowsCommand.Parameters.Add( "@Barcode", SqlDbType.NVarChar );

            getCollectedRowQtyCommand = new SqlCeCommand( getCollectedRowQtyCommandText, _connection );
            getCollectedRowQtyCommand.Parameters.Add( "@ID", SqlDbType.Int );

            setCollectedRowQtyCommand = new SqlCeCommand( setCollectedRowQtyCommandText, _connection );
            setCollectedRowQtyCommand.Parameters.Add( "@ID", SqlDbType.Int );
            setCollectedRowQtyCommand.Parameters.Add( "@NewQty", SqlDbType.Float );

            clearCollectedTasksCommand = new SqlCeCommand( clearCollectedTasksCommandText, _connection );
            clearCollectedTasksCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            // Takes no parameters, because its count runs over the tasks of every DBNumber.
            itemIdPresentedCommand = new SqlCeCommand( itemIdPresentedCommandText, _connection );

            getTasksItemIdsWithCollectedDataCommand = new SqlCeCommand(getTasksItemIdsWithCollectedDataCommandText, _connection);
            getTasksItemIdsWithCollectedDataCommand.Parameters.Add("@DBNumber", SqlDbType.Int);

            getDataRowIdsCommand = new SqlCeCommand( getDataRowIdsCommandText, _connection );
            getDataRowIdsCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            getFirstTaskItemIdWithCollectedDataCommand = new SqlCeCommand( getFirstTaskItemIdWithCollectedDataCommandText, _connection );
            getFirstTaskItemIdWithCollectedDataCommand.Parameters.Add("@DBNumber", SqlDbType.Int);

            getFirstDataRowIdCommand = new SqlCeCommand( getFirstDataRowIdCommandText, _connection );
            getFirstDataRowIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );

            getTaskByItemIdCommand = new SqlCeCommand( getTaskByItemIdCommandText, _connection );
            getTaskByItemIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getTaskByItemIdCommand.Parameters.Add( "@ItemId", SqlDbType.NVarChar );

            getTaskByIdCommand = new SqlCeCommand( getTaskByIdCommandText, _connection );
            getTaskByIdCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getTaskByIdCommand.Parameters.Add( "@ID", SqlDbType.Int );

            getTaskByIdJoinBarcodeCommand = new SqlCeCommand( getTaskByIdJoinBarcodeCommandText, _connection );
            getTaskByIdJoinBarcodeCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
            getTaskByIdJoinBarcodeCommand.Parameters.Add( "@ID", SqlDbType.Int );

            _getCollectedTasksCommand = new SqlCeCommand( _getCollectedTasksCommandText, _connection );
            _getCollectedTasksCommand.Parameters.Add( "@DBNumber", SqlDbType.Int );
        }

        /// <summary>
        /// Every DBNumber parameter in this class is set from this value. Reads, inserts and
        /// deletes on Tasks and CollectedData therefore only touch rows whose DBNumber is 0.
        /// </summary>
        readonly static int _dbNumber = 0;
        /// <summary>
        /// Reads the whole table. GetSettings uses only the first row, and SetSettings keeps the
        /// table at a single row by deleting before it inserts.
        /// </summary>
        readonly static string getSettingsCommandText = @"
				SELECT EnableQtyControl, ClearCollectedTasks, DownloadOriginalDB, AllowUnknownBarcodes, AutoSaveQty, Language
				FROM Settings";
        readonly static string setSettingsCommandText = @"
				INSERT INTO Settings(EnableQtyControl, ClearCollectedTasks, DownloadOriginalDB, AllowUnknownBarcodes, AutoSaveQty, Language)
				VALUES(@EnableQtyControl, @ClearCollectedTasks, @DownloadOriginalDB, @AllowUnknownBarcodes, @AutoSaveQty, @Language)";
        readonly static string clearSettingsCommandText = @"
				DELETE
				FROM Settings";

        /// <summary>
        /// Can match several tasks that share one barcode. GetTask keeps only the first row it
        /// reads, while GetTasks keeps all of them.
        /// </summary>
        readonly static string getTaskCommandText = @"
				SELECT Tasks.*
				FROM Tasks
				WHERE Tasks.Barcode = @Barcode AND
				      Tasks.DBNumber = @DBNumber";

        readonly static string getTaskByItemIdCommandText = @"
				SELECT *
				FROM Tasks
				WHERE ItemId = @ItemId AND
				      DBNumber = @DBNumber";

        /// <summary>
        /// Starts from CollectedData and left-joins Tasks on the item code. A collected row with no
        /// matching task still returns one row, with the Tasks columns NULL and Barcode taken from
        /// the collected row. The column list gives the reader the names of a Tasks row without
        /// DBNumber.
        /// </summary>
        readonly static string getTaskByIdCommandText =
            @"	SELECT Tasks.Id, CollectedData.Barcode, Tasks.ItemId, Tasks.Name, Tasks.Unit, Tasks.GoodsDescription, Tasks.GoodsSeries, Tasks.Quality, Tasks.Price, Tasks.Quantity
				FROM CollectedData
				LEFT JOIN Tasks
				ON Tasks.ItemId = CollectedData.ItemId
				WHERE CollectedData.ID = @ID";

        /// <summary>
        /// Has the same shape as the query above but joins on barcode. GetTaskByCollectedRowId
        /// picks between the two through its itemIdPresented argument.
        /// </summary>
        readonly static string getTaskByIdJoinBarcodeCommandText =
            @"	SELECT Tasks.Id, CollectedData.Barcode, Tasks.ItemId, Tasks.Name, Tasks.Unit, Tasks.GoodsDescription, Tasks.GoodsSeries, Tasks.Quality, Tasks.Price, Tasks.Quantity
				FROM CollectedData
				LEFT JOIN Tasks
				ON Tasks.Barcode = CollectedData.Barcode
				WHERE CollectedData.ID = @ID";

        /// <summary>
        /// Has no grouping, so a barcode shared by several tasks is returned once per task.
        /// </summary>
        readonly static string getTasksBarcodesCommandText = @"
				SELECT Tasks.Barcode
				FROM Tasks
				WHERE Tasks.DBNumber = @DBNumber";

        readonly static string hasTasksCommandText = @"
				SELECT COUNT(*)
				FROM Tasks
				WHERE Tasks.DBNumber = @DBNumber";

        readonly static string hasCollectedTasksCommandText = @"
				select top(1) *
				from CollectedData
				where CollectedData.DBNumber = @DBNumber";

        /// <summary>
        /// GROUP BY acts as a distinct filter. For example, three rows with barcode A and one row
        /// with barcode B yield A and B once each, in no set order.
        /// </summary>
        readonly static string getTasksBarcodesWithCollectedDataCommandText = @"
				SELECT Barcode
				FROM CollectedData
				WHERE DBNumber = @DBNumber
				GROUP BY DBNumber, Barcode";

        /// <summary>
        /// ItemId is nullable, so all rows without an item code fall into one group whose key is
        /// NULL.
        /// </summary>
        readonly static string getTasksItemIdsWithCollectedDataCommandText = @"
				SELECT ItemId
				FROM CollectedData
				WHERE DBNumber = @DBNumber
				GROUP BY DBNumber, ItemId";

        readonly static string getDataRowIdsCommandText = @"
				SELECT ID
				FROM CollectedData
				WHERE DBNumber = @DBNumber
				ORDER BY ID";


        readonly static string getFirstTaskBarcodeWithCollectedDataCommandText = @"
				SELECT Barcode
				FROM CollectedData
				WHERE DBNumber = @DBNumber";

        /// <summary>
        /// Ordered by ID, so the first row read is the one with the lowest identity value.
        /// </summary>
        readonly static string getFirstTaskItemIdWithCollectedDataCommandText = @"
				SELECT ItemId
				FROM CollectedData
				WHERE DBNumber = @DBNumber
				ORDER BY ID";

        /// <summary>
        /// TOP(1) together with ORDER BY ID returns only the lowest ID, or no row at all when no
        /// data has been collected.
        /// </summary>
        readonly static string getFirstDataRowIdCommandText = @"
				SELECT TOP(1)  ID
				FROM CollectedData
				WHERE DBNumber = @DBNumber
				ORDER BY ID";

        /// <summary>
        /// SUM over no matching rows yields NULL rather than 0. GetCollectedQty turns that NULL
        /// into 0 through EscapeNull.
        /// </summary>
        readonly static string getCollectedQtyCommandText = @"
				SELECT SUM(CollectedData.CollectedQty)
				FROM CollectedData
				WHERE CollectedData.Barcode = @Barcode AND
				      CollectedData.DBNumber = @DBNumber";

        readonly static string getCollectedQtyByItemIdCommandText = @"
				SELECT SUM(CollectedData.CollectedQty)
				FROM CollectedData
				WHERE CollectedData.ItemId = @ItemId AND
				      CollectedData.DBNumber = @DBNumber";

        /// <summary>
        /// Id is the primary key, so this sum covers at most one row.
        /// </summary>
        readonly static string getCollectedQtyByIdCommandText = @"
				SELECT SUM(CollectedData.CollectedQty)
				FROM CollectedData
				WHERE CollectedData.Id = @ID AND
				      CollectedData.DBNumber = @DBNumber";

        readonly static string addCollectedRowCommandText = @"
				INSERT INTO CollectedData(DBNumber, ItemId, Barcode, CollectedQty, TaskId)
				VALUES(@DBNumber, NULL, @Barcode, @CollectedQty, @TaskId)";

        /// <summary>
        /// Writes every column of a collected row. DBNumber is the only column not taken from the
        /// caller's values.
        /// </summary>
        readonly static string addCollectedRowByItemIdCommandText = @"
				INSERT INTO CollectedData(DBNumber, ItemId, Barcode, CollectedQty, TaskId)
				VALUES(@DBNumber, @ItemId, @Barcode, @CollectedQty, @TaskId)";

        readonly static string getCollectedRowsCommandText = @"
				SELECT *
				FROM CollectedData
				WHERE DBNumber = @DBNumber AND
				      Barcode = @Barcode";

        readonly static string getCollectedRowsByItemIdCommandText = @"
				SELECT *
				FROM CollectedData
				WHERE DBNumber = @DBNumber AND
				      ItemId = @ItemId";

        /// <summary>
        /// Selects whole rows, although HasCollectedRows only checks whether a first row exists.
        /// </summary>
        readonly static string hasCollectedRowsCommandText = @"
				SELECT *
				FROM CollectedData
				WHERE DBNumber = @DBNumber AND
				      Barcode = @Barcode";

        /// <summary>
        /// Looks up by ID alone, which is unique as the primary key, so DBNumber is not needed in
        /// the filter.
        /// </summary>
        readonly static string getCollectedRowQtyCommandText = @"
				SELECT CollectedQty
				FROM CollectedData
				WHERE ID = @ID";

        /// <summary>
        /// Overwrites the quantity instead of adding to it. An ID that matches no row updates
        /// nothing and raises no error.
        /// </summary>
        readonly static string setCollectedRowQtyCommandText = @"
				UPDATE CollectedData
				SET CollectedQty = @NewQty
				WHERE ID = @ID";

        /// <summary>
        /// Removes only the collected rows of the current DBNumber. Tasks and Settings are left
        /// untouched.
        /// </summary>
        readonly static string clearCollectedTasksCommandText = @"
				DELETE FROM CollectedData
				WHERE DBNumber = @DBNumber";

        /// <summary>
        /// Has no DBNumber filter, so any task in the file that carries an item code makes the
        /// count positive.
        /// </summary>
        readonly static string itemIdPresentedCommandText = @"SELECT COUNT(*)
				FROM Tasks
				WHERE Tasks.ItemId is not null";

        /// <summary>
        /// The inner query sums quantities per pair of task and scanned barcode. The outer left
        /// join then attaches the task, so groups whose TaskId is NULL still come back, with the
        /// Tasks columns NULL. For example, the rows (task 5, A, 2), (task 5, A, 3) and (none, B,
        /// 1) give barcode A with 5 plus task 5's columns, and barcode B with 1 and no task data.
        /// </summary>
        readonly static string _getCollectedTasksCommandText =
            @"select Q.Barcode, Q.CollectedQty, Tasks.*
			from (
				select TaskId, Barcode, sum( CollectedData.CollectedQty ) as CollectedQty
				from CollectedData
				where CollectedData.DBNumber = @DBNumber
				group by TaskId, Barcode
			) as Q
			left join Tasks on Tasks.Id = Q.TaskId
			order by Tasks.Name";


        /// <summary>
        /// Used only by Dispose, to log which connection was closed.
        /// </summary>
        ILog _log = LogManager.GetLogger( "DataLayer" );
        /// <summary>
        /// Supplied by the caller. Dispose sets it to null, and that null makes a second Dispose do
        /// nothing.
        /// </summary>
        SqlCeConnection _connection = null;

        /// <summary>
        /// Each command is created once in the constructor and reused on every call. Each call
        /// rewrites its parameter values, which is why all access to these commands sits under
        /// _syncRoot.
        /// </summary>
        SqlCeCommand getSettingsCommand = null;
        SqlCeCommand setSettingsCommand = null;
        SqlCeCommand clearSettingsCommand = null;

        SqlCeCommand getTaskCommand = null;
        SqlCeCommand getTaskByItemIdCommand = null;
        SqlCeCommand getTaskByIdCommand = null;
        SqlCeCommand getTaskByIdJoinBarcodeCommand = null;
        SqlCeCommand getTasksBarcodesCommand = null;
        SqlCeCommand hasTasksCommand = null;
        SqlCeCommand hasCollectedTasksCommand = null;
        SqlCeCommand getTasksBarcodesWithCollectedDataCommand = null;
        SqlCeCommand getTasksItemIdsWithCollectedDataCommand = null;
        SqlCeCommand getDataRowIdsCommand = null;
        SqlCeCommand getFirstTaskBarcodeWithCollectedDataCommand = null;
        SqlCeCommand getFirstTaskItemIdWithCollectedDataCommand = null;
        SqlCeCommand getFirstDataRowIdCommand = null;
        SqlCeCommand getCollectedQtyCommand = null;
        SqlCeCommand getCollectedQtyByItemIdCommand = null;
        SqlCeCommand getCollectedQtyByIdCommand = null;
        SqlCeCommand addCollectedRowCommand = null;
        SqlCeCommand addCollectedRowByItemIdCommand = null;
        SqlCeCommand getCollectedRowsCommand = null;
        SqlCeCommand getCollectedRowsByItemIdCommand = null;
        SqlCeCommand hasCollectedRowsCommand = null;
        SqlCeCommand getCollectedRowQtyCommand = null;
        SqlCeCommand setCollectedRowQtyCommand = null;
        SqlCeCommand clearCollectedTasksCommand = null;
        SqlCeCommand itemIdPresentedCommand = null;
        SqlCeCommand _getCollectedTasksCommand = null;

        /// <summary>
        /// Guards the shared commands and their parameters. Monitor locks are reentrant, so GetTask
        /// and GetTasks can call the quantity methods, which lock this same object, from inside
        /// their own lock without blocking.
        /// </summary>
        object _syncRoot = new object();

        #region создание БД

        /// <summary>
        /// Создание пустой базы данных
        /// </summary>
        /// <param name="databaseFile">файл базы данных</param>
        /// <param name="connStr">строка подключения к базе</param>
        public static void CreateDatabase( string databaseFile, string connStr )
        {
            // Any exception thrown after the engine has created the file deletes that file and is
            // then rethrown, so no half-built database is left behind.
            try
            {
                using( SqlCeEngine builder = new SqlCeEngine( connStr ) )
                    builder.CreateDatabase();
                // The using block for the connection ends before the catch runs, so the file is
                // already closed when File.Delete reaches it.
                using( SqlCeConnection connection = new SqlCeConnection( connStr ) )
                {
                    // Settings is created empty and without a Language column. GetSettings
                    // therefore returns false until SetSettings writes a row, and the constructor
                    // adds Language the first time the file is opened.
                    connection.Open();

                    // таблица с настройками
                    Exec( connection, @"
						create table Settings
						(
							EnableQtyControl bit not null,
							ClearCollectedTasks bit not null,
							DownloadOriginalDB bit not null,
							AllowUnknownBarcodes bit not null constraint DF_Settings_AllowUnknownBarcodes default( 1 ),
							AutoSaveQty bit not null constraint DF_Settings_AutoSaveQty default( 0 )
						)" );

                    // таблица с заданиями
                    Exec( connection, @"
						create table Tasks
						(
							Id int identity not null constraint PK_Tasks primary key,
							DBNumber int not null,
							Barcode nvarchar(40) not null,
							Name nvarchar(500) not null,
							Unit nvarchar(500) null,
							GoodsDescription nvarchar(500) null,
							GoodsSeries nvarchar(500) null,
							Quality nvarchar(500) null,
							Price float null,
							Quantity float not null,
							ItemId nvarchar(100) null
						)" );
                    // Indexes the barcode column that GetTask and GetTasks filter on.
                    Exec( connection, @"
						create index IX_Tasks_Barcode on Tasks( Barcode )" );

                    // таблица с собранными данными
                    Exec( connection, @"
						create table CollectedData
						(
							Id int identity not null constraint PK_CollectedData primary key,
							DBNumber int not null,
							Barcode nvarchar(40) not null,
							CollectedQty float not null,
							ItemId nvarchar(100) null,
							TaskId int null
						)" );
                    // Matches the DBNumber and Barcode filter used by GetCollectedQty,
                    // GetCollectedRows and HasCollectedRows.
                    Exec( connection, @"
						create index IX_CollectedData_DBNumber_Barcode on CollectedData( DBNumber, Barcode )" );
                }
            }
            catch
            {
                File.Delete( databaseFile );
                throw;
            }
        }

        /// <summary>
        /// Runs one DDL statement on the given open connection through a command that is disposed
        /// right after use. Exceptions propagate to the catch in CreateDatabase.
        /// </summary>
        static void Exec( SqlCeConnection connection, string command )
        {
            using( SqlCeCommand cmd = new SqlCeCommand( command, connection ) )
                cmd.ExecuteNonQuery();
        }

        #endregion

        #region работа с настройками

        /// <summary>
        /// Получить настройки из таблицы Settings
        /// </summary>
        /// <param name="enableQtyControl">Включить контроль количества</param>
        /// <param name="clearCollectedTasks">Очищать перед началом каждой съемки</param>
        /// <param name="downloadOriginalDB">выгружать файл оригинала</param>
        /// <returns></returns>
        public bool GetSettings( ref bool enableQtyControl, ref bool clearCollectedTasks, ref bool downloadOriginalDB, ref bool allowUnknownBarcodes, ref bool autoSaveQty, ref string language )
        {
            // When Settings is empty, returns false and leaves every ref argument as it was passed
            // in. Otherwise it copies the first row and returns true. The bit columns are unboxed
            // straight to bool, while Language goes through EscapeNull so that a NULL becomes
            // null.
            lock( _syncRoot )
            using( SqlCeDataReader reader = getSettingsCommand.ExecuteReader() )
                if( reader.Read() )
                {
                    enableQtyControl = (bool)reader[ "EnableQtyControl" ];
                    clearCollectedTasks = (bool)reader[ "ClearCollectedTasks" ];
                    downloadOriginalDB = (bool)reader[ "DownloadOriginalDB" ];
                    allowUnknownBarcodes = (bool)reader[ "AllowUnknownBarcodes" ];
                    autoSaveQty = (bool)reader[ "AutoSaveQty" ];
                    language = EscapeNull<string>( reader[ "Language" ] );
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Установить настройки в таблице Settings
        /// </summary>
        /// <param name="enableQtyControl">Включить контроль количества</param>
        /// <param name="clearCollectedTasks">Очищать перед началом каждой съемки</param>
        /// <param name="downloadOriginalDB">выгружать файл оригинала</param>
        public void SetSettings( bool enableQtyControl, bool clearCollectedTasks, bool downloadOriginalDB, bool allowUnknownBarcodes, bool autoSaveQty, string language )
        {
            // Deleting first keeps Settings at one row. Running the insert alone would add a
            // further row, and GetSettings reads whichever row the query returns first.
            lock( _syncRoot )
            {
                clearSettingsCommand.ExecuteNonQuery();

                setSettingsCommand.Parameters[ "@EnableQtyControl" ].Value = enableQtyControl;
                setSettingsCommand.Parameters[ "@ClearCollectedTasks" ].Value = clearCollectedTasks;
                setSettingsCommand.Parameters[ "@DownloadOriginalDB" ].Value = downloadOriginalDB;
                setSettingsCommand.Parameters[ "@AllowUnknownBarcodes" ].Value = allowUnknownBarcodes;
                setSettingsCommand.Parameters[ "@AutoSaveQty" ].Value = autoSaveQty;
                setSettingsCommand.Parameters[ "@Language" ].Value = language;

                setSettingsCommand.ExecuteNonQuery();
            }
        }

        #endregion

        #region работа с заданиями

        public Task GetTask( string barcode )
        {
            // Returns null when no task has this barcode. When several do, only the first row read
            // becomes the Task. Its quantity is the barcode's total over all collected rows of
            // this DBNumber, whatever their ItemId.
            lock( _syncRoot )
            {
                getTaskCommand.Parameters[ "@Barcode" ].Value = barcode;
                getTaskCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;

                using( SqlCeDataReader reader = getTaskCommand.ExecuteReader() )
                {
                    Task task = null;
                    if( reader.Read() )
                        task = new Task( this, reader, GetCollectedQty( barcode ) );
                    return task;
                }
            }
        }

        public Task GetTaskByItemId( string itemId )
        {
            // Works like GetTask, but matches on the item code and takes the quantity summed by
            // that item code.
            lock( _syncRoot )
            {
                getTaskByItemIdCommand.Parameters[ "@ItemId" ].Value = itemId;
                getTaskByItemIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( var reader = getTaskByItemIdCommand.ExecuteReader() )
                {
                    Task task = null;
                    if( reader.Read() )
                        task = new Task( this, reader, GetCollectedQtyByItemId( itemId ) );
                    return task;
                }
            }
        }

        public Task GetTaskByCollectedRowId( int id, bool itemIdPresented )
        {
            lock( _syncRoot )
            {
                // itemIdPresented selects whether the collected row is joined to Tasks by item
                // code or by barcode. ItemIdPresented gives the value that matches the loaded
                // tasks.
                SqlCeCommand command = itemIdPresented ? getTaskByIdCommand : getTaskByIdJoinBarcodeCommand;
                command.Parameters[ "@ID" ].Value = id;
                command.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( SqlCeDataReader reader = command.ExecuteReader() )
                {
                    Task task = null;
                    if( reader.Read() )
                    {
                        // CollectedQty is the task's total over all its rows, as the forms
                        // take it, not the quantity of this one row.
                        task = new Task( this, reader, 0 );
                        task.RefreshCollectedQty();
                    }
                    return task;
                }
            }
        }

        public List<Task> GetCollectedTasks()
        {
            lock( _syncRoot )
            {
                // Builds one Task per group from the combined query. The quantity comes from the
                // group sum in the same row, so no extra quantity query runs per task.
                _getCollectedTasksCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;

                List<Task> tasks = new List<Task>();

                using( SqlCeDataReader reader = _getCollectedTasksCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        // CollectedQty is a not-null float column, so each group's sum is a
                        // non-null double and the direct unboxing holds.
                        tasks.Add( new Task( this, reader, (double)reader[ "CollectedQty" ] ) );
                    }
                }
                return tasks;
            }
        }

        /// <summary>
        /// Получить все задания с таким штрих-кодом
        /// </summary>
        /// <param name="barcode">штрих-код</param>
        /// <returns></returns>
        public IList<Task> GetTasks( string barcode )
        {
            // Returns an empty list, not null, when no task has this barcode.
            lock( _syncRoot )
            {
                getTaskCommand.Parameters[ "@Barcode" ].Value = barcode;
                getTaskCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( SqlCeDataReader reader = getTaskCommand.ExecuteReader() )
                {
                    List<Task> tasks = new List<Task>();
                    while( reader.Read() )
                    {
                        bool hasItemId;
                        try
                        {
                            reader.GetOrdinal( "ItemId" );
                            hasItemId = reader[ "ItemId" ] != DBNull.Value;
                        }
                        catch( Exception )
                        {
                            hasItemId = false;
                        }
                        // When the row has an item code the quantity is summed per item code,
                        // otherwise (no ItemId column, or NULL in it) per barcode. GetOrdinal
                        // throws for a missing column, and that throw selects the barcode sum.
                        tasks.Add( new Task( this, reader, hasItemId ? GetCollectedQtyByItemId( reader[ "ItemId" ].ToString() ) : GetCollectedQty( barcode ) ) );
                    }
                    return tasks;
                }
            }
        }

        public bool ItemIdPresented()
        {
            lock( _syncRoot )
            {
                // COUNT(*) always returns one int, so the direct cast never meets a NULL. Returns
                // true when any task in the file has an item code.
                var count = (int)itemIdPresentedCommand.ExecuteScalar();
                return count > 0;
            }
        }

        /// <summary>
        /// Получить список всех штрих-кодов заданий
        /// </summary>
        /// <returns></returns>
        public string[] GetTasksBarcodes()
        {
            lock( _syncRoot )
            {
                // Returns an empty array when no tasks are loaded. Barcode is declared not null,
                // so the string cast holds for every row.
                List<string> barcodes = new List<string>();
                getTasksBarcodesCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( SqlCeDataReader reader = getTasksBarcodesCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                        barcodes.Add( (string)reader[ "Barcode" ] );
                }
                return barcodes.ToArray();
            }
        }

        /// <summary>
        /// Проверить, есть ли заранее подгруженные задания
        /// </summary>
        /// <returns></returns>
        public bool HasTasks()
        {
            lock( _syncRoot )
            {
                // COUNT(*) is never NULL. The EscapeNull default of 0 only covers a null scalar.
                hasTasksCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                return EscapeNull<int>( hasTasksCommand.ExecuteScalar(), 0 ) > 0;
            }
        }

        /// <summary>
        /// Проверить, есть ли собранные данные по заданиям
        /// </summary>
        /// <returns></returns>
        public bool HasCollectedTasks()
        {
            lock( _syncRoot )
            {
                hasCollectedTasksCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                // True as soon as the TOP(1) query yields a row. No column of that row is read.
                using( SqlCeDataReader reader = hasCollectedTasksCommand.ExecuteReader() )
                {
                    return reader.Read();
                }
            }
        }

        /// <summary>
        /// Получить список штрих-кодов, по которым есть собранные данные
        /// </summary>
        /// <returns></returns>
        public string[] GetTasksBarcodesWithCollectedData()
        {
            lock( _syncRoot )
            {
                List<string> barcodes = new List<string>();
                getTasksBarcodesWithCollectedDataCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                // Each barcode appears once because of the grouping in the query text.
                using( SqlCeDataReader reader = getTasksBarcodesWithCollectedDataCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                        barcodes.Add( (string)reader[ "Barcode" ] );
                }
                return barcodes.ToArray();
            }
        }

        /// <summary>
        /// Получить список кодов товаров, по которым есть собранные данные
        /// </summary>
        /// <returns></returns>
        public string[] GetTasksItemIdsWithCollectedData()
        {
            lock( _syncRoot )
            {
                List<string> ItemIds = new List<string>();
                // The NULL group comes back as a null entry. For example, item codes X, X and NULL
                // give an array holding X and null.
                getTasksItemIdsWithCollectedDataCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( var reader = getTasksItemIdsWithCollectedDataCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                        ItemIds.Add( EscapeNull<string>( reader[ "ItemId" ] ) );
                }
                return ItemIds.ToArray();
            }
        }

        /// <summary>
        /// Получить список идентификаторов строк собранных данных
        /// </summary>
        /// <returns></returns>
        public int[] GetCollectedRowIds()
        {
            lock( _syncRoot )
            {
                List<int> dataIds = new List<int>();
                getDataRowIdsCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                // IDs come back in ascending order, which is the same order
                // GetFirstCollectedDataRowId starts from.
                using( SqlCeDataReader reader = getDataRowIdsCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                        dataIds.Add( (int)reader[ "ID" ] );
                }
                return dataIds.ToArray();
            }
        }

        /// <summary>
        /// Получить штрих-код задания, по которому есть собранные данные.
        /// Используется в режиме без подгрузки заданий
        /// </summary>
        /// <returns></returns>
        public string GetFirstTaskBarcodeWithCollectedData()
        {
            lock( _syncRoot )
            {
                // Reads only the first row the query yields, and the query text has no ORDER BY.
                // Returns null when there is no collected row.
                getFirstTaskBarcodeWithCollectedDataCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( SqlCeDataReader reader = getFirstTaskBarcodeWithCollectedDataCommand.ExecuteReader() )
                {
                    if( reader.Read() )
                        return EscapeNull<string>( reader[ "Barcode" ] );
                }
                return null;
            }
        }

        /// <summary>
        /// Получить код товара задания, по которому есть собранные данные.
        /// </summary>
        /// <returns></returns>
        public string GetFirstTaskItemIdWithCollectedData()
        {
            lock( _syncRoot )
            {
                // Returns null in two cases: when no row has been collected, and when the row with
                // the lowest ID has a NULL ItemId. The caller cannot tell these two cases apart.
                getFirstTaskItemIdWithCollectedDataCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( var reader = getFirstTaskItemIdWithCollectedDataCommand.ExecuteReader() )
                {
                    if( reader.Read() )
                        return EscapeNull<string>( reader[ "ItemId" ] );
                }
                return null;
            }
        }
        /// <summary>
        /// Получить идентификатор первой строки собранных данных.
        /// </summary>
        /// <returns></returns>
        public int? GetFirstCollectedDataRowId()
        {
            lock( _syncRoot )
            {
                // Returns null when nothing has been collected. Otherwise it returns the lowest
                // row ID, which is the same value GetCollectedRowIds lists first.
                getFirstDataRowIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                using( SqlCeDataReader reader = getFirstDataRowIdCommand.ExecuteReader() )
                {
                    if( reader.Read() )
                        return (int)reader[ "ID" ];
                }
                return null;
            }
        }

        /// <summary>
        /// Получить кол-во по данному штрих-коду
        /// </summary>
        /// <param name="barcode">штрих-код</param>
        /// <returns></returns>
        internal double GetCollectedQty( string barcode )
        {
            lock( _syncRoot )
            {
                // For example, rows of 2 and 3.5 under this barcode give 5.5, and a barcode with
                // no rows gives 0 rather than null.
                getCollectedQtyCommand.Parameters[ "@Barcode" ].Value = barcode;
                getCollectedQtyCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                return EscapeNull<double>( getCollectedQtyCommand.ExecuteScalar(), 0 );
            }
        }

        internal double GetCollectedQtyByItemId( string itemId )
        {
            lock( _syncRoot )
            {
                // Sums over every row that carries this item code, whatever its scanned barcode.
                // No matching row gives 0.
                getCollectedQtyByItemIdCommand.Parameters[ "@ItemId" ].Value = itemId;
                getCollectedQtyByItemIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                return EscapeNull<double>( getCollectedQtyByItemIdCommand.ExecuteScalar(), 0 );
            }
        }

        internal double GetCollectedQtyById( int id )
        {
            lock( _syncRoot )
            {
                // Returns that single row's quantity, or 0 when no row in this DBNumber has the
                // ID.
                getCollectedQtyByIdCommand.Parameters[ "@ID" ].Value = id;
                getCollectedQtyByIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                return EscapeNull<double>( getCollectedQtyByIdCommand.ExecuteScalar(), 0 );
            }
        }

        /// <summary>
        /// Добавить новую товарную позицию
        /// </summary>
        /// <param name="task">задание</param>
        /// <param name="barcode">штрих-код по факту сканирования</param>
        /// <param name="qty">количество, указанное пользователем</param>
        public void AddCollectedRow( Task task, string barcode, double qty )
        {
            lock( _syncRoot )
            {
                // Always uses the item-code insert. With no task, both ItemId and TaskId are
                // stored as NULL. With a task that lacks an item code, only ItemId is NULL. The
                // (object) casts give each ternary a common type with DBNull.Value.
                addCollectedRowByItemIdCommand.Parameters[ "@ItemId" ].Value = task != null && task.ItemId != null ? (object)task.ItemId : DBNull.Value;
                addCollectedRowByItemIdCommand.Parameters[ "@TaskId" ].Value = task == null ? DBNull.Value : (object)task.Id;
                // Stores the barcode as given, which can differ from the task's own barcode. The
                // column takes up to 40 characters and does not accept NULL.
                addCollectedRowByItemIdCommand.Parameters[ "@Barcode" ].Value = barcode;
                addCollectedRowByItemIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                addCollectedRowByItemIdCommand.Parameters[ "@CollectedQty" ].Value = qty;
                addCollectedRowByItemIdCommand.ExecuteNonQuery();
            }
        }

        public CollectedItem[] GetCollectedRows( string barcode )
        {
            lock( _syncRoot )
            {
                getCollectedRowsCommand.Parameters[ "@Barcode" ].Value = barcode;
                getCollectedRowsCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;

                List<CollectedItem> items = new List<CollectedItem>();

                // Each row is passed to the CollectedItem constructor while the reader is
                // positioned on it. The result is an empty array when no row matches.
                using( SqlCeDataReader reader = getCollectedRowsCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        items.Add( new CollectedItem( this, reader ) );
                    }
                }
                return items.ToArray();
            }
        }

        public CollectedItem[] GetCollectedRowsByItemId( string itemId )
        {
            lock( _syncRoot )
            {
                // Matches on item code instead of barcode, so it finds rows that were scanned
                // under different barcodes for the same item.
                getCollectedRowsByItemIdCommand.Parameters[ "@ItemId" ].Value = itemId;
                getCollectedRowsByItemIdCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;

                List<CollectedItem> items = new List<CollectedItem>();

                using( var reader = getCollectedRowsByItemIdCommand.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        items.Add( new CollectedItem( this, reader ) );
                    }
                }
                return items.ToArray();
            }
        }

        public bool HasCollectedRows( string barcode )
        {
            lock( _syncRoot )
            {
                hasCollectedRowsCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                hasCollectedRowsCommand.Parameters[ "@Barcode" ].Value = barcode;

                // Only checks whether Read succeeds. None of the selected columns are read.
                using( SqlCeDataReader reader = hasCollectedRowsCommand.ExecuteReader() )
                {
                    if( reader.Read() )
                        return true;
                }
                return false;
            }
        }



        internal double GetCollectedRowQty( int ID )
        {
            lock( _syncRoot )
            {
                getCollectedRowQtyCommand.Parameters[ "@ID" ].Value = ID;
                // The float column comes back boxed as a double, so it is unboxed directly.
                return (double)getCollectedRowQtyCommand.ExecuteScalar();
            }
        }

        internal void SetCollectedRowQty( int ID, double Qty )
        {
            lock( _syncRoot )
            {
                // Replaces the stored quantity. Totals from the GetCollectedQty methods then
                // reflect the new value.
                setCollectedRowQtyCommand.Parameters[ "@ID" ].Value = ID;
                setCollectedRowQtyCommand.Parameters[ "@NewQty" ].Value = Qty;
                setCollectedRowQtyCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Очистить собранные данные
        /// </summary>
        public void ClearCollectedData()
        {
            lock( _syncRoot )
            {
                // Deletes only the current DBNumber's collected rows, so HasCollectedTasks returns
                // false afterwards.
                clearCollectedTasksCommand.Parameters[ "@DBNumber" ].Value = _dbNumber;
                clearCollectedTasksCommand.ExecuteNonQuery();
            }
        }

        #endregion

        public void Dispose()
        {
            // Closes the connection, logs its connection string, and then drops the reference. The
            // log call has to come before the reference is set to null.
            lock( _syncRoot )
            {
                if( _connection != null )
                {
                    _connection.Close();
                    _log.DebugFormat( "Закрыта база данных: {0}", _connection.ConnectionString );
                    _connection = null;
                }
            }
        }

        internal static object EscapeNull( object dbValue, object defaultValue )
        {
            // Treats a null reference and DBNull.Value as missing alike. ExecuteScalar returns
            // null when there is no row and DBNull when the value is NULL.
            if( dbValue == null || dbValue == DBNull.Value )
                return defaultValue;
            else
                return dbValue;
        }

        internal static T EscapeNull<T>( object dbValue ) where T : class
        {
            // Overload resolution picks the generic two-argument EscapeNull with T inferred, so a
            // missing value becomes default(T), which is null here.
            return EscapeNull( dbValue, default( T ) );
        }

        internal static T EscapeNull<T>( object dbValue, T defaultValue )
        {
            // The cast unboxes, so T must be the exact stored type: COUNT(*) gives int and a float
            // column gives double. For example, EscapeNull<double>(DBNull.Value, 0) returns 0, and
            // EscapeNull<int>(5, 0) returns 5.
            if( dbValue == null || dbValue == DBNull.Value )
                return defaultValue;
            else
                return (T)dbValue;
        }

        /// <summary>
        /// Runs the ALTER only when information_schema.columns reports no column with this table
        /// and column name. Calling it on every open therefore changes the schema at most once per
        /// column.
        /// </summary>
        private void AddColumn( string tableName, string columnName, string columnType )
        {
            SqlCeCommand command = new SqlCeCommand( @"SELECT COUNT(*)
				FROM information_schema.columns
				WHERE table_name = @TableName AND column_name = @ColumnName" );
            command.Connection = _connection;
            command.Parameters.Add( "@TableName", tableName );
            command.Parameters.Add( "@ColumnName", columnName );

            // The first command is disposed before the variable is reused for the ALTER.
            bool columnPresent = EscapeNull<int>( command.ExecuteScalar(), 0 ) > 0;
            command.Dispose();
            if( !columnPresent )
            {
                // Table, column and type are spliced into the text because names and types cannot
                // be parameters. For example, the arguments Settings, Language and nvarchar(16)
                // give ALTER TABLE Settings ADD Language nvarchar(16).
                command = new SqlCeCommand( string.Format( "ALTER TABLE {0} ADD {1} {2}", tableName, columnName, columnType ) ) { Connection = _connection };
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }
    }
}

// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which has no build for Mono or Linux.
// An .sdf file here is an SQLite database reached through System.Data.SQLite; the commands take
// the SQL CE dialect the callers send and the readers return the types SQL CE returns.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		string _connectionString;
		internal SQLiteConnection Inner;

		public SqlCeConnection() { }

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}

		/// <summary>The file named by Data Source, quoted or not.</summary>
		public override string DataSource
		{
			get
			{
				var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString ?? "" };
				object path;
				return builder.TryGetValue("Data Source", out path) ? (string)path : "";
			}
		}

		public override string Database { get { return DataSource; } }
		public override string ServerVersion { get { return Inner == null ? null : Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

		/// <summary>Like SQL CE, a missing database file is an error: SqlCeEngine.CreateDatabase makes it.</summary>
		public override void Open()
		{
			if (!File.Exists(DataSource))
				throw new SqlCeException(string.Format("The database file cannot be found. [ Data Source = {0} ]", DataSource), null);
			Inner = Connect(DataSource);
			SqlCeException.Wrap(() => Inner.Open());
		}

		internal static SQLiteConnection Connect(string path)
		{
			return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path }.ToString());
		}

		public override void Close()
		{
			if (Inner != null)
				Inner.Dispose();
			Inner = null;
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return Inner.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlCeCommand(null, this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}

	public sealed class SqlCeEngine : IDisposable
	{
		readonly string _path;

		public SqlCeEngine(string connectionString)
		{
			_path = new SqlCeConnection(connectionString).DataSource;
		}

		/// <summary>Writes a new empty database file; an existing file is an error, as in SQL CE.</summary>
		public void CreateDatabase()
		{
			if (File.Exists(_path))
				throw new SqlCeException(string.Format("File already exists. [ {0} ]", _path), null);
			using (var connection = Connect())
				connection.Execute("pragma user_version = 1");
		}

		/// <summary>Compacts the database in place (the callers name the same file as destination).</summary>
		public void Compact(string connectionString)
		{
			using (var connection = Connect())
				connection.Execute("vacuum");
		}

		/// <summary>An SQLite file has one format only, so there is nothing to upgrade.</summary>
		public void Upgrade(string connectionString)
		{
		}

		SQLiteConnection Connect()
		{
			var connection = SqlCeConnection.Connect(_path);
			SqlCeException.Wrap(() => connection.Open());
			return connection;
		}

		public void Dispose() { }
	}

	static class SQLiteConnectionExtensions
	{
		public static void Execute(this SQLiteConnection connection, string sql)
		{
			using (var command = new SQLiteCommand(sql, connection))
				SqlCeException.Wrap(() => command.ExecuteNonQuery());
		}
	}

	[Serializable]
	public class SqlCeException : DbException
	{
		const int E_FAIL = unchecked((int)0x80004005);
		const int E_OUTOFMEMORY = unchecked((int)0x8007000E);

		public SqlCeException(string message, Exception inner) : base(message, inner)
		{
			var x = inner as SQLiteException;
			HResult = x != null && x.ResultCode == SQLiteErrorCode.NoMem ? E_OUTOFMEMORY : E_FAIL;
		}

		/// <summary>Runs an SQLite call, giving its failures the type SQL CE callers catch.</summary>
		internal static T Wrap<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (SQLiteException x)
			{
				throw new SqlCeException(x.Message, x);
			}
		}

		internal static void Wrap(Action call)
		{
			Wrap(() => { call(); return 0; });
		}
	}
}

// Stand-in for SQL Server Compact: a command in the SQL CE dialect, run by SQLite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeCommand : DbCommand
	{
		readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

		public SqlCeCommand() { }

		public SqlCeCommand(string commandText)
		{
			CommandText = commandText;
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new SqlCeConnection Connection { get; set; }
		public new SqlCeParameterCollection Parameters { get { return _parameters; } }

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set { Connection = (SqlCeConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
		/// <summary>
		/// The transaction set here is only stored: Build does not give it to the SQLiteCommand it
		/// runs, while an SQL CE command runs within the transaction it is given.
		/// </summary>
		protected override DbTransaction DbTransaction { get; set; }

		public override void Cancel() { }
		/// <summary>
		/// Prepare does nothing in this stub; SQL CE's Prepare creates a compiled version of the
		/// command on the data source.
		/// </summary>
		public override void Prepare() { }

		protected override DbParameter CreateDbParameter()
		{
			return new SqlCeParameter();
		}

		public new SqlCeDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
		{
			var command = Build();
			return new SqlCeDataReader(SqlCeException.Wrap(() => command.ExecuteReader(behavior)), command);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			using (var command = Build())
				return SqlCeException.Wrap(() => command.ExecuteNonQuery());
		}

		/// <summary>The first column of the first row, typed as by the reader (COUNT(*) is Int32).</summary>
		public override object ExecuteScalar()
		{
			using (var reader = ExecuteReader())
				return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
		}

		SQLiteCommand Build()
		{
			if (Connection == null || Connection.Inner == null)
				throw new InvalidOperationException("The connection is not open.");
			string sql = Translate(CommandText);
			// SQL CE matches parameter names ignoring case; SQLite does not.
			foreach (SqlCeParameter parameter in _parameters)
				if (parameter.ParameterName.StartsWith("@"))
					sql = Regex.Replace(sql, Regex.Escape(parameter.ParameterName) + @"\b", parameter.ParameterName.Replace("$", "$$"), Options);
			var command = new SQLiteCommand(sql, Connection.Inner);
			foreach (SqlCeParameter parameter in _parameters)
				command.Parameters.Add(new SQLiteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
			return command;
		}

		const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
		static readonly Regex Top = new Regex(@"\btop\s*\(\s*(\d+)\s*\)", Options);
		static readonly Regex Identity = new Regex(@"\b(big)?int\s+identity(\s*\(\s*\d+\s*,\s*\d+\s*\))?([^,()]*?\bprimary\s+key\b)?", Options);
		static readonly Regex Columns = new Regex(@"\binformation_schema\.columns\b", Options);

		/// <summary>
		/// SQL CE to SQLite: TOP(n) becomes LIMIT n; an identity column becomes SQLite's auto-numbered
		/// "integer" key (written "INTEGER" for bigint, which the reader keeps as Int64);
		/// information_schema.columns is read from the tables' own definitions.
		/// The key is AUTOINCREMENT: as in SQL CE, a deleted row's value is never given again (SQLite
		/// then keeps the table sqlite_sequence, which information_schema leaves out, as SQL CE would).
		/// </summary>
		internal static string Translate(string sql)
		{
			var top = Top.Match(sql);
			if (top.Success)
				sql = Top.Replace(sql, "", 1) + " limit " + top.Groups[1].Value;
			sql = Identity.Replace(sql, m => (m.Groups[1].Success ? "INTEGER" : "integer") + m.Groups[3].Value + (m.Groups[3].Success ? " autoincrement" : ""));
			return Columns.Replace(sql, @"(select m.name as table_name, c.name as column_name
				from sqlite_master m join pragma_table_info(m.name) c where m.type = 'table' and m.name not like 'sqlite\_%' escape '\')");
		}
	}

	public sealed class SqlCeParameter : DbParameter
	{
		public SqlCeParameter() { }

		public SqlCeParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary>
		/// The type argument is ignored in this stub, so the parameter's type stays at its default;
		/// SQL CE's constructor sets the parameter's SqlDbType from it.
		/// </summary>
		public SqlCeParameter(string parameterName, SqlDbType type, int size)
		{
			ParameterName = parameterName;
			Size = size;
		}

		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }
		public override void ResetDbType() { }
	}

	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

		public SqlCeParameter Add(string parameterName, SqlDbType type)
		{
			return Add(parameterName, type, 0);
		}

		public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
		{
			return Add(new SqlCeParameter(parameterName, type, size));
		}

		public SqlCeParameter Add(string parameterName, object value)
		{
			return Add(new SqlCeParameter(parameterName, value));
		}

		public SqlCeParameter Add(SqlCeParameter parameter)
		{
			_items.Add(parameter);
			return parameter;
		}

		public new SqlCeParameter this[string parameterName]
		{
			get { return (SqlCeParameter)GetParameter(parameterName); }
		}

		public override int Count { get { return _items.Count; } }
		public override object SyncRoot { get { return _items; } }
		public override bool IsFixedSize { get { return false; } }
		public override bool IsReadOnly { get { return false; } }
		public override bool IsSynchronized { get { return false; } }

		public override int Add(object value)
		{
			Add((SqlCeParameter)value);
			return _items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear() { _items.Clear(); }
		public override bool Contains(object value) { return _items.Contains((SqlCeParameter)value); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
		public override int IndexOf(object value) { return _items.IndexOf((SqlCeParameter)value); }

		public override int IndexOf(string parameterName)
		{
			return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value) { _items.Insert(index, (SqlCeParameter)value); }
		public override void Remove(object value) { _items.Remove((SqlCeParameter)value); }
		public override void RemoveAt(int index) { _items.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
		protected override DbParameter GetParameter(int index) { return _items[index]; }

		protected override DbParameter GetParameter(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException(parameterName);
			return _items[index];
		}

		protected override void SetParameter(int index, DbParameter value) { _items[index] = (SqlCeParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { SetParameter(IndexOf(parameterName), value); }
	}

	/// <summary>
	/// An empty adapter in this stub: unlike SQL CE's adapter, it has no constructor taking a
	/// command or a query and connection, and no SqlCeCommand-typed command properties.
	/// </summary>
	public sealed class SqlCeDataAdapter : DbDataAdapter
	{
	}
}

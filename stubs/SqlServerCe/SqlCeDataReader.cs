// Stand-in for SQL Server Compact: a reader over SQLite that gives the .NET types SQL CE gives.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataReader : DbDataReader
	{
		readonly SQLiteDataReader _inner;
		readonly SQLiteCommand _command;
		bool?[] _narrow;

		internal SqlCeDataReader(SQLiteDataReader inner, SQLiteCommand command)
		{
			_inner = inner;
			_command = command;
		}

		/// <summary>
		/// SQLite gives 64-bit integers where SQL CE gives Int32 (int columns, COUNT(*), SUM of ints);
		/// only bigint columns stay Int64. An identity column is SQLite's "integer" key, written
		/// "INTEGER" for bigint: SQLite reports both upper-cased, so the table's own text tells.
		/// </summary>
		bool Narrow(int ordinal)
		{
			if (_narrow == null)
				_narrow = new bool?[FieldCount];
			if (_narrow[ordinal] == null)
			{
				string declared = _inner.GetDataTypeName(ordinal) ?? "";
				if (declared == "INTEGER")
					using (var command = new SQLiteCommand("select sql from sqlite_master where type = 'table' and name = @table", _command.Connection))
					{
						command.Parameters.Add(new SQLiteParameter("@table", _inner.GetTableName(ordinal)));
						var column = new Regex(@"[(,]\s*[""\[]?" + Regex.Escape(_inner.GetOriginalName(ordinal)) + @"[""\]]?\s+(\w+)", RegexOptions.IgnoreCase);
						declared = column.Match(command.ExecuteScalar() as string ?? "").Groups[1].Value;
					}
				_narrow[ordinal] = declared != "INTEGER" && declared.IndexOf("bigint", StringComparison.OrdinalIgnoreCase) < 0;
			}
			return _narrow[ordinal].Value;
		}

		public override object GetValue(int ordinal)
		{
			object value = _inner.GetValue(ordinal);
			if (value is long && Narrow(ordinal) && (long)value >= int.MinValue && (long)value <= int.MaxValue)
				return (int)(long)value;
			return value;
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = _inner.GetFieldType(ordinal);
			return type == typeof(long) && Narrow(ordinal) ? typeof(int) : type;
		}

		/// <summary>Case-insensitive, first match; an absent column throws, as in SQL CE.</summary>
		public override int GetOrdinal(string name)
		{
			for (int i = 0; i < FieldCount; i++)
				if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
					return i;
			throw new IndexOutOfRangeException(name);
		}

		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override int Depth { get { return 0; } }
		public override int FieldCount { get { return _inner.FieldCount; } }
		public override bool HasRows { get { return _inner.HasRows; } }
		public override bool IsClosed { get { return _inner.IsClosed; } }
		public override int RecordsAffected { get { return _inner.RecordsAffected; } }
		public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
		public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
		public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
		public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

		public override bool Read()
		{
			return SqlCeException.Wrap(() => _inner.Read());
		}

		public override bool NextResult()
		{
			return SqlCeException.Wrap(() => _inner.NextResult());
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public override void Close()
		{
			_inner.Close();
			_command.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>
		/// These getters convert whatever value the column holds with Convert, so GetInt32 on a
		/// double or on a text of digits gives a number; SQL CE's typed getters throw
		/// InvalidCastException for a column of another type.
		/// </summary>
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
		public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}
	}
}

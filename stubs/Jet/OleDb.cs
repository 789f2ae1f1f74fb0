// Stand-in for the Jet OLE DB provider ("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=FILE") as
// System.Data.OleDb reaches it: the classes that Telsano.Data's AwDbData and AwDbExData use, with
// only the members they call, handing the work to SQLite through Mono.Data.Sqlite on the same file.
// They are declared in Telsano.Data, so they win over the callers' "using System.Data.OleDb;".
// "?" parameters bind by position; DbDataAdapter does Fill, FillSchema and Update over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace Telsano.Data
{
	/// <summary>
	/// A Jet database file as SQLite sees it.
	/// </summary>
	internal static class JetFile
	{
		/// <summary>
		/// Windows paths ("dir\file.mdb") go to the native library as they are, so the separators
		/// are turned into the local one.
		/// </summary>
		internal static string LocalPath(string fileName)
		{
			return fileName.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Opens an existing file; like Jet, a missing file is an error, not a new database.
		/// </summary>
		internal static SqliteConnection Open(string fileName, bool failIfMissing)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = LocalPath(fileName);
			builder.FailIfMissing = failIfMissing;
			SqliteConnection connection = new SqliteConnection(builder.ToString());
			connection.Open();
			return connection;
		}
	}

	public class OleDbConnection : DbConnection
	{
		private string _connectionString = "";
		internal SqliteConnection Inner = null;

		public override string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}

		public override string Database { get { return ""; } }

		/// <summary>
		/// The file that "Data Source=" names.
		/// </summary>
		public override string DataSource
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = _connectionString;
				return (string)builder["Data Source"];
			}
		}

		public override string ServerVersion { get { return SqliteConnection.SQLiteVersion; } }

		public override ConnectionState State
		{
			get { return Inner == null ? ConnectionState.Closed : Inner.State; }
		}

		public override void Open()
		{
			if (State != ConnectionState.Closed)
				throw new InvalidOperationException("The connection is already open.");
			Inner = JetFile.Open(DataSource, true);
		}

		public override void Close()
		{
			if (Inner != null)
				Inner.Dispose();
			Inner = null;
		}

		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
		protected override DbCommand CreateDbCommand() { throw new NotSupportedException(); }
	}

	public class OleDbCommand : DbCommand
	{
		private DbConnection _connection = null;
		private OleDbParameterCollection _parameters = new OleDbParameterCollection();
		private SqliteCommand _inner = null;

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; } = CommandType.Text;
		// None: DbDataAdapter.Update runs ExecuteNonQuery and checks its affected-row count.
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public override bool DesignTimeVisible { get; set; }
		protected override DbConnection DbConnection { get { return _connection; } set { _connection = value; } }
		protected override DbTransaction DbTransaction { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

		public new OleDbParameterCollection Parameters { get { return _parameters; } }

		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }

		public override int ExecuteNonQuery()
		{
			return sqliteCommand().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return sqliteCommand().ExecuteScalar();
		}

		public new OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(ExecuteDbDataReader(CommandBehavior.Default));
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return sqliteCommand().ExecuteReader(behavior);
		}

		/// <summary>
		/// The SQLite command for this text and these parameter values, bound by position (their
		/// names are not used). The one made before is disposed, so its statements are released.
		/// </summary>
		private SqliteCommand sqliteCommand()
		{
			if (_inner != null)
				_inner.Dispose();
			_inner = new SqliteCommand(CommandText, ((OleDbConnection)_connection).Inner);
			foreach (OleDbParameter parameter in _parameters)
			{
				SqliteParameter sqliteParameter = new SqliteParameter();
				sqliteParameter.Value = parameter.Value;
				_inner.Parameters.Add(sqliteParameter);
			}
			return _inner;
		}
	}

	public class OleDbDataAdapter : DbDataAdapter
	{
		public new OleDbCommand SelectCommand
		{
			get { return (OleDbCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new OleDbCommand InsertCommand
		{
			get { return (OleDbCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new OleDbCommand UpdateCommand
		{
			get { return (OleDbCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		public new OleDbCommand DeleteCommand
		{
			get { return (OleDbCommand)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}
	}

	public class OleDbDataReader
	{
		private DbDataReader _reader;

		internal OleDbDataReader(DbDataReader reader)
		{
			_reader = reader;
		}

		public object this[string name] { get { return _reader[name]; } }

		public bool Read()
		{
			return _reader.Read();
		}

		public void Close()
		{
			_reader.Close();
		}
	}

	public class OleDbParameter : DbParameter
	{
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

	public class OleDbParameterCollection : DbParameterCollection
	{
		private List<OleDbParameter> _list = new List<OleDbParameter>();

		/// <summary>
		/// The callers pass the column's Type as the value; DbDataAdapter sets the row's value
		/// from SourceColumn before each command runs.
		/// </summary>
		public OleDbParameter Add(string parameterName, object value)
		{
			return AddWithValue(parameterName, value);
		}

		public OleDbParameter AddWithValue(string parameterName, object value)
		{
			OleDbParameter parameter = new OleDbParameter();
			parameter.ParameterName = parameterName;
			parameter.Value = value;
			_list.Add(parameter);
			return parameter;
		}

		public override int Count { get { return _list.Count; } }
		public override object SyncRoot { get { return _list; } }
		public override int Add(object value) { _list.Add((OleDbParameter)value); return _list.Count - 1; }
		public override void AddRange(Array values) { foreach (object value in values) Add(value); }
		public override void Clear() { _list.Clear(); }
		public override bool Contains(object value) { return _list.Contains((OleDbParameter)value); }
		public override bool Contains(string value) { return IndexOf(value) != -1; }
		public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
		public override int IndexOf(object value) { return _list.IndexOf((OleDbParameter)value); }
		public override int IndexOf(string parameterName) { return _list.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { _list.Insert(index, (OleDbParameter)value); }
		public override void Remove(object value) { _list.Remove((OleDbParameter)value); }
		public override void RemoveAt(int index) { _list.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { _list.RemoveAt(IndexOf(parameterName)); }
		protected override DbParameter GetParameter(int index) { return _list[index]; }
		protected override DbParameter GetParameter(string parameterName) { return _list[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { _list[index] = (OleDbParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { _list[IndexOf(parameterName)] = (OleDbParameter)value; }
	}
}

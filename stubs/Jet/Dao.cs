// Stand-in for the DAO library (the "dao" namespace of its COM interop) as Telsano.Data.AwDao calls
// it, written from those calls: the same SQLite files as the OLE DB stand-in (OleDb.cs), through
// Mono.Data.Sqlite. A text database ("Text;") is a folder of CSV files read with its schema.ini.
// Kept in the file itself: database properties in MSysDbProperties; a field that allows no
// zero-length string as two triggers; a design master's rows as s_GUID and s_Generation (their
// version) with MSysTombstone for deleted rows, which is what MakeReplica copies and Synchronize
// merges.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Telsano.Data;

namespace dao
{
	public enum DataTypeEnum { dbBoolean = 1, dbByte = 2, dbInteger = 3, dbLong = 4, dbCurrency = 5, dbSingle = 6, dbDouble = 7, dbDate = 8, dbText = 10, dbLongBinary = 11, dbMemo = 12, dbGUID = 15 }
	public enum DatabaseTypeEnum { dbEncrypt = 2 }
	public enum RecordsetTypeEnum { dbOpenDynaset = 2 }
	public enum RecordsetOptionEnum { dbConsistent = 32 }
	public enum LockTypeEnum { dbOptimistic = 3 }
	public enum FieldAttributeEnum { dbAutoIncrField = 16, dbSystemField = 8192 }
	public enum SynchronizeTypeEnum { dbRepImpExpChanges = 4 }

	public class DBEngine
	{
		private Workspace[] _workspaces = new Workspace[] { new Workspace() };

		public Workspace[] Workspaces { get { return _workspaces; } }

		/// <summary>
		/// Writes a compacted copy of src to dst, which must not exist yet.
		/// </summary>
		public void CompactDatabase(string src, string dst)
		{
			Database database = new Database(JetFile.Open(src, true));
			try
			{
				database.Run("VACUUM INTO ?", JetFile.LocalPath(dst));
			}
			finally
			{
				database.Close();
			}
		}
	}

	public class DBEngineClass : DBEngine { }

	public class Workspace
	{
		private List<Database> _databases = new List<Database>();

		public Database OpenDatabase(string name)
		{
			return OpenDatabase(name, false, false, "");
		}

		public Database OpenDatabase(string name, bool exclusive)
		{
			return OpenDatabase(name, exclusive, false, "");
		}

		/// <summary>
		/// With "Text;" in connect, name is a folder opened as a text database. Exclusive holds the
		/// file locked until Close, so no one else can open it meanwhile.
		/// </summary>
		public Database OpenDatabase(string name, object exclusive, object readOnly, object connect)
		{
			Database database;
			if (connect is string && ((string)connect).StartsWith("Text;"))
			{
				if (!Directory.Exists(JetFile.LocalPath(name)))
					throw new DirectoryNotFoundException(name);
				database = new Database(null);
			}
			else
			{
				database = new Database(JetFile.Open(name, true));
				if (exclusive is bool && (bool)exclusive)
					database.Run("PRAGMA locking_mode = EXCLUSIVE; BEGIN EXCLUSIVE; COMMIT");
			}
			_databases.Add(database);
			return database;
		}

		/// <summary>
		/// The locale and the options (encryption) have no SQLite counterpart here and are not kept.
		/// </summary>
		public Database CreateDatabase(string name, string locale, DatabaseTypeEnum option)
		{
			if (File.Exists(JetFile.LocalPath(name)))
				throw new IOException("Database already exists: " + name);
			Database database = new Database(JetFile.Open(name, false));
			_databases.Add(database);
			return database;
		}

		public void Close()
		{
			foreach (Database database in _databases)
				database.Close();
			_databases.Clear();
		}
	}

	public class Database
	{
		private const string TOMBSTONE = "MSysTombstone";
		private SqliteConnection _connection;

		internal Database(SqliteConnection connection)
		{
			_connection = connection;
		}

		public TableDefs TableDefs { get { return new TableDefs(this); } }

		public Properties Properties { get { return new Properties(this); } }

		public Property CreateProperty(string name, DataTypeEnum type, object value, object ddl)
		{
			Property property = new Property(null, name, type);
			property.Value = value;
			return property;
		}

		public Recordset OpenRecordset(string name, RecordsetTypeEnum type, RecordsetOptionEnum options, LockTypeEnum lockEdit)
		{
			return new Recordset(TableDefs[name].Fields);
		}

		/// <summary>
		/// "INSERT INTO table SELECT * FROM [Text;database=folder].file" imports a CSV file; any
		/// other query goes to SQLite as it is.
		/// </summary>
		public void Execute(string query, object options)
		{
			Match match = Regex.Match(query, @"^\s*INSERT\s+INTO\s+(\S+)\s+SELECT\s+\*\s+FROM\s+\[Text;database=(.*)\]\.(.+?)\s*$", RegexOptions.IgnoreCase);
			if (match.Success)
				importCsv(match.Groups[1].Value.Trim('[', ']'), match.Groups[2].Value, match.Groups[3].Value);
			else
				Run(query);
		}

		/// <summary>
		/// Only a design master or a replica can make a replica: a copy with the same rows, their
		/// versions and tombstones. The description is not kept.
		/// </summary>
		public void MakeReplica(string pathName, string description)
		{
			if (!isReplicable())
				throw new InvalidOperationException("The database is not a design master or a replica.");
			Run("VACUUM INTO ?", JetFile.LocalPath(pathName));
		}

		/// <summary>
		/// Both ways: in every replicated table a row (by s_GUID) goes to the side that holds an
		/// older version of it, or its tombstone does; on equal versions this database wins.
		/// </summary>
		public void Synchronize(string dbPathName, SynchronizeTypeEnum exchange)
		{
			Database other = new Database(JetFile.Open(dbPathName, true));
			try
			{
				if (!isReplicable() || !other.isReplicable())
					throw new InvalidOperationException("Both databases must be a design master or a replica.");
				foreach (string table in userTables())
				{
					if (hasColumn(table, "s_GUID") && other.hasColumn(table, "s_GUID"))
						synchronize(other, table);
				}
			}
			finally
			{
				other.Close();
			}
		}

		public void Close()
		{
			if (_connection != null)
				_connection.Dispose();
			_connection = null;
		}

		internal int Run(string sql, params object[] values)
		{
			using (SqliteCommand command = sqliteCommand(sql, values))
				return command.ExecuteNonQuery();
		}

		internal DataTable Query(string sql, params object[] values)
		{
			DataTable table = new DataTable();
			using (SqliteCommand command = sqliteCommand(sql, values))
				new SqliteDataAdapter(command).Fill(table);
			return table;
		}

		private SqliteCommand sqliteCommand(string sql, object[] values)
		{
			SqliteCommand command = new SqliteCommand(sql, _connection);
			foreach (object value in values)
			{
				SqliteParameter parameter = new SqliteParameter();
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		internal List<string> Tables(string nameNotLike)
		{
			return Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE ? ORDER BY name", nameNotLike)
				.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
		}

		private List<string> userTables()
		{
			return Tables("MSys%");
		}

		private bool hasColumn(string table, string column)
		{
			return 0 < Query("SELECT name FROM pragma_table_info(?) WHERE name = ?", table, column).Rows.Count;
		}

		private bool isReplicable()
		{
			return Tables("").Contains(TOMBSTONE);
		}

		internal void AppendProperty(Property property)
		{
			Run("CREATE TABLE IF NOT EXISTS MSysDbProperties (Name TEXT PRIMARY KEY COLLATE NOCASE, Type INT, Value)");
			// An existing name breaks the primary key: "already exists", as DAO says.
			Run("INSERT INTO MSysDbProperties VALUES (?, ?, ?)", property.Name, (int)property.Type, property.Value);
			property.Database = this;
			propertyChanged(property.Name, property.Value);
		}

		internal Property GetProperty(string name)
		{
			DataTable table = Query("SELECT Name, Type FROM MSysDbProperties WHERE Name = ?", name);
			if (table.Rows.Count == 0)
				throw new ArgumentException("Property not found: " + name);
			return new Property(this, (string)table.Rows[0][0], (DataTypeEnum)Convert.ToInt32(table.Rows[0][1]));
		}

		internal object GetPropertyValue(Property property)
		{
			object value = Query("SELECT Value FROM MSysDbProperties WHERE Name = ?", property.Name).Rows[0][0];
			return property.Type == DataTypeEnum.dbBoolean ? Convert.ToBoolean(value) : value;
		}

		internal void SetPropertyValue(Property property, object value)
		{
			Run("UPDATE MSysDbProperties SET Value = ? WHERE Name = ?", value, property.Name);
			propertyChanged(property.Name, value);
		}

		/// <summary>
		/// ReplicableBool set true makes the database a design master: each table gets s_GUID (the
		/// row's id across replicas) and s_Generation (its version, raised on every change), and a
		/// deleted row leaves its tombstone.
		/// </summary>
		private void propertyChanged(string name, object value)
		{
			if (name != "ReplicableBool" || !Convert.ToBoolean(value))
				return;
			Run("CREATE TABLE IF NOT EXISTS " + TOMBSTONE + " (TableName TEXT, s_GUID GUID, s_Generation INT, PRIMARY KEY (TableName, s_GUID))");
			foreach (string table in userTables())
			{
				if (hasColumn(table, "s_GUID"))
					continue;
				string t = "[" + table + "]";
				Run("ALTER TABLE " + t + " ADD COLUMN s_GUID GUID");
				Run("ALTER TABLE " + t + " ADD COLUMN s_Generation INT");
				Run("UPDATE " + t + " SET s_GUID = randomblob(16), s_Generation = 1");
				Run("CREATE TRIGGER [" + table + "_s_Insert] AFTER INSERT ON " + t + " WHEN NEW.s_GUID IS NULL BEGIN"
					+ " UPDATE " + t + " SET s_GUID = randomblob(16), s_Generation = 1 WHERE rowid = NEW.rowid; END");
				// Writers that know nothing of the system fields may write them back as they read them.
				Run("CREATE TRIGGER [" + table + "_s_Update] AFTER UPDATE ON " + t + " WHEN OLD.s_GUID IS NOT NULL BEGIN"
					+ " UPDATE " + t + " SET s_GUID = OLD.s_GUID, s_Generation = OLD.s_Generation + 1 WHERE rowid = NEW.rowid; END");
				Run("CREATE TRIGGER [" + table + "_s_Delete] AFTER DELETE ON " + t + " BEGIN"
					+ " INSERT OR REPLACE INTO " + TOMBSTONE + " VALUES ('" + table + "', OLD.s_GUID, OLD.s_Generation + 1); END");
			}
		}

		/// <summary>
		/// The table's rows and tombstones by s_GUID.
		/// </summary>
		private Dictionary<Guid, DataRow> versions(string table)
		{
			DataTable tombstones = Query("SELECT * FROM " + TOMBSTONE + " WHERE TableName = ?", table);
			tombstones.TableName = TOMBSTONE;
			return Query("SELECT * FROM [" + table + "]").Rows.Cast<DataRow>().Concat(tombstones.Rows.Cast<DataRow>())
				.ToDictionary(r => (Guid)r["s_GUID"]);
		}

		private void synchronize(Database other, string table)
		{
			Dictionary<Guid, DataRow> mine = versions(table);
			Dictionary<Guid, DataRow> theirs = other.versions(table);
			foreach (Guid id in mine.Keys.Union(theirs.Keys).ToList())
			{
				DataRow a;
				DataRow b;
				mine.TryGetValue(id, out a);
				theirs.TryGetValue(id, out b);
				long versionA = a == null ? -1 : Convert.ToInt64(a["s_Generation"]);
				long versionB = b == null ? -1 : Convert.ToInt64(b["s_Generation"]);
				if (versionA > versionB || (versionA == versionB && (a.Table.TableName != b.Table.TableName || !a.ItemArray.SequenceEqual(b.ItemArray))))
					other.apply(table, a);
				else if (versionB > versionA)
					apply(table, b);
			}
		}

		private void apply(string table, DataRow row)
		{
			// The delete leaves a tombstone, which the row or the winning tombstone replaces.
			Run("DELETE FROM [" + table + "] WHERE s_GUID = ?", row["s_GUID"]);
			if (row.Table.TableName == TOMBSTONE)
			{
				Run("INSERT OR REPLACE INTO " + TOMBSTONE + " VALUES (?, ?, ?)", table, row["s_GUID"], row["s_Generation"]);
			}
			else
			{
				Run("DELETE FROM " + TOMBSTONE + " WHERE TableName = ? AND s_GUID = ?", table, row["s_GUID"]);
				string columns = string.Join(", ", row.Table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
				string marks = string.Join(", ", row.Table.Columns.Cast<DataColumn>().Select(c => "?"));
				Run("INSERT INTO [" + table + "] (" + columns + ") VALUES (" + marks + ")", row.ItemArray);
			}
		}

		/// <summary>
		/// The text driver's part: the file is read as CSV the way its section of the folder's
		/// schema.ini says (ColNameHeader, CharacterSet, ColN names); its columns go to the table's
		/// columns of the same names, turned into their types. All lines or none are inserted.
		/// </summary>
		private void importCsv(string table, string folder, string file)
		{
			folder = JetFile.LocalPath(folder);
			Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string schemaIni = Path.Combine(folder, "schema.ini");
			if (File.Exists(schemaIni))
			{
				string section = "";
				foreach (string line in File.ReadAllLines(schemaIni))
				{
					if (line.StartsWith("["))
						section = line.Trim().Trim('[', ']');
					else if (section.Equals(file, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
						settings[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
				}
			}

			string value;
			int codePage;
			Encoding encoding = settings.TryGetValue("CharacterSet", out value) && int.TryParse(value, out codePage) ? Encoding.GetEncoding(codePage) : Encoding.Default;
			List<List<string>> lines = parseCsv(File.ReadAllText(Path.Combine(folder, file), encoding));
			bool header = !settings.TryGetValue("ColNameHeader", out value) || value.Equals("True", StringComparison.OrdinalIgnoreCase);
			List<string> names = new List<string>();
			for (int i = 1; settings.TryGetValue("Col" + i, out value); i++)
				names.Add(value.Split(' ')[0]);
			if (names.Count == 0)
				names = header && 0 < lines.Count ? lines[0] : Enumerable.Range(1, lines.Max(l => l.Count)).Select(i => "F" + i).ToList();

			Dictionary<string, DataTypeEnum> types = TableDefs[table].Fields.List.ToDictionary(f => f.Name, f => (DataTypeEnum)f.Type, StringComparer.OrdinalIgnoreCase);
			using (SqliteTransaction transaction = _connection.BeginTransaction())
			{
				foreach (List<string> fields in lines.Skip(header ? 1 : 0))
				{
					List<string> columns = names.Take(fields.Count).ToList();
					object[] values = columns.Select((c, i) => csvValue(fields[i], types.ContainsKey(c) ? types[c] : DataTypeEnum.dbText)).ToArray();
					Run("INSERT INTO [" + table + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES ("
						+ string.Join(", ", columns.Select(c => "?")) + ")", values);
				}
				transaction.Commit();
			}
		}

		/// <summary>
		/// Lines of fields; a field in double quotes may hold commas, line breaks and doubled quotes.
		/// Blank lines are skipped.
		/// </summary>
		private static List<List<string>> parseCsv(string text)
		{
			List<List<string>> lines = new List<List<string>>();
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i <= text.Length; i++)
			{
				char c = i < text.Length ? text[i] : '\n';
				if (quoted)
				{
					if (c != '"')
						field.Append(c);
					else if (i + 1 < text.Length && text[i + 1] == '"')
						field.Append(text[++i]);
					else
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (c == ',' || c == '\n')
				{
					fields.Add(field.ToString());
					field.Length = 0;
					if (c == '\n')
					{
						if (1 < fields.Count || fields[0] != "")
							lines.Add(fields);
						fields = new List<string>();
					}
				}
				else if (c != '\r')
					field.Append(c);
			}
			return lines;
		}

		/// <summary>
		/// An empty field is Null.
		/// </summary>
		private static object csvValue(string text, DataTypeEnum type)
		{
			bool value;
			if (text == "")
				return DBNull.Value;
			switch (type)
			{
				case DataTypeEnum.dbBoolean:
					return bool.TryParse(text, out value) ? value : long.Parse(text) != 0;
				case DataTypeEnum.dbByte:
				case DataTypeEnum.dbInteger:
				case DataTypeEnum.dbLong:
					return long.Parse(text);
				case DataTypeEnum.dbCurrency:
					return decimal.Parse(text);
				case DataTypeEnum.dbSingle:
				case DataTypeEnum.dbDouble:
					return double.Parse(text);
				case DataTypeEnum.dbDate:
					return DateTime.Parse(text);
				case DataTypeEnum.dbGUID:
					return new Guid(text);
				default:
					return text;
			}
		}
	}

	public class TableDefs
	{
		private Database _database;
		private List<string> _names;

		internal TableDefs(Database database)
		{
			_database = database;
			_names = database.Tables("sqlite%");
		}

		public int Count { get { return _names.Count; } }

		public TableDef this[int index] { get { return new TableDef(_database, _names[index]); } }

		public TableDef this[string name]
		{
			get
			{
				string found = _names.Find(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (found == null)
					throw new ArgumentException("Item not found in this collection: " + name);
				return new TableDef(_database, found);
			}
		}
	}

	public class TableDef
	{
		private Database _database;
		private string _name;

		internal TableDef(Database database, string name)
		{
			_database = database;
			_name = name;
		}

		public Fields Fields { get { return new Fields(_database, _name); } }
	}

	public class Fields
	{
		internal List<Field> List = new List<Field>();

		internal Fields(Database database, string table)
		{
			DataTable info = database.Query("SELECT name, type, pk FROM pragma_table_info(?)", table);
			foreach (DataRow row in info.Rows)
			{
				// SQLite numbers a one-column INTEGER PRIMARY KEY itself, as an AutoNumber.
				bool autoIncrement = Convert.ToInt64(row["pk"]) == 1 && info.Select("pk > 0").Length == 1 && ((string)row["type"]).ToUpper() == "INTEGER";
				List.Add(new Field(database, table, (string)row["name"], (string)row["type"], autoIncrement));
			}
		}

		public int Count { get { return List.Count; } }

		public Field this[int index] { get { return List[index]; } }
	}

	public class Field
	{
		private Database _database;
		private string _table;
		private string _type;
		private bool _autoIncrement;

		internal Field(Database database, string table, string name, string type, bool autoIncrement)
		{
			_database = database;
			_table = table;
			Name = name;
			_type = type;
			_autoIncrement = autoIncrement;
		}

		public string Name { get; private set; }

		/// <summary>
		/// The DataTypeEnum value that the column's declared type names.
		/// </summary>
		public short Type
		{
			get
			{
				switch (_type.Split('(', ' ')[0].ToUpper())
				{
					case "BIT": case "BOOLEAN": case "YESNO": return (short)DataTypeEnum.dbBoolean;
					case "BYTE": case "TINYINT": return (short)DataTypeEnum.dbByte;
					case "SHORT": case "SMALLINT": return (short)DataTypeEnum.dbInteger;
					case "LONG": case "INT": case "INTEGER": return (short)DataTypeEnum.dbLong;
					case "CURRENCY": case "MONEY": return (short)DataTypeEnum.dbCurrency;
					case "SINGLE": case "REAL": return (short)DataTypeEnum.dbSingle;
					case "DOUBLE": case "FLOAT": return (short)DataTypeEnum.dbDouble;
					case "DATETIME": case "DATE": return (short)DataTypeEnum.dbDate;
					case "BLOB": case "LONGBINARY": return (short)DataTypeEnum.dbLongBinary;
					case "MEMO": case "LONGTEXT": return (short)DataTypeEnum.dbMemo;
					case "GUID": case "UNIQUEIDENTIFIER": return (short)DataTypeEnum.dbGUID;
					default: return (short)DataTypeEnum.dbText;
				}
			}
		}

		/// <summary>
		/// The length in the declared type, as in TEXT(50); 0 when it has none.
		/// </summary>
		public int Size
		{
			get
			{
				Match match = Regex.Match(_type, @"\((\d+)\)");
				return match.Success ? int.Parse(match.Groups[1].Value) : 0;
			}
		}

		/// <summary>
		/// The replication fields are system fields.
		/// </summary>
		public int Attributes
		{
			get
			{
				int attributes = 0;
				if (Name == "s_GUID" || Name == "s_Generation")
					attributes |= (int)FieldAttributeEnum.dbSystemField;
				if (_autoIncrement)
					attributes |= (int)FieldAttributeEnum.dbAutoIncrField;
				return attributes;
			}
		}

		private string trigger { get { return "NoZeroLength_" + _table + "_" + Name; } }

		/// <summary>
		/// False is kept as triggers that refuse "" in the column.
		/// </summary>
		public bool AllowZeroLength
		{
			get
			{
				return Convert.ToInt64(_database.Query("SELECT COUNT(*) FROM sqlite_master WHERE type = 'trigger' AND name = ?", trigger + "_Insert").Rows[0][0]) == 0;
			}
			set
			{
				_database.Run("DROP TRIGGER IF EXISTS [" + trigger + "_Insert]; DROP TRIGGER IF EXISTS [" + trigger + "_Update]");
				if (!value)
				{
					string check = " ON [" + _table + "] WHEN NEW.[" + Name + "] = '' BEGIN SELECT RAISE(ABORT, 'Field " + Name + " cannot be a zero-length string.'); END";
					_database.Run("CREATE TRIGGER [" + trigger + "_Insert] BEFORE INSERT" + check + "; CREATE TRIGGER [" + trigger + "_Update] BEFORE UPDATE OF [" + Name + "]" + check);
				}
			}
		}
	}

	public class Properties
	{
		private Database _database;

		internal Properties(Database database)
		{
			_database = database;
		}

		public void Append(Property property)
		{
			_database.AppendProperty(property);
		}

		public Property this[string name] { get { return _database.GetProperty(name); } }
	}

	public class Property
	{
		internal Database Database;
		internal string Name;
		internal DataTypeEnum Type;
		private object _value;

		internal Property(Database database, string name, DataTypeEnum type)
		{
			Database = database;
			Name = name;
			Type = type;
		}

		/// <summary>
		/// A property that is not appended yet keeps its value itself.
		/// </summary>
		public object Value
		{
			get { return Database == null ? _value : Database.GetPropertyValue(this); }
			set
			{
				if (Database == null)
					_value = value;
				else
					Database.SetPropertyValue(this, value);
			}
		}
	}

	public class Recordset
	{
		private Fields _fields;

		internal Recordset(Fields fields)
		{
			_fields = fields;
		}

		public Fields Fields { get { return _fields; } }

		public void Close() { }
	}
}

// SKELETON, to be replaced: stand-in for the DAO COM library on SQLite.
using System;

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
		public Workspace[] Workspaces { get { throw new NotImplementedException(); } }
		public void CompactDatabase(string src, string dst) { throw new NotImplementedException(); }
	}
	public class DBEngineClass : DBEngine { }
	public class Workspace
	{
		public Database OpenDatabase(string name) { throw new NotImplementedException(); }
		public Database OpenDatabase(string name, bool exclusive) { throw new NotImplementedException(); }
		public Database OpenDatabase(string name, object exclusive, object readOnly, object connect) { throw new NotImplementedException(); }
		public Database CreateDatabase(string name, string locale, DatabaseTypeEnum option) { throw new NotImplementedException(); }
		public void Close() { throw new NotImplementedException(); }
	}
	public class Database
	{
		public TableDefs TableDefs { get { throw new NotImplementedException(); } }
		public Properties Properties { get { throw new NotImplementedException(); } }
		public Property CreateProperty(string name, DataTypeEnum type, object value, object ddl) { throw new NotImplementedException(); }
		public Recordset OpenRecordset(string name, RecordsetTypeEnum type, RecordsetOptionEnum options, LockTypeEnum lockEdit) { throw new NotImplementedException(); }
		public void Execute(string query, object options) { throw new NotImplementedException(); }
		public void MakeReplica(string pathName, string description) { throw new NotImplementedException(); }
		public void Synchronize(string dbPathName, SynchronizeTypeEnum exchange) { throw new NotImplementedException(); }
		public void Close() { throw new NotImplementedException(); }
	}
	public class TableDefs
	{
		public int Count { get { throw new NotImplementedException(); } }
		public TableDef this[int index] { get { throw new NotImplementedException(); } }
		public TableDef this[string name] { get { throw new NotImplementedException(); } }
	}
	public class TableDef { public Fields Fields { get { throw new NotImplementedException(); } } }
	public class Fields
	{
		public int Count { get { throw new NotImplementedException(); } }
		public Field this[int index] { get { throw new NotImplementedException(); } }
	}
	public class Field
	{
		public string Name { get { throw new NotImplementedException(); } }
		public short Type { get { throw new NotImplementedException(); } }
		public int Size { get { throw new NotImplementedException(); } }
		public int Attributes { get { throw new NotImplementedException(); } }
		public bool AllowZeroLength { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}
	public class Properties
	{
		public void Append(Property property) { throw new NotImplementedException(); }
		public Property this[string name] { get { throw new NotImplementedException(); } }
	}
	public class Property { public object Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } } }
	public class Recordset
	{
		public Fields Fields { get { throw new NotImplementedException(); } }
		public void Close() { throw new NotImplementedException(); }
	}
}

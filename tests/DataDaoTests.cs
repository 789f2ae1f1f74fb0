/*
 * Tests AwDao's database operations against the file DataDbTests.CopyDataFile gives, inside a
 * unique temporary folder. It covers creating and compacting a database, allowing empty text,
 * design-master conversion, field lists, schema.ini and CSV import, and replication. The add and
 * names helpers insert rows and read names back through AwDbExData and AwDbData, independently of
 * AwDao. Each test gets a fresh folder, and Dispose deletes it with everything in it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Telsano.Data;
using Xunit;

namespace Tests
{
	public class DataDaoTests : IDisposable
	{
		/// <summary>
		/// The folder name is a new GUID, and each test runs on its own instance, so no two tests
		/// share files.
		/// </summary>
		private string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private string _file;
		private AwDbData _db;
		private AwDao _dao = new AwDao();

		public DataDaoTests()
		{
			// Later checks expect this file to be the only one in _dir.
			_file = DataDbTests.CopyDataFile(_dir);
			_db = new AwDbData(_file);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private static bool add(string file, string name)
		{
			AwDbExData ex = new AwDbExData(file, "adrtbl");
			// Fills the table before adding, and the && stops at the first failure. A false result
			// therefore shows that the row was refused.
			return ex.Fill("SELECT * FROM adrtbl") && ex.AddNewRow(new[] { "adr_id", "adr_name" }, new object[] { Guid.NewGuid(), name }, true);
		}

		private static string names(string file)
		{
			DataTable table = new DataTable();
			Assert.True(new AwDbData(file).Fill(table, "SELECT adr_name FROM adrtbl ORDER BY adr_name", true));
			// Gives the sorted names joined by commas, such as "Ann,Bob", so one string compare
			// checks a whole table.
			return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r[0]));
		}

		[Fact]
		public void CreateDatabase()
		{
			string path = Path.Combine(_dir, "new.mdb");
			Assert.True(_dao.CreateDatabase(path));
			// The new file must open and take a table before the second CreateDatabase call runs.
			Assert.True(new AwDbData(path).Execute("CREATE TABLE newtbl (new_id GUID PRIMARY KEY)", true));
			// An existing file stays as it is.
			Assert.False(_dao.CreateDatabase(path));
			// The file still holds newtbl, which shows the failed call didn't overwrite it.
			Assert.Equal(new[] { "new_id" }, _dao.GetUnSystemFields(path, "newtbl", true));
		}

		[Fact]
		public void CompactDatabase()
		{
			Assert.True(add(_file, "Ann"));
			AwDbExData md2 = new AwDbExData(_file, "md2tbl");
			Assert.True(md2.Fill("SELECT * FROM md2tbl"));
			// A row of 100,000 characters is added and deleted, which leaves free space that
			// compacting must give back.
			Assert.True(md2.AddNewRow(new[] { "md2_id", "md2_text" }, new object[] { Guid.NewGuid(), new string('x', 100000) }, true));
			Assert.Equal(AwDeleteRowResult.Succeeded, md2.DeleteRow(0, true));
			long size = new FileInfo(_file).Length;
			Assert.True(_dao.CompactDatabase(_file));
			Assert.True(new FileInfo(_file).Length < size);
			Assert.Equal("Ann", names(_file));
			// No temporary or backup file is left in the folder.
			Assert.Equal(new[] { _file }, Directory.GetFiles(_dir));

			// A file that is no database stays as it was.
			string bad = Path.Combine(_dir, "bad.mdb");
			File.WriteAllText(bad, "no database");
			Assert.False(_dao.CompactDatabase(bad));
			Assert.Equal("no database", File.ReadAllText(bad));
			// The folder holds only the data file and bad.mdb, so the failed run left nothing
			// behind.
			Assert.Equal(2, Directory.GetFiles(_dir).Length);
		}

		[Fact]
		public void ConvertToAllowZeroLength()
		{
			// A text field that refuses "" takes it after the conversion.
			dao.Database database = new dao.DBEngineClass().Workspaces[0].OpenDatabase(_file);
			// Fields[1] is adr_name, the second of adrtbl's fields as listed in
			// DesignMasterAndFieldLists.
			database.TableDefs["adrtbl"].Fields[1].AllowZeroLength = false;
			// Closes before AwDbExData opens the file.
			database.Close();
			Assert.False(add(_file, ""));
			Assert.True(_dao.ConvertToAllowZeroLength(_file));
			Assert.True(add(_file, ""));
			// A missing file gives false.
			Assert.False(_dao.ConvertToAllowZeroLength(Path.Combine(_dir, "missing.mdb")));
		}

		[Fact]
		public void DesignMasterAndFieldLists()
		{
			string[] fields = { "adr_id", "adr_name", "adr_email" };
			Assert.Equal(fields, _dao.GetUnSystemFields(_file, "adrtbl", false));
			Assert.Empty(_dao.GetSystemFields(_file, "adrtbl"));
			// A table with no system fields gives an empty list, but a missing table gives null.
			Assert.Null(_dao.GetSystemFields(_file, "nosuchtbl"));

			Assert.True(_dao.ConvertToDesignMAster(_file));
			// After the conversion, s_GUID and s_Generation appear as system fields, and the plain
			// field list stays the same.
			Assert.Equal(new[] { "s_GUID", "s_Generation" }, _dao.GetSystemFields(_file, "adrtbl"));
			Assert.Equal(fields, _dao.GetUnSystemFields(_file, "adrtbl", false));
			// Its property is there already.
			Assert.False(_dao.ConvertToDesignMAster(_file));

			// An AutoNumber field is left out unless asked for.
			Assert.True(_db.Execute("CREATE TABLE cnttbl (cnt_id INTEGER PRIMARY KEY, cnt_name TEXT(50))", true));
			Assert.Equal(new[] { "cnt_name" }, _dao.GetUnSystemFields(_file, "cnttbl", false));
			// With true, cnt_id comes first in the list.
			Assert.Equal(new[] { "cnt_id", "cnt_name" }, _dao.GetUnSystemFields(_file, "cnttbl", true));
		}

		[Fact]
		public void SchemaIniAndCsvImport()
		{
			Assert.True(_db.Execute("CREATE TABLE imptbl (imp_id GUID, imp_count LONG, imp_flag BIT, imp_date DATETIME, imp_text TEXT(20), imp_memo MEMO)", true));
			Assert.True(_dao.CreateSchemaIni(_file, "imptbl", "imp.csv", _dir));
			// LONG maps to Integer, BIT to Bit, DATETIME to Date, TEXT(20) to Char Width 20, and
			// MEMO to LongChar Attribute 32.
			Assert.Equal(new[] { "[imp.csv]", "ColNameHeader = True", "CharacterSet = OEM", "Format = CSVDelimited", "Col1=imp_id ", "Col2=imp_count Integer",
				"Col3=imp_flag Bit", "Col4=imp_date Date", "Col5=imp_text Char Width 20", "Col6=imp_memo LongChar Attribute 32" },
				File.ReadAllLines(Path.Combine(_dir, "schema.ini")));

			// The header's names give way to schema.ini's; an empty field is Null.
			Guid id = Guid.NewGuid();
			string csv = Path.Combine(_dir, "imp.csv");
			// The first row holds a quoted comma with doubled quotes and a quoted CRLF. The second
			// row has only the count.
			File.WriteAllText(csv, "a,b,c,d,e,f\r\n" + id + ",42,True,2024-02-03 04:05:06,\"x, \"\"y\"\"\",\"two\r\nlines\"\r\n,7,,,,\r\n");
			Assert.True(_dao.ImportFromCsv(csv, _file, "imptbl"));
			DataTable table = new DataTable();
			// Sorting by count descending puts the 42 row first.
			Assert.True(_db.Fill(table, "SELECT * FROM imptbl ORDER BY imp_count DESC", true));
			Assert.Equal(new object[] { id, 42L, true, new DateTime(2024, 2, 3, 4, 5, 6), "x, \"y\"", "two\r\nlines" }, table.Rows[0].ItemArray);
			Assert.Equal(new object[] { DBNull.Value, 7L, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, table.Rows[1].ItemArray);
			// A missing CSV gives false.
			Assert.False(_dao.ImportFromCsv(Path.Combine(_dir, "missing.csv"), _file, "imptbl"));
		}

		[Fact]
		public void ReplicaAndSynchronize()
		{
			string replica = Path.Combine(_dir, "replica.mdb");
			Assert.True(add(_file, "Ann"));
			Assert.True(add(_file, "Bob"));
			// Only a design master makes replicas.
			Assert.False(_dao.MakeReplica(_file, replica));
			Assert.True(_dao.ConvertToDesignMAster(_file));
			Assert.True(_dao.MakeReplica(_file, replica));
			// The replica starts with both rows.
			Assert.Equal("Ann,Bob", names(replica));

			// Changes on both sides go both ways.
			Assert.True(add(_file, "Cid"));
			AwDbExData ex = new AwDbExData(replica, "adrtbl");
			Assert.True(ex.Fill("SELECT * FROM adrtbl ORDER BY adr_name"));
			// Row 0 is Ann and row 1 is Bob, by name order.
			ex.GetDataRow(0)["adr_email"] = "ann@example.net";
			Assert.Equal(AwUpdateRowResult.Succeeded, ex.UpdateRow(0));
			Assert.Equal(AwDeleteRowResult.Succeeded, ex.DeleteRow(1, true));
			Assert.True(_dao.Synchronize(_file, replica));
			Assert.Equal("Ann,Cid", names(_file));
			Assert.Equal("Ann,Cid", names(replica));
			// The replica's change to Ann's mail address reached the first file.
			Assert.Equal("ann@example.net", _db.ExecuteScalar("SELECT adr_email FROM adrtbl WHERE adr_name = 'Ann'", true));

			// The same row changed on both sides: the first file's change wins.
			Assert.True(_db.Execute("UPDATE adrtbl SET adr_name = 'Anne' WHERE adr_name = 'Ann'", true));
			Assert.True(new AwDbData(replica).Execute("UPDATE adrtbl SET adr_name = 'Anna' WHERE adr_name = 'Ann'", true));
			Assert.True(_dao.Synchronize(_file, replica));
			// The replica now holds the first file's name, not its own.
			Assert.Equal("Anne,Cid", names(replica));
		}
	}
}

/*
 * Exercises the database wrappers AwDbData and AwDbExData against a private copy of the data file.
 * The constructor copies the file into a fresh temporary folder and opens both wrappers on that
 * copy, the extended one bound to adrtbl; Dispose deletes the folder and everything in it, so no
 * test sees another test's rows. Most tests start with fillWithAnn, which loads adrtbl and writes
 * one row keyed by _id. They then change the file through _db behind the extended wrapper's back,
 * to check how its row states and conflict results report those changes. count reads the row total
 * straight from the file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Telsano.Data;
using Xunit;

namespace Tests
{
	public class DataDbTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own folder named by a
		/// new GUID.
		/// </summary>
		private string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private string _file;
		private AwDbData _db;
		private AwDbExData _ex;
		/// <summary>
		/// The key of the row fillWithAnn writes; key wraps it in the one-column array that the row
		/// lookups take.
		/// </summary>
		private Guid _id = Guid.NewGuid();

		public DataDbTests()
		{
			// The copy has to exist before either wrapper is built on its path.
			_file = CopyDataFile(_dir);
			_db = new AwDbData(_file);
			_ex = new AwDbExData(_file, "adrtbl");
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Each test works on its own copy of the data file that ships beside the program.
		/// </summary>
		internal static string CopyDataFile(string dir)
		{
			// CreateDirectory does nothing if the folder is already there, but File.Copy without
			// overwrite throws if the target file exists, so each folder takes exactly one copy.
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "ElementMailDatabase.mdb");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElementMailDatabase.mdb"), path);
			return path;
		}

		/// <summary>
		/// A new array is built on every read, so a caller that changes it cannot alter later
		/// lookups.
		/// </summary>
		private object[] key { get { return new object[] { _id }; } }

		private void fillWithAnn()
		{
			// The table must be filled before AddNewRow; the final true writes the row to the file
			// at once, which is why count and _db can see it.
			Assert.True(_ex.Fill("SELECT * FROM adrtbl"));
			Assert.True(_ex.AddNewRow(new[] { "adr_id", "adr_name", "adr_email" }, new object[] { _id, "Ann", "ann@example.org" }, true));
		}

		private int count()
		{
			// The calls here pass true, as every call made without an explicit Open does; DbData
			// passes false only between its own Open and Close.
			return Convert.ToInt32(_db.ExecuteScalar("SELECT COUNT(*) FROM adrtbl", true));
		}

		[Fact]
		public void DbData()
		{
			fillWithAnn();
			// Between Open and Close the calls pass false and share the one open connection.
			Assert.True(_db.Open());
			Assert.True(_db.Execute("UPDATE [adrtbl] SET [adr_name] = 'Anna'", false));
			Assert.Equal("Anna", _db.ExecuteScalar("SELECT adr_name FROM adrtbl", false));
			Assert.True(_db.Close());
			DataTable table = new DataTable();
			// Fill is expected to bring the key information as well, so PrimaryKey names adr_id.
			Assert.True(_db.Fill(table, "SELECT * FROM adrtbl", true));
			Assert.Equal(_id, table.Rows[0]["adr_id"]);
			Assert.Equal("adr_id", table.PrimaryKey[0].ColumnName);

			DataTable schema = new DataTable();
			// FillSchema gives columns and key but no rows; the type check pins the .NET type of
			// each md1tbl column, for example md1_size as long and md1_permitsend as bool.
			Assert.True(_db.FillSchema(schema, "SELECT * FROM md1tbl", true));
			Assert.Equal(0, schema.Rows.Count);
			Assert.Equal("md1_id", schema.PrimaryKey[0].ColumnName);
			Assert.Equal(new[] { typeof(Guid), typeof(string), typeof(DateTime), typeof(long), typeof(bool) },
				new[] { "md1_nodeid", "md1_references", "md1_date3", "md1_size", "md1_permitsend" }.Select(c => schema.Columns[c].DataType));

			// Failures come back as false or null; a missing file is not made.
			Assert.False(_db.Execute("INSERT INTO nosuchtbl VALUES (1)", true));
			Assert.Null(_db.ExecuteScalar("SELECT nosuch FROM adrtbl", true));
			Assert.False(_db.Fill(new DataTable(), "SELECT * FROM nosuchtbl", true));
			string missing = Path.Combine(_dir, "missing.mdb");
			Assert.False(new AwDbData(missing).Open());
			Assert.False(File.Exists(missing));
		}

		[Fact]
		public void ExDataAddNewRow()
		{
			Assert.True(_ex.Fill("SELECT * FROM adrtbl"));
			// PrimaryKeyColsName comes from the filled table, so it is only checked after Fill.
			Assert.Equal(new[] { "adr_id" }, _ex.PrimaryKeyColsName);
			Guid held = Guid.NewGuid();
			// With false the row is added in memory only: its table state is Added, the file has
			// no such row (NotAdded), and count stays 0.
			Assert.True(_ex.AddNewRow(new[] { "adr_id", "adr_name" }, new object[] { held, "Held" }, false));
			Assert.Equal(AwRowState.Added, _ex.GetRowState(new object[] { held }));
			Assert.Equal(AwSrcRowState.NotAdded, _ex.GetSrcRowState(new object[] { held }));
			Assert.Equal(0, count());

			// Sending one added row sends the one held before too.
			Assert.True(_ex.AddNewRow(new[] { "adr_id", "adr_name", "adr_email" }, new object[] { _id, "Ann", "ann@example.org" }, true));
			// The held row is now Unchanged and count is 2, so the send wrote every pending row,
			// not just the new one.
			Assert.Equal(AwRowState.Unchanged, _ex.GetRowState(new object[] { held }));
			Assert.Equal(AwSrcRowState.Unchanged, _ex.GetSrcRowState(key));
			Assert.Equal(2, count());
			// Fewer values than names makes AddNewRow throw a plain Exception instead of returning
			// false; Assert.Throws needs that exact type.
			Assert.Throws<Exception>(() => _ex.AddNewRow(new[] { "adr_id" }, new object[0], true));
		}

		/// <summary>
		/// Each case renames the row to Anna, lets meanwhile change the file, then updates. With no
		/// change the edit is written. If the file row was changed, the result is
		/// ConflictSrcModified and the file keeps Other. If it was deleted, the result is
		/// ConflictSrcDeleted and the scalar is null because no row is left.
		/// </summary>
		[Theory]
		[InlineData(null, AwUpdateRowResult.Succeeded, "Anna")]
		[InlineData("UPDATE adrtbl SET adr_name = 'Other'", AwUpdateRowResult.ConflictSrcModified, "Other")]
		[InlineData("DELETE FROM adrtbl", AwUpdateRowResult.ConflictSrcDeleted, null)]
		public void ExDataUpdateRow(string meanwhile, AwUpdateRowResult result, string stored)
		{
			fillWithAnn();
			// A row that was never edited reports Unchanged and nothing is written.
			Assert.Equal(AwUpdateRowResult.Unchanged, _ex.UpdateRow(key));
			_ex.GetDataRow(key)["adr_name"] = "Anna";
			if (meanwhile != null)
				Assert.True(_db.Execute(meanwhile, true));
			// UpdateRow takes a row index as well as a key array; index 0 is the only row.
			Assert.Equal(result, _ex.UpdateRow(0));
			Assert.Equal(stored, _db.ExecuteScalar("SELECT adr_name FROM adrtbl", true));
			// The check against the file keeps the edit.
			Assert.Equal("Anna", _ex.GetDataRow(key)["adr_name"]);
		}

		[Fact]
		public void ExDataKeyEditAfterSecondFill()
		{
			// A second Fill builds the commands again; an edited key is written with the row.
			fillWithAnn();
			Assert.True(_ex.Fill("SELECT * FROM adrtbl"));
			Guid newId = Guid.NewGuid();
			// Once the key column changes, the row can only be found by the new key, so the next
			// lines look it up with newId.
			_ex.GetDataRow(key)["adr_id"] = newId;
			_ex.GetDataRow(new object[] { newId })["adr_name"] = "Anna";
			// The file still holds the old key, yet it ends up with newId and Anna, so the changed
			// row was matched and both columns were written.
			Assert.Equal(AwUpdateRowResult.Succeeded, _ex.UpdateRow(new object[] { newId }));
			DataTable stored = new DataTable();
			Assert.True(_db.Fill(stored, "SELECT adr_id, adr_name FROM adrtbl", true));
			Assert.Equal(new object[] { newId, "Anna" }, stored.Rows[0].ItemArray);
		}

		/// <summary>
		/// DeleteRow first compares the file row with the loaded one. A changed email is a
		/// conflict, and both the file and the table keep the row. A row already gone from the file
		/// counts as Succeeded and is dropped from the table as well.
		/// </summary>
		[Theory]
		[InlineData(null, AwDeleteRowResult.Succeeded, 0)]
		[InlineData("UPDATE adrtbl SET adr_email = NULL", AwDeleteRowResult.ConflictSrcModified, 1)]
		[InlineData("DELETE FROM adrtbl", AwDeleteRowResult.Succeeded, 0)]
		public void ExDataDeleteRow(string meanwhile, AwDeleteRowResult result, int left)
		{
			fillWithAnn();
			if (meanwhile != null)
				Assert.True(_db.Execute(meanwhile, true));
			Assert.Equal(result, _ex.DeleteRow(0, true));
			Assert.Equal(left, count());
			Assert.Equal(left, _ex.Table.Rows.Count);
		}

		[Fact]
		public void ExDataRefreshRow()
		{
			fillWithAnn();
			_ex.GetDataRow(key)["adr_name"] = "Anna";
			// GetRowState reports the edit in memory; GetSrcRowState compares against the file
			// separately.
			Assert.Equal(AwRowState.Modified, _ex.GetRowState(0));
			Assert.True(_db.Execute("UPDATE adrtbl SET adr_name = 'Other'", true));
			Assert.Equal(AwSrcRowState.Modified, _ex.GetSrcRowState(key));
			// Refreshing replaces the local edit with the file's values, so the row reads Other
			// and is Unchanged again.
			Assert.Equal(AwRefreshRowResult.Succeeded, _ex.RefreshRow(key));
			Assert.Equal("Other", _ex.GetDataRow(key)["adr_name"]);
			Assert.Equal(AwRowState.Unchanged, _ex.GetRowState(0));

			Assert.True(_db.Execute("DELETE FROM adrtbl", true));
			Assert.Equal(AwSrcRowState.Deleted, _ex.GetSrcRowState(0));
			Assert.Equal(AwRefreshRowResult.SrcDeleted, _ex.RefreshRow(0));
		}

		[Fact]
		public void ExDataUpdate()
		{
			// The address book's way: rows added, edited and deleted in View.Table, then Update.
			fillWithAnn();
			// View.Table is where the edits are made, and Update is what writes them to the file.
			DataTable table = _ex.View.Table;
			DataRow bob = table.NewRow();
			bob["adr_id"] = Guid.NewGuid();
			bob["adr_name"] = "Bob";
			table.Rows.Add(bob);
			// Find works by adr_id because Fill set the table's primary key.
			table.Rows.Find(_id)["adr_email"] = "ann@example.net";
			Assert.True(_ex.Update());
			DataTable stored = new DataTable();
			Assert.True(_db.Fill(stored, "SELECT adr_name, adr_email FROM adrtbl ORDER BY adr_name", true));
			Assert.Equal(new object[] { "Ann", "ann@example.net" }, stored.Rows[0].ItemArray);
			// Bob was given no email, so the file stores NULL, which reads back as DBNull.Value.
			Assert.Equal(new object[] { "Bob", DBNull.Value }, stored.Rows[1].ItemArray);
			table.Rows.Find(_id).Delete();
			Assert.True(_ex.Update());
			Assert.Equal(1, count());

			// A row gone from the file is not written: Update fails and the edit stays pending.
			bob["adr_name"] = "Bobby";
			Assert.True(_db.Execute("DELETE FROM adrtbl", true));
			Assert.False(_ex.Update());
			Assert.Equal(DataRowState.Modified, bob.RowState);
		}

		[Fact]
		public void ExDataMessageTypes()
		{
			// md1tbl's values come back as the types the row checks compare with Equals.
			string[] names = { "md1_id", "md1_subject", "md1_date1", "md1_size", "md1_attachment", "md1_nodeid" };
			// The values use the CLR types FillSchema reported for md1tbl (Guid, string, DateTime,
			// long, bool); an Equals check fails when, say, an int meets a long.
			object[] values = { _id, "Subject", new DateTime(2024, 2, 3, 4, 5, 6), 1234L, true, Guid.NewGuid() };
			AwDbExData md1 = new AwDbExData(_file, "md1tbl");
			Assert.True(md1.Fill("SELECT * FROM md1tbl"));
			Assert.True(md1.AddNewRow(names, values, true));
			// A second wrapper with its own Fill reads the row back, so the comparison is against
			// the file, not the first wrapper's memory.
			AwDbExData again = new AwDbExData(_file, "md1tbl");
			Assert.True(again.Fill("SELECT * FROM md1tbl"));
			Assert.Equal(values, names.Select(n => again.GetDataRow(key)[n]));
			Assert.Equal(AwSrcRowState.Unchanged, again.GetSrcRowState(key));
		}
	}
}

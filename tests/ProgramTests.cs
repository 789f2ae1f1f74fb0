/*
 * Runs the whole program through its assembly entry point. A one-shot timer fires inside the
 * message loop, inspects the main window, clicks the address book button twice and then closes
 * every form so the entry point returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolvoZa;
using Xunit;

namespace Tests
{
	public class ProgramTests
	{
		[Fact]
		public void StartOpensMainWindowTablesAndOneAddressBook()
		{
			string dir = Ui.NewData();
			// Points the data folders into a fresh temporary tree before start-up, and the final
			// assertion checks that all three were created.
			AppCommon.AppSrcMessagePath = Path.Combine(dir, "SrcMessage");
			AppCommon.AppCachePath = Path.Combine(dir, "Cache");
			AppCommon.AppWorkSpacePath = Path.Combine(dir, "WorkSpace");
			bool visible = false;
			int books = 0;
			Exception error = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				try
				{
					visible = AppCommon.MainForm.Visible;
					Button button = Ui.Field<Button>(AppCommon.MainForm, "buttonAddressBook");
					button.PerformClick();
					// A second click must not open another address book, because the count below
					// expects exactly one.
					button.PerformClick();
					Application.DoEvents();
					books = Application.OpenForms.OfType<FormAddressBook>().Count();
					// Closing the form clears AddressBookForm, which is asserted null afterwards.
					AppCommon.AddressBookForm.Close();
				}
				catch (Exception x)
				{
					// The error is kept for the assertion, and the main form is still closed so
					// the entry point can return.
					error = x;
				}
				AppCommon.MainForm.Close();
			};
			timer.Start();
			// Blocks until the main form closes, so the assertions run after the program has
			// finished.
			typeof(FormMain).Assembly.EntryPoint.Invoke(null, null);
			timer.Dispose();

			Assert.Null(error);
			Assert.True(visible);
			Assert.Equal(1, books);
			Assert.Null(AppCommon.AddressBookForm);
			Assert.True(Directory.Exists(AppCommon.AppSrcMessagePath) && Directory.Exists(AppCommon.AppCachePath) && Directory.Exists(AppCommon.AppWorkSpacePath));
			// SetupMdbDataFromSrcMessage finds rows by the tables' keys and writes back through them.
			Assert.Equal("md1_id", AppCommon.DvMd1.Table.PrimaryKey.Single().ColumnName);
			Assert.Equal("md2_id", AppCommon.DvMd2.Table.PrimaryKey.Single().ColumnName);
			Assert.Equal("md1tbl", AppCommon.DbExDataMd1.SrcTableName);
			Assert.Equal("md2tbl", AppCommon.DbExDataMd2.SrcTableName);
		}
	}
}

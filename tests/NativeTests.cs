/*
 * Exercises the Telsano wrappers for INI files, the folder picker, dial-up connections and list
 * view sorting. Each test builds its own temporary folder and removes it in a finally block. Two
 * tests change process-wide environment variables, and one writes to the DynData registry hive, so
 * each puts those back before it returns.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Telsano.ComponentExtension;
using Telsano.Dialup;
using Telsano.IO;
using Telsano.Setting;

namespace Tests
{
	// Telsano's Windows DLL calls, through the stand-in library stubs/winapi.
	public class NativeTests
	{
		[Fact]
		public void IniWriteAndRead()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ini" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// the code builds its paths with "\"
				var ini = new AwIni(dir + "\\Test.ini");
				// Reading before any write returns the supplied default, since the file has not
				// been created yet.
				Assert.Equal("100", ini.GetValue("Mail", "Col1", "100"));
				ini.WriteValue("Mail", "Col1", "120");
				ini.WriteValue("Mail", "Style", "2");
				ini.WriteValue("Other", "Col1", " 7 ");
				// Writing with different letter case replaces the existing Mail/Col1 value rather
				// than adding a key, as the read below with yet another casing shows.
				ini.WriteValue("mail", "COL1", "130");
				Assert.Equal("130", ini.GetValue("MAIL", "col1", "100"));
				Assert.Equal("2", ini.GetValue("Mail", "Style", "1"));
				// The value was written as " 7 " and reads back trimmed, and the same key name in
				// another section stays separate from Mail.
				Assert.Equal("7", ini.GetValue("Other", "Col1", "100"));
				// A key that is missing from an existing section also yields the default.
				Assert.Equal("1", ini.GetValue("Other", "Style", "1"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FolderDialogGivesInitialDirectoryElseDesktop()
		{
			// Saved so the finally block can restore HOME for any later test.
			string home = Environment.GetEnvironmentVariable("HOME");
			string dir = Path.Combine(Path.GetTempPath(), "home" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Environment.SetEnvironmentVariable("HOME", dir);
				var dialog = new AwFolderDialog();
				// With no initial directory and no Desktop folder under HOME, the dialog returns
				// HOME itself.
				Assert.Equal(dir, dialog.GetDirectory("Select", "Please select a destination folder.", ""));
				Directory.CreateDirectory(Path.Combine(dir, "Desktop"));
				// Once HOME/Desktop exists, it is preferred over HOME.
				Assert.Equal(Path.Combine(dir, "Desktop"), dialog.GetDirectory("Select", "Please select a destination folder.", ""));
				// A non-empty initial directory wins over the Desktop.
				Assert.Equal(dir, dialog.GetDirectory("Select", "Please select a destination folder.", dir));
			}
			finally
			{
				Environment.SetEnvironmentVariable("HOME", home);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DialupConnectsToPhonebookEntries()
		{
			string dir = Path.Combine(Path.GetTempPath(), "peers" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Each empty file in the folder becomes a phonebook entry named after the file.
			File.WriteAllText(Path.Combine(dir, "provider"), "");
			File.WriteAllText(Path.Combine(dir, "office"), "");
			// Mono takes the Win9x branch, whose counters come from the performance registry; a
			// counter that is missing there counts as 0.
			RegistryKey stats = Registry.DynData.CreateSubKey(@"PerfStats\StatData");
			// Only ConnectSpeed gets a value, so SentBytes below reads 0.
			stats.SetValue(@"Dial-Up Adapter\ConnectSpeed", BitConverter.GetBytes(57600));
			stats.Close();
			try
			{
				Environment.SetEnvironmentVariable("WINAPI_PHONEBOOK", dir);
				var dialup = new AwDialup();
				// Entry names come back in alphabetical order.
				Assert.Equal(new[] { "office", "provider" }, dialup.EntryNames);
				// Connecting to a name with no entry returns false instead of throwing.
				Assert.False(dialup.Connect("nowhere"));
				Assert.True(dialup.Connect("provider"));
				Assert.True(dialup.Connected);
				Assert.Equal(57600, dialup.ConnectSpeed);
				Assert.Equal(0, dialup.SentBytes);
				Assert.True(dialup.Close());
				Assert.False(dialup.Connected);

				// a phonebook folder that doesn't exist acts as an empty phonebook
				Environment.SetEnvironmentVariable("WINAPI_PHONEBOOK", Path.Combine(dir, "missing"));
				dialup = new AwDialup();
				// EntryNames is null in this case, not an empty array.
				Assert.Null(dialup.EntryNames);
				Assert.False(dialup.Connect("office"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("WINAPI_PHONEBOOK", null);
				// Removes the whole PerfStats tree created above, so no counter is left for other
				// tests.
				Registry.DynData.DeleteSubKeyTree("PerfStats");
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ListViewSortSorts()
		{
			using (var listView = new ListView())
			{
				listView.View = View.Details;
				listView.Columns.Add("Name");
				listView.Columns.Add("Mail address");
				listView.Items.Add(new ListViewItem(new[] { "b", "a@x" }));
				listView.Items.Add(new ListViewItem(new[] { "a", "c@x" }));
				listView.Items.Add(new ListViewItem(new[] { "c", "b@x" }));
				listView.CreateControl();
				var sort = new AwListViewSort(listView, AwListViewSortType.Toggle);
				// Sorting column 0 as strings orders the rows by Name: a, b, c.
				sort.Sort(0, AwListViewColumnType.String);
				Assert.Equal(new[] { "a", "b", "c" }, new[] { listView.Items[0].Text, listView.Items[1].Text, listView.Items[2].Text });
				// Column 1 orders the rows by mail address (a@x, b@x, c@x), which puts the names
				// in the order b, c, a.
				sort.Sort(1);
				Assert.Equal(new[] { "b", "c", "a" }, new[] { listView.Items[0].Text, listView.Items[1].Text, listView.Items[2].Text });
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvoZa;
using Telsano.Data;

namespace Tests
{
	/// <summary>
	/// Drives the program's forms in the test's own thread: private members by reflection, a fresh
	/// database per test, and the modal dialogs answered from a timer that ticks inside their loop.
	/// </summary>
	internal static class Ui
	{
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static void Call(object o, string name, params object[] args)
		{
			o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		/// <summary>A temp folder holding a copy of the empty database, which becomes AppCommon.DataFileName.</summary>
		public static string NewData(params string[] contacts)
		{
			string dir = Path.Combine(Path.GetTempPath(), "solvoza-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			AppCommon.DataFileName = Path.Combine(dir, "ElementMailDatabase.mdb");
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "ElementMailDatabase.mdb"), AppCommon.DataFileName);
			AwDbExData data = new AwDbExData(AppCommon.DataFileName, "adrtbl");
			data.Fill("SELECT * FROM adrtbl");
			for (int i = 0; i < contacts.Length; i++)
			{
				string[] c = contacts[i].Split('|');
				data.AddNewRow(new string[] { "adr_id", "adr_name", "adr_email" }, new object[] { Guid.NewGuid(), c[0], c[1] }, true);
			}
			return dir;
		}

		/// <summary>The stored contacts as "name|address", sorted.</summary>
		public static string[] Stored()
		{
			AwDbExData data = new AwDbExData(AppCommon.DataFileName, "adrtbl");
			data.Fill("SELECT * FROM adrtbl");
			return data.Table.Rows.Cast<System.Data.DataRow>().Select(r => r["adr_name"] + "|" + r["adr_email"]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		/// <summary>What the list view shows, in its order, as "name|address".</summary>
		public static string[] Listed(FormAddressBook book)
		{
			return book.listViewAddress.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text).ToArray();
		}

		public static FormAddressBook OpenBook()
		{
			// Forms that a failed test left open go first.
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			{
				f.Dispose();
			}
			FormAddressBook book = new FormAddressBook();
			book.Show();
			Application.DoEvents();
			return book;
		}

		public static void Select(FormAddressBook book, params int[] indices)
		{
			foreach (ListViewItem item in book.listViewAddress.Items)
			{
				item.Selected = indices.Contains(item.Index);
			}
		}

		public static Action<Form> Reply(DialogResult result)
		{
			return f => f.DialogResult = result;
		}

		/// <summary>
		/// Mono's own open-file dialog: the files' folder, then their names, go into the "File name:"
		/// box, each with Open (it opens in the last folder it kept, which may be gone).
		/// </summary>
		public static Action<Form> PickFiles(params string[] paths)
		{
			return f =>
			{
				Label label = f.Controls.OfType<Label>().First(l => l.Text == "File name:");
				ComboBox name = f.Controls.OfType<ComboBox>().First(c => c.Top == label.Top);
				Button open = f.Controls.OfType<Button>().First(b => b.Text == "Open");
				name.Text = Path.GetDirectoryName(paths[0]);
				open.PerformClick();
				name.Text = string.Join(" ", paths.Select(p => "\"" + p + "\""));
				open.PerformClick();
			};
		}
	}

	/// <summary>
	/// Answers the modal forms that open while it lives, one step each, in order. Extra ones are
	/// cancelled (and counted in Seen) so that a test fails instead of hanging.
	/// </summary>
	internal sealed class Replies : IDisposable
	{
		private readonly Action<Form>[] _steps;
		private readonly HashSet<Form> _done = new HashSet<Form>();
		private readonly Timer _timer = new Timer();
		public readonly List<string> Seen = new List<string>();
		public readonly List<string> Captions = new List<string>();

		public Replies(params Action<Form>[] steps)
		{
			_steps = steps;
			_timer.Interval = 50;
			_timer.Tick += tick;
			_timer.Start();
		}

		private void tick(object sender, EventArgs e)
		{
			Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !_done.Contains(x));
			if (f == null)
			{
				return;
			}
			_done.Add(f);
			Seen.Add(f.GetType().Name);
			Captions.Add(f.Text);
			if (Seen.Count <= _steps.Length)
			{
				_steps[Seen.Count - 1](f);
			}
			else
			{
				f.DialogResult = DialogResult.Cancel;
			}
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}
}

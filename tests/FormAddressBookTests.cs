/*
 * Drives the address book form through its toolbar items, buttons and private event handlers, and
 * checks both what the list shows and what was stored. Each test sets up contacts, opens the form
 * and closes it at the end; expected contacts are written as name and address joined by a bar.
 * Dialogs the form opens during a click are answered by the actions given to Replies, one per
 * dialog in the order they come up. Seen records which form types appeared. The last test checks
 * that column widths, the entry style, position and size survive closing and reopening.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using SolvoZa;
using Telsano.Setting;
using Xunit;

namespace Tests
{
	public class FormAddressBookTests
	{
		/// <summary>
		/// PerformClick raises the item's click; DoEvents then runs the queued messages so the
		/// click's effects are in place before the test checks them.
		/// </summary>
		private static void click(FormAddressBook book, string item)
		{
			Ui.Field<ButtonItem>(book, item).PerformClick();
			Application.DoEvents();
		}

		/// <summary>
		/// Returns a reply that fills the edit dialog's name and address and accepts it, as a user
		/// pressing OK would.
		/// </summary>
		private static Action<Form> contact(string fn, string email)
		{
			return f =>
			{
				FormDlgAddressEdit dlg = (FormDlgAddressEdit)f;
				dlg.Fn = fn;
				dlg.Email = email;
				// Setting DialogResult on a modal form closes it.
				dlg.DialogResult = DialogResult.OK;
			};
		}

		[Fact]
		public void AddContact()
		{
			Ui.NewData("bob|b@x", "al|z@x");
			FormAddressBook book = Ui.OpenBook();
			using (Replies replies = new Replies(contact("al", "y@x")))
			{
				click(book, "buttonItem1");
				// Exactly one edit dialog came up for the add.
				Assert.Equal(new[] { "FormDlgAddressEdit" }, replies.Seen);
			}
			// Listed by name, then address.
			Assert.Equal(new[] { "al|y@x", "al|z@x", "bob|b@x" }, Ui.Listed(book));
			Assert.Equal(new[] { "al|y@x", "al|z@x", "bob|b@x" }, Ui.Stored());
			// Cancel stores nothing.
			using (new Replies(Ui.Reply(DialogResult.Cancel)))
			{
				click(book, "buttonItem1");
			}
			// After Cancel the count is still 3.
			Assert.Equal(3, Ui.Stored().Length);
			book.Close();
		}

		[Fact]
		public void EditFirstSelectedContact()
		{
			Ui.NewData("al|a@x", "bob|b@x");
			FormAddressBook book = Ui.OpenBook();
			// Rows 0 and 1 are selected; only the first, al, is opened for editing and changed.
			Ui.Select(book, 0, 1);
			string shown = null;
			using (new Replies(f => { shown = ((FormDlgAddressEdit)f).Fn + "|" + ((FormDlgAddressEdit)f).Email; contact("cy", "c@x")(f); }))
			{
				click(book, "buttonItem3");
			}
			Assert.Equal("al|a@x", shown);
			// The edited contact is now cy and sorts after bob.
			Assert.Equal(new[] { "bob|b@x", "cy|c@x" }, Ui.Listed(book));
			Assert.Equal(new[] { "bob|b@x", "cy|c@x" }, Ui.Stored());
			book.Close();
		}

		[Fact]
		public void DeleteSelectedContactsAfterYes()
		{
			Ui.NewData("al|a@x", "bob|b@x", "cy|c@x");
			FormAddressBook book = Ui.OpenBook();
			Ui.Select(book, 0, 2);
			// Answering No to the confirmation leaves all three contacts.
			using (new Replies(Ui.Reply(DialogResult.No)))
			{
				click(book, "buttonItem2");
			}
			Assert.Equal(3, Ui.Stored().Length);
			using (Replies replies = new Replies(Ui.Reply(DialogResult.Yes)))
			{
				click(book, "buttonItem2");
				Assert.Equal(new[] { "MessageBoxForm" }, replies.Seen);
			}
			// Rows 0 and 2, al and cy, are the ones removed.
			Assert.Equal(new[] { "bob|b@x" }, Ui.Listed(book));
			Assert.Equal(new[] { "bob|b@x" }, Ui.Stored());
			book.Close();
		}

		[Fact]
		public void ImportOneContactPerVCardFile()
		{
			string dir = Ui.NewData("al|a@x");
			string first = Path.Combine(dir, "first.vcf");
			string second = Path.Combine(dir, "second.vcf");
			// This card has the same six-line shape that the export writes.
			File.WriteAllText(first, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:bob\r\nN:bob;\r\nEMAIL;TYPE=INTERNET,PREF:b@x\r\nEND:VCARD\r\n");
			// Prefixes match in any case; only the first card of a file is read.
			File.WriteAllText(second, "begin:vcard\r\nfn:cy\r\nemail:c@x\r\nend:vcard\r\nBEGIN:VCARD\r\nFN:dee\r\nEMAIL:d@x\r\nEND:VCARD\r\n");
			FormAddressBook book = Ui.OpenBook();
			// The file picker is answered with both paths, then the closing message box with OK.
			using (Replies replies = new Replies(Ui.PickFiles(first, second), Ui.Reply(DialogResult.OK)))
			{
				click(book, "buttonItem5");
				Assert.Equal(new[] { "DialogForm", "MessageBoxForm" }, replies.Seen);
			}
			// dee, from the second card of second.vcf, is not imported.
			Assert.Equal(new[] { "al|a@x", "bob|b@x", "cy|c@x" }, Ui.Listed(book));
			Assert.Equal(new[] { "al|a@x", "bob|b@x", "cy|c@x" }, Ui.Stored());
			book.Close();
		}

		[Fact]
		public void ExportSelectedContactsAsVCards()
		{
			string dir = Ui.NewData("al|a@x", "bob|b@x", "cy|c@x");
			FormAddressBook book = Ui.OpenBook();
			// With none selected it only says so.
			using (Replies replies = new Replies(Ui.Reply(DialogResult.OK)))
			{
				// With nothing selected the click shows a single message box and writes no files.
				click(book, "buttonItem6");
				Assert.Equal(new[] { "MessageBoxForm" }, replies.Seen);
			}
			Ui.Select(book, 0, 2);
			// The folder browser stand-in shows no window and gives the desktop, $HOME/Desktop.
			string target = Directory.CreateDirectory(Path.Combine(dir, "Desktop")).FullName;
			string home = Environment.GetEnvironmentVariable("HOME");
			// HOME points into the test folder so the desktop lands under dir; finally puts it
			// back even if an assertion fails.
			Environment.SetEnvironmentVariable("HOME", dir);
			try
			{
				using (Replies replies = new Replies(Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK)))
				{
					click(book, "buttonItem6");
					Assert.Equal(new[] { "MessageBoxForm", "MessageBoxForm" }, replies.Seen);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("HOME", home);
			}
			// Each file is named after the contact's name.
			Assert.Equal(new[] { "al.vcf", "cy.vcf" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(s => s).ToArray());
			Assert.Equal(new[] { "BEGIN:VCARD", "VERSION:3.0", "FN:cy", "N:cy;", "EMAIL;TYPE=INTERNET,PREF:c@x", "END:VCARD" }, File.ReadAllLines(Path.Combine(target, "cy.vcf")));
			book.Close();
		}

		[Fact]
		public void ToCcBccListsInBothStyles()
		{
			// The second contact has an empty name.
			Ui.NewData("al|a@x", "|n@x");
			FormAddressBook book = Ui.OpenBook();
			Ui.Field<RadioButton>(book, "radioStyle1").Checked = true;
			Ui.Select(book, 0, 1);
			Ui.Field<Button>(book, "buttonTo").PerformClick();
			// Clicking To twice with the same two rows selected adds each entry only once.
			Ui.Field<Button>(book, "buttonTo").PerformClick();
			// Style 1 quotes the name; a contact without one gives the bare address. No duplicates.
			Assert.Equal("n@x, \"al\" <a@x>", book.To);
			Ui.Field<RadioButton>(book, "radioStyle2").Checked = true;
			Ui.Field<Button>(book, "buttonCc").PerformClick();
			Ui.Select(book, 1);
			// Row 1 is al; in style 2 it formats as a@x, which differs from the quoted entry
			// already in To, so it is added.
			Ui.Field<Button>(book, "buttonTo").PerformClick();
			// The duplicate rule compares the formatted text.
			Assert.Equal("n@x, \"al\" <a@x>, a@x", book.To);
			// Cc got both rows still selected at that point, formatted in style 2.
			Assert.Equal("n@x, a@x", book.Cc);
			// A double-click adds to the list the radio choice names.
			book.FlagNumber = 3;
			Ui.Call(book, "listViewAddress_DoubleClick", book.listViewAddress, EventArgs.Empty);
			Assert.Equal("a@x", book.Bcc);
			// The Delete key removes the selected entries and selects the one now in their place.
			ListBox listBoxTo = Ui.Field<ListBox>(book, "listBoxTo");
			// The first two of the three To entries are selected.
			listBoxTo.SetSelected(0, true);
			listBoxTo.SetSelected(1, true);
			Ui.Call(book, "listBoxTo_KeyDown", listBoxTo, new KeyEventArgs(Keys.Delete));
			Assert.Equal("a@x", book.To);
			// After entries 0 and 1 are removed, the remaining a@x sits at index 0 and is
			// selected.
			Assert.Equal(0, listBoxTo.SelectedIndex);
			// Setting Cc splits the text into one list entry per address, quoted name included,
			// giving two entries.
			book.Cc = "\"Cy\" <c@x>, d@x";
			Assert.Equal(2, Ui.Field<ListBox>(book, "listBoxCc").Items.Count);
			book.Bcc = "";
			Assert.Equal("", book.Bcc);
			book.Close();
		}

		[Fact]
		public void SendToMessageOpensMessageWithTheLists()
		{
			Ui.NewData("al|a@x", "bob|b@x");
			FormAddressBook book = Ui.OpenBook();
			Ui.Field<RadioButton>(book, "radioStyle2").Checked = true;
			Ui.Select(book, 0);
			Ui.Field<Button>(book, "buttonTo").PerformClick();
			Ui.Select(book, 0, 1);
			Ui.Field<Button>(book, "buttonBcc").PerformClick();
			// This item opens a FormMailEdit filled from the three lists; Single also checks that
			// only one such form is open.
			click(book, "buttonItem4");
			FormMailEdit mail = Application.OpenForms.OfType<FormMailEdit>().Single();
			Assert.Equal(new[] { "a@x", "", "a@x, b@x" }, new[] { mail.To, mail.Cc, mail.Bcc });
			mail.Close();
			book.Close();
		}

		[Fact]
		public void ColumnClickSortsAndToggles()
		{
			Ui.NewData("al|c@x", "bob|a@x", "cy|b@x");
			FormAddressBook book = Ui.OpenBook();
			// Column 2 holds the address; a first click sorts ascending and a second click on the
			// same column reverses the order.
			Ui.Call(book, "listViewAddress_ColumnClick", book.listViewAddress, new ColumnClickEventArgs(2));
			Assert.Equal(new[] { "bob|a@x", "cy|b@x", "al|c@x" }, Ui.Listed(book));
			Ui.Call(book, "listViewAddress_ColumnClick", book.listViewAddress, new ColumnClickEventArgs(2));
			Assert.Equal(new[] { "al|c@x", "cy|b@x", "bob|a@x" }, Ui.Listed(book));
			book.Close();
		}

		[Fact]
		public void ClosingKeepsWidthsStylePositionAndSize()
		{
			Ui.NewData();
			FormAddressBook book = Ui.OpenBook();
			// These settings are changed before Close so that Close saves them.
			book.listViewAddress.Columns[1].Width = 123;
			book.listViewAddress.Columns[2].Width = 145;
			Ui.Field<RadioButton>(book, "radioStyle2").Checked = true;
			book.Location = new Point(31, 42);
			book.Size = new Size(701, 402);
			book.Close();
			// Closing clears the shared reference to the open address book.
			Assert.Null(AppCommon.AddressBookForm);
			// The address book's own keys: in the test host only SolvoZa's code sees that product name.
			Assert.Equal("145", new AwIni().GetValue("SolvoZa", "AddressBookCol2", ""));

			book = Ui.OpenBook();
			// Reopening restores every saved value.
			Assert.Equal(new[] { 123, 145 }, new[] { book.listViewAddress.Columns[1].Width, book.listViewAddress.Columns[2].Width });
			Assert.True(Ui.Field<RadioButton>(book, "radioStyle2").Checked);
			Assert.Equal(new Point(31, 42), book.Location);
			Assert.Equal(new Size(701, 402), book.Size);
			Ui.Field<RadioButton>(book, "radioStyle1").Checked = true;
			book.Close();
			// Switching back to style 1 is saved as "1" on the next close.
			Assert.Equal("1", new AwIni().GetValue("SolvoZa", "AddressBookEntryStyle", ""));
		}
	}
}

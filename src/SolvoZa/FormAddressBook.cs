/*
 * Keeps the address table of the application's data file in a DataView and lists it in a ListView,
 * where entries can be added, edited, deleted, imported from vCard files and exported to them.
 * Selected entries are copied into To, Cc and Bcc list boxes, and that text is handed to a mail
 * editor window. Load fills _dbExData and takes its view as _dv; add, edit, delete and import each
 * change _dv.Table, then call _dbExData.Update and then setupListViewValue to rebuild the list.
 * Column widths and the entry format are read from the INI file at load and written back at close.
 * AppCommon.AddressBookForm points at this form from Load until Closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Telsano.ComponentExtension;
using Telsano.Data;
using Telsano.IO;
using Telsano.Mail;
using Telsano.Setting;
using Telsano.Utility;

namespace SolvoZa
{
	public class FormAddressBook : Form
	{
		//
		// Fields
		//
		private AwDbExData _dbExData;

		/// <summary>
		/// The view taken from _dbExData, sorted by name and then email; new rows and Rows.Find
		/// lookups go through its Table, and Rows.Find needs the table to have a primary key.
		/// </summary>
		private DataView _dv;

		private AwListViewSort _listViewAddressSort;

		/// <summary>
		/// Mail editor that receives the recipient text; set through EntryTargetForm and set back
		/// to null by the menu handlers after use.
		/// </summary>
		private FormMailEdit _targetForm = null;

		private Button buttonBcc;

		private Button buttonCc;

		private Button buttonTo;

		private IContainer components;

		private Label labelStyle;

		private ListBox listBoxBcc;

		private ListBox listBoxCc;

		private ListBox listBoxTo;

		/// <summary>
		/// Columns are added in Load in a fixed order (hidden ID, Name, Mail address), and delete,
		/// edit, export and the recipient copy all read SubItems[0..2] by that order.
		/// </summary>
		public ListView listViewAddress;

		private Panel panel1;

		private RadioButton radioBcc;

		private RadioButton radioCc;

		private RadioButton radioStyle1;

		private RadioButton radioStyle2;

		private RadioButton radioTo;

		private DevComponents.DotNetBar.Bar bar1;
		private DevComponents.DotNetBar.ButtonItem buttonItem1;
		private DevComponents.DotNetBar.ButtonItem buttonItem2;
		private DevComponents.DotNetBar.ButtonItem buttonItem3;
		private DevComponents.DotNetBar.ButtonItem buttonItem4;
		private DevComponents.DotNetBar.ButtonItem buttonItem5;
		private Label label1;
		private DevComponents.DotNetBar.ButtonItem buttonItem6;

		//
		// Constructors
		//

		public FormAddressBook()
		{
			InitializeComponent();
		}

		//
		// Methods
		//
		private void add()
		{
			// Only on OK is a row added, with a new Guid as adr_id; the table is then saved and
			// the list rebuilt from the view.
			FormDlgAddressEdit formDlgAddressEdit = new FormDlgAddressEdit();
			if (formDlgAddressEdit.ShowDialog() == DialogResult.OK)
			{
				Guid key = Guid.NewGuid();
				DataRow dataRow = this._dv.Table.NewRow();
				dataRow["adr_id"] = key;
				dataRow["adr_name"] = formDlgAddressEdit.Fn;
				dataRow["adr_email"] = formDlgAddressEdit.Email;
				dataRow.EndEdit();
				this._dv.Table.Rows.Add(dataRow);
				this._dbExData.Update();
				this.setupListViewValue();
			}
		}

		/// <summary>
		/// Does not clear target (the To/Cc/Bcc setters clear it first) and does not check for
		/// duplicates; a null array from ConvertToAddressArray adds nothing.
		/// </summary>
		private void addListBoxItemsFromAddressText(string addressesText, ListBox target)
		{
			string[] addresses = AwMessageProcessing.ConvertToAddressArray(addressesText);
			if (addresses != null)
			{
				for (int i = 0; i < addresses.Length; i++)
				{
					target.Items.Add(addresses[i]);
				}
			}
		}

		/// <summary>
		/// Builds one entry per selected row in the chosen format: with style 1, name "Ann" and
		/// address "a@x" give "\"Ann\" &lt;a@x&gt;", while an empty name gives just "a@x"; style 2
		/// always gives the bare address. An entry is added only if no item in target has exactly
		/// the same text, so one address in both formats can appear twice.
		/// </summary>
		private void addListBoxItemsFromSelectedListViewItems(ListBox target)
		{
			for (int i = 0; i < this.listViewAddress.SelectedItems.Count; i++)
			{
				string name = this.listViewAddress.SelectedItems[i].SubItems[1].Text;
				string address = this.listViewAddress.SelectedItems[i].SubItems[2].Text;
				string entry;
				if (this.radioStyle1.Checked)
				{
					if (name != "")
					{
						name = "\"" + name + "\"";
						address = "<" + address + ">";
						entry = name + " " + address;
					}
					else
					{
						entry = address;
					}
				}
				else
				{
					entry = address;
				}
				bool found = false;
				IEnumerator enumerator = target.Items.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if ((string)enumerator.Current == entry)
					{
						found = true;
					}
				}
				if (!found)
				{
					target.Items.Add(entry);
				}
			}
		}

		private void buttonBcc_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxBcc);
		}

		private void buttonCc_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxCc);
		}

		private void buttonTo_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxTo);
		}

		private void delete()
		{
			if (0 < this.listViewAddress.SelectedItems.Count)
			{
				string text = "Do you allow delete?" + "    ";
				DialogResult dialogResult = MessageBox.Show(text, "Element Mail", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
				if (dialogResult == DialogResult.Yes)
				{
					// Each selected row is found by the Guid held in its hidden ID column and
					// marked deleted; one Update afterwards saves all of them.
					for (int i = 0; i < this.listViewAddress.SelectedItems.Count; i++)
					{
						Guid id = new Guid(this.listViewAddress.SelectedItems[i].SubItems[0].Text);
						this._dv.Table.Rows.Find(id).Delete();
					}
					this._dbExData.Update();
					this.setupListViewValue();
				}
			}
		}

		/// <summary>
		/// After removal the selection moves to the item that now sits at the old first selected
		/// index, or to the last item if that index is past the end. Example: a,b,c,d with b,c
		/// selected (first index 1) leaves a,d and selects d; with c,d selected (index 2) it leaves
		/// a,b and selects b; removing every item sets SelectedIndex to -1.
		/// </summary>
		private void deleteListBoxSelectedItems(ListBox target)
		{
			int selectedItemsCount = target.SelectedItems.Count;
			if (0 < selectedItemsCount)
			{
				int firstSelectedIndex = target.SelectedIndices[0];
				// The selected items are taken first: Mono's ListBox does not shift the selection
				// when an item is removed, so SelectedItems is wrong after the first removal.
				object[] selectedItems = new object[selectedItemsCount];
				target.SelectedItems.CopyTo(selectedItems, 0);
				for (int i = 0; i < selectedItemsCount; i++)
				{
					target.Items.Remove(selectedItems[i]);
				}
				if (firstSelectedIndex < target.Items.Count)
				{
					target.SelectedIndex = firstSelectedIndex;
				}
				else
				{
					target.SelectedIndex = target.Items.Count - 1;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void edit()
		{
			// Only the first selected row is edited, even when several are selected.
			if (0 < this.listViewAddress.SelectedItems.Count)
			{
				Guid id = new Guid(this.listViewAddress.SelectedItems[0].SubItems[0].Text);
				DataRow dataRow = this._dv.Table.Rows.Find(id);
				FormDlgAddressEdit formDlgAddressEdit = new FormDlgAddressEdit();
				formDlgAddressEdit.Fn = dataRow["adr_name"].ToString();
				formDlgAddressEdit.Email = dataRow["adr_email"].ToString();
				if (formDlgAddressEdit.ShowDialog() == DialogResult.OK)
				{
					dataRow.BeginEdit();
					dataRow["adr_name"] = formDlgAddressEdit.Fn;
					dataRow["adr_email"] = formDlgAddressEdit.Email;
					dataRow.EndEdit();
					this._dbExData.Update();
					this.setupListViewValue();
				}
			}
		}

		/// <summary>
		/// Asks for confirmation and a folder; an empty string from GetDirectory ends the export
		/// without writing anything.
		/// </summary>
		private void export()
		{
			if (this.listViewAddress.SelectedIndices.Count == 0)
			{
				string text = "There are not selected addresses." + "    ";
				MessageBox.Show(text, "Element Mail", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
			}
			else
			{
				string text = "Selected addresses are exported." + "    ";
				DialogResult dialogResult = MessageBox.Show(text, "Element Mail", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
				if (dialogResult != DialogResult.Cancel)
				{
					AwFolderDialog awFolderDialog = new AwFolderDialog();
					string directory = awFolderDialog.GetDirectory("Select", "Please select a destination folder.", "");
					if (directory != "")
					{
						Cursor.Current = Cursors.WaitCursor;
						for (int i = 0; i < this.listViewAddress.SelectedItems.Count; i++)
						{
							// Each selected row becomes one vCard 3.0 file. The file name comes
							// from the contact name passed through ConvertToAllowedFileName, and
							// the full path then goes through ConvertToUniquePath. The file is
							// written with Encoding.Default, the same encoding import reads with.
							Guid uniqueKey = new Guid(this.listViewAddress.SelectedItems[i].SubItems[0].Text);
							// The row is looked up through _dbExData by its key array, not through
							// _dv.
							DataRow dataRow = this._dbExData.GetDataRow(new object[]
							{
							uniqueKey
							});
							string name = dataRow["adr_name"].ToString();
							string email = dataRow["adr_email"].ToString();
							string fileName = AwFileProcessing.ConvertToAllowedFileName(name);
							StreamWriter streamWriter = new StreamWriter(AwFileProcessing.ConvertToUniquePath(directory + "\\" + fileName + ".vcf"), false, Encoding.Default);
							streamWriter.WriteLine("BEGIN:VCARD");
							streamWriter.WriteLine("VERSION:3.0");
							streamWriter.WriteLine("FN:" + name);
							streamWriter.WriteLine("N:" + name + ";");
							streamWriter.WriteLine("EMAIL;TYPE=INTERNET,PREF:" + email);
							streamWriter.WriteLine("END:VCARD");
							streamWriter.Close();
							streamWriter = null;
							GC.Collect();
							GC.WaitForPendingFinalizers();
						}
						GC.Collect();
						GC.WaitForPendingFinalizers();
						Cursor.Current = Cursors.Default;
						text = "Completed the export." + "    ";
						MessageBox.Show(text, "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
			}
		}

		/// <summary>
		/// Saves the Name and Mail address column widths and the format choice as "1" or "2", then
		/// clears the global form reference that Load set.
		/// </summary>
		private void FormAddressBook_Closing(object sender, CancelEventArgs e)
		{
			AwIni awIni = new AwIni();
			awIni.WriteValue(Application.ProductName, "AddressBookCol1", this.listViewAddress.Columns[1].Width.ToString());
			awIni.WriteValue(Application.ProductName, "AddressBookCol2", this.listViewAddress.Columns[2].Width.ToString());
			if (this.radioStyle1.Checked)
			{
				awIni.WriteValue(Application.ProductName, "AddressBookEntryStyle", "1");
			}
			else
			{
				awIni.WriteValue(Application.ProductName, "AddressBookEntryStyle", "2");
			}
			AppCommon.AddressBookForm = null;
		}

		/// <summary>
		/// The order matters here: Fill must run before the DefaultValue lines because the columns
		/// exist only once the table is filled, and the ListView columns must be added before
		/// setupListViewValue fills SubItems by position.
		/// </summary>
		private void FormAddressBook_Load(object sender, EventArgs e)
		{
			AppCommon.AddressBookForm = this;
			AwIni awIni = new AwIni();
			this._dbExData = new AwDbExData(AppCommon.DataFileName, "adrtbl");
			AwFormSetting awFormSetting = new AwFormSetting();
			awFormSetting.RestoreLocation(this);
			awFormSetting.RestoreSize(this);
			string selectCommandText = "SELECT * FROM adrtbl";
			this._dbExData.Fill(selectCommandText);
			// Empty-string defaults mean a new row whose name or email is never set holds ""
			// rather than DBNull.
			this._dbExData.View.Table.Columns["adr_name"].DefaultValue = "";
			this._dbExData.View.Table.Columns["adr_email"].DefaultValue = "";
			this._dv = this._dbExData.View;
			this._dv.Sort = "adr_name, adr_email";
			// Width 0 hides the Guid, but it stays in SubItems[0] so rows can be found again.
			this.listViewAddress.Columns.Add("ID", 0, HorizontalAlignment.Left);
			this.listViewAddress.Columns.Add("Name", 100, HorizontalAlignment.Left);
			this.listViewAddress.Columns.Add("Mail address", 100, HorizontalAlignment.Left);
			// A missing or non-numeric saved width makes int.Parse throw, and the empty catch
			// keeps the 100-pixel widths; a failure on column 1 also skips column 2.
			try
			{
				this.listViewAddress.Columns[1].Width = int.Parse(awIni.GetValue(Application.ProductName, "AddressBookCol1", "100"));
				this.listViewAddress.Columns[2].Width = int.Parse(awIni.GetValue(Application.ProductName, "AddressBookCol2", "100"));
			}
			catch
			{
			}
			this.setupListViewValue();
			this._listViewAddressSort = new AwListViewSort(this.listViewAddress, AwListViewSortType.Toggle);
			this._listViewAddressSort.Sort(1, AwListViewColumnType.String);
			// Any saved value other than "1" selects the bare-address format.
			if (awIni.GetValue(Application.ProductName, "AddressBookEntryStyle", "1") == "1")
			{
				this.radioStyle1.Checked = true;
			}
			else
			{
				this.radioStyle2.Checked = true;
			}
			this.setupControlStateForCurrentEdition();
		}

		/// <summary>
		/// Joins items with ", " and trims spaces and commas from both ends: "a@x","b@y" gives
		/// "a@x, b@y, " and then "a@x, b@y"; an empty list gives "".
		/// </summary>
		private string getAddressesText(ListBox src)
		{
			string text = "";
			for (int i = 0; i < src.Items.Count; i++)
			{
				text = text + src.Items[i].ToString() + ", ";
			}
			return text.Trim(new char[]
			{
			' ',
			','
			});
		}

		/// <summary>
		/// Each chosen file adds one new row with a new Guid. The file is read line by line until a
		/// line starting with END, so only its first card is taken, and a later FN or EMAIL line
		/// overrides an earlier one. The match is case-insensitive on the prefix, and the value
		/// kept is the text between the first and second colon. Each file is saved and the list
		/// rebuilt before the next file is read.
		/// </summary>
		private void import()
		{
			string[] openFileNames = AwFileDialog.GetOpenFileNames("Import", "", "vCard files (*.vcf)|*.vcf");
			if (openFileNames != null)
			{
				Cursor.Current = Cursors.WaitCursor;
				for (int i = 0; i < openFileNames.Length; i++)
				{
					Guid guid = Guid.NewGuid();
					string name = "";
					string email = "";
					StreamReader streamReader = new StreamReader(openFileNames[i], Encoding.Default);
					// Peek returns -1 at the end of the stream, which ends a file that has no END
					// line.
					while (0 <= streamReader.Peek())
					{
						string line = streamReader.ReadLine();
						if (line.ToUpper().StartsWith("FN"))
						{
							name = line.Split(new char[]
							{
							':'
							})[1];
						}
						else
						{
							if (line.ToUpper().StartsWith("EMAIL"))
							{
								email = line.Split(new char[]
								{
									':'
								})[1];
							}
							else
							{
								if (line.ToUpper().StartsWith("END"))
								{
									break;
								}
							}
						}
					}
					streamReader.Close();
					streamReader = null;
					GC.Collect();
					GC.WaitForPendingFinalizers();
					DataRow dataRow = this._dv.Table.NewRow();
					dataRow.BeginEdit();
					dataRow["adr_id"] = guid;
					dataRow["adr_name"] = name;
					dataRow["adr_email"] = email;
					dataRow.EndEdit();
					this._dv.Table.Rows.Add(dataRow);
					this._dbExData.Update();
					this.setupListViewValue();
				}
				string text = "Completed the import." + "    ";
				MessageBox.Show(text, "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				Cursor.Current = Cursors.Default;
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddressBook));
			this.listViewAddress = new System.Windows.Forms.ListView();
			this.listBoxTo = new System.Windows.Forms.ListBox();
			this.listBoxCc = new System.Windows.Forms.ListBox();
			this.listBoxBcc = new System.Windows.Forms.ListBox();
			this.buttonTo = new System.Windows.Forms.Button();
			this.buttonCc = new System.Windows.Forms.Button();
			this.buttonBcc = new System.Windows.Forms.Button();
			this.radioStyle1 = new System.Windows.Forms.RadioButton();
			this.radioStyle2 = new System.Windows.Forms.RadioButton();
			this.radioTo = new System.Windows.Forms.RadioButton();
			this.radioCc = new System.Windows.Forms.RadioButton();
			this.radioBcc = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.labelStyle = new System.Windows.Forms.Label();
			this.bar1 = new DevComponents.DotNetBar.Bar();
			this.buttonItem1 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem2 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem3 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem4 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem5 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem6 = new DevComponents.DotNetBar.ButtonItem();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bar1)).BeginInit();
			this.SuspendLayout();
			// 
			// listViewAddress
			// 
			this.listViewAddress.BackColor = System.Drawing.Color.AliceBlue;
			this.listViewAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.listViewAddress.FullRowSelect = true;
			this.listViewAddress.HideSelection = false;
			this.listViewAddress.Location = new System.Drawing.Point(9, 80);
			this.listViewAddress.Name = "listViewAddress";
			this.listViewAddress.Size = new System.Drawing.Size(310, 282);
			this.listViewAddress.TabIndex = 2;
			this.listViewAddress.UseCompatibleStateImageBehavior = false;
			this.listViewAddress.View = System.Windows.Forms.View.Details;
			this.listViewAddress.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewAddress_ColumnClick);
			this.listViewAddress.DoubleClick += new System.EventHandler(this.listViewAddress_DoubleClick);
			this.listViewAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewAddress_KeyDown);
			// 
			// listBoxTo
			// 
			this.listBoxTo.BackColor = System.Drawing.Color.AliceBlue;
			this.listBoxTo.Location = new System.Drawing.Point(405, 80);
			this.listBoxTo.Name = "listBoxTo";
			this.listBoxTo.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxTo.Size = new System.Drawing.Size(310, 82);
			this.listBoxTo.TabIndex = 9;
			this.listBoxTo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxTo_KeyDown);
			this.listBoxTo.Leave += new System.EventHandler(this.listBoxTo_Leave);
			// 
			// listBoxCc
			// 
			this.listBoxCc.BackColor = System.Drawing.Color.AliceBlue;
			this.listBoxCc.Location = new System.Drawing.Point(405, 188);
			this.listBoxCc.Name = "listBoxCc";
			this.listBoxCc.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxCc.Size = new System.Drawing.Size(310, 82);
			this.listBoxCc.TabIndex = 10;
			this.listBoxCc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxCc_KeyDown);
			this.listBoxCc.Leave += new System.EventHandler(this.listBoxCc_Leave);
			// 
			// listBoxBcc
			// 
			this.listBoxBcc.BackColor = System.Drawing.Color.AliceBlue;
			this.listBoxBcc.Location = new System.Drawing.Point(405, 293);
			this.listBoxBcc.Name = "listBoxBcc";
			this.listBoxBcc.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxBcc.Size = new System.Drawing.Size(310, 69);
			this.listBoxBcc.TabIndex = 11;
			this.listBoxBcc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxBcc_KeyDown);
			this.listBoxBcc.Leave += new System.EventHandler(this.listBoxBcc_Leave);
			// 
			// buttonTo
			// 
			this.buttonTo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonTo.Location = new System.Drawing.Point(344, 122);
			this.buttonTo.Name = "buttonTo";
			this.buttonTo.Size = new System.Drawing.Size(55, 24);
			this.buttonTo.TabIndex = 6;
			this.buttonTo.Text = "To >";
			this.buttonTo.Click += new System.EventHandler(this.buttonTo_Click);
			// 
			// buttonCc
			// 
			this.buttonCc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCc.Location = new System.Drawing.Point(344, 224);
			this.buttonCc.Name = "buttonCc";
			this.buttonCc.Size = new System.Drawing.Size(55, 24);
			this.buttonCc.TabIndex = 7;
			this.buttonCc.Text = "Cc >";
			this.buttonCc.Click += new System.EventHandler(this.buttonCc_Click);
			// 
			// buttonBcc
			// 
			this.buttonBcc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBcc.Location = new System.Drawing.Point(344, 319);
			this.buttonBcc.Name = "buttonBcc";
			this.buttonBcc.Size = new System.Drawing.Size(55, 24);
			this.buttonBcc.TabIndex = 8;
			this.buttonBcc.Text = "Bcc >";
			this.buttonBcc.Click += new System.EventHandler(this.buttonBcc_Click);
			// 
			// radioStyle1
			// 
			this.radioStyle1.Checked = true;
			this.radioStyle1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioStyle1.Location = new System.Drawing.Point(50, 0);
			this.radioStyle1.Name = "radioStyle1";
			this.radioStyle1.Size = new System.Drawing.Size(160, 21);
			this.radioStyle1.TabIndex = 1;
			this.radioStyle1.TabStop = true;
			this.radioStyle1.Text = "Name <user@host.domain>";
			// 
			// radioStyle2
			// 
			this.radioStyle2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioStyle2.Location = new System.Drawing.Point(210, 0);
			this.radioStyle2.Name = "radioStyle2";
			this.radioStyle2.Size = new System.Drawing.Size(115, 21);
			this.radioStyle2.TabIndex = 2;
			this.radioStyle2.Text = "user@host.domain";
			// 
			// radioTo
			// 
			this.radioTo.Checked = true;
			this.radioTo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioTo.Location = new System.Drawing.Point(328, 118);
			this.radioTo.Name = "radioTo";
			this.radioTo.Size = new System.Drawing.Size(12, 28);
			this.radioTo.TabIndex = 3;
			this.radioTo.TabStop = true;
			// 
			// radioCc
			// 
			this.radioCc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioCc.Location = new System.Drawing.Point(327, 222);
			this.radioCc.Name = "radioCc";
			this.radioCc.Size = new System.Drawing.Size(12, 28);
			this.radioCc.TabIndex = 4;
			// 
			// radioBcc
			// 
			this.radioBcc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioBcc.Location = new System.Drawing.Point(327, 322);
			this.radioBcc.Name = "radioBcc";
			this.radioBcc.Size = new System.Drawing.Size(12, 16);
			this.radioBcc.TabIndex = 5;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.labelStyle);
			this.panel1.Controls.Add(this.radioStyle1);
			this.panel1.Controls.Add(this.radioStyle2);
			this.panel1.Location = new System.Drawing.Point(399, 52);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(325, 22);
			this.panel1.TabIndex = 1;
			// 
			// labelStyle
			// 
			this.labelStyle.Location = new System.Drawing.Point(0, 0);
			this.labelStyle.Name = "labelStyle";
			this.labelStyle.Size = new System.Drawing.Size(50, 21);
			this.labelStyle.TabIndex = 0;
			this.labelStyle.Text = "Format";
			this.labelStyle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// bar1
			// 
			this.bar1.BackColor = System.Drawing.Color.SteelBlue;
			this.bar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.bar1.FadeEffect = true;
			this.bar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.buttonItem1,
            this.buttonItem2,
            this.buttonItem3,
            this.buttonItem4,
            this.buttonItem5,
            this.buttonItem6});
			this.bar1.Location = new System.Drawing.Point(0, 0);
			this.bar1.Name = "bar1";
			this.bar1.RoundCorners = false;
			this.bar1.Size = new System.Drawing.Size(731, 25);
			this.bar1.Stretch = true;
			this.bar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this.bar1.TabIndex = 13;
			this.bar1.TabStop = false;
			this.bar1.Text = "bar1";
			// 
			// buttonItem1
			// 
			this.buttonItem1.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem1.ForeColor = System.Drawing.Color.White;
			this.buttonItem1.ImagePaddingHorizontal = 8;
			this.buttonItem1.Name = "buttonItem1";
			this.buttonItem1.Text = "Add contact";
			this.buttonItem1.Click += new System.EventHandler(this.buttonItem1_Click);
			// 
			// buttonItem2
			// 
			this.buttonItem2.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem2.ForeColor = System.Drawing.Color.White;
			this.buttonItem2.ImagePaddingHorizontal = 8;
			this.buttonItem2.Name = "buttonItem2";
			this.buttonItem2.Text = "Delete";
			this.buttonItem2.Click += new System.EventHandler(this.buttonItem2_Click);
			// 
			// buttonItem3
			// 
			this.buttonItem3.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem3.ForeColor = System.Drawing.Color.White;
			this.buttonItem3.ImagePaddingHorizontal = 8;
			this.buttonItem3.Name = "buttonItem3";
			this.buttonItem3.Text = "Edit";
			this.buttonItem3.Click += new System.EventHandler(this.buttonItem3_Click);
			// 
			// buttonItem4
			// 
			this.buttonItem4.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem4.ForeColor = System.Drawing.Color.White;
			this.buttonItem4.ImagePaddingHorizontal = 8;
			this.buttonItem4.Name = "buttonItem4";
			this.buttonItem4.Text = "Send to message";
			this.buttonItem4.Click += new System.EventHandler(this.buttonItem4_Click);
			// 
			// buttonItem5
			// 
			this.buttonItem5.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem5.ForeColor = System.Drawing.Color.White;
			this.buttonItem5.ImagePaddingHorizontal = 8;
			this.buttonItem5.Name = "buttonItem5";
			this.buttonItem5.Text = "Import";
			this.buttonItem5.Click += new System.EventHandler(this.buttonItem5_Click);
			// 
			// buttonItem6
			// 
			this.buttonItem6.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
			this.buttonItem6.ForeColor = System.Drawing.Color.White;
			this.buttonItem6.ImagePaddingHorizontal = 8;
			this.buttonItem6.Name = "buttonItem6";
			this.buttonItem6.Text = "Export";
			this.buttonItem6.Click += new System.EventHandler(this.buttonItem6_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(3, 36);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(157, 32);
			this.label1.TabIndex = 14;
			this.label1.Text = "address book";
			// 
			// FormAddressBook
			// 
			this.BackColor = System.Drawing.Color.LightBlue;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(731, 381);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.bar1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.radioTo);
			this.Controls.Add(this.buttonTo);
			this.Controls.Add(this.listBoxBcc);
			this.Controls.Add(this.listBoxCc);
			this.Controls.Add(this.listBoxTo);
			this.Controls.Add(this.listViewAddress);
			this.Controls.Add(this.buttonCc);
			this.Controls.Add(this.buttonBcc);
			this.Controls.Add(this.radioCc);
			this.Controls.Add(this.radioBcc);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FormAddressBook";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Address Book";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormAddressBook_Closing);
			this.Load += new System.EventHandler(this.FormAddressBook_Load);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bar1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void listBoxBcc_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				this.deleteListBoxSelectedItems(this.listBoxBcc);
			}
		}

		private void listBoxBcc_Leave(object sender, EventArgs e)
		{
			this.listBoxBcc.SelectedItem = null;
		}

		private void listBoxCc_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				this.deleteListBoxSelectedItems(this.listBoxCc);
			}
		}

		private void listBoxCc_Leave(object sender, EventArgs e)
		{
			this.listBoxCc.SelectedItem = null;
		}

		private void listBoxTo_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				this.deleteListBoxSelectedItems(this.listBoxTo);
			}
		}

		private void listBoxTo_Leave(object sender, EventArgs e)
		{
			this.listBoxTo.SelectedItem = null;
		}

		/// <summary>
		/// Sorts by the clicked column as text; the sorter was built in Toggle mode.
		/// </summary>
		private void listViewAddress_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			this._listViewAddressSort.Sort(e.Column, AwListViewColumnType.String);
		}

		/// <summary>
		/// Double-click sends the selection to the list whose radio button is checked, and to Bcc
		/// when neither To nor Cc is checked.
		/// </summary>
		private void listViewAddress_DoubleClick(object sender, EventArgs e)
		{
			if (this.radioTo.Checked)
			{
				this.buttonTo_Click(null, null);
			}
			else
			{
				if (this.radioCc.Checked)
				{
					this.buttonCc_Click(null, null);
				}
				else
				{
					this.buttonBcc_Click(null, null);
				}
			}
		}

		private void listViewAddress_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void menuAddressAdd_Click(object sender, EventArgs e)
		{
			this.add();
		}

		private void menuAddressBcc_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxBcc);
		}

		private void menuAddressCc_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxCc);
		}

		private void menuAddressDelete_Click(object sender, EventArgs e)
		{
			this.delete();
		}

		private void menuAddressEdit_Click(object sender, EventArgs e)
		{
			this.edit();
		}

		/// <summary>
		/// A null _targetForm opens a new editor; otherwise the form given through EntryTargetForm
		/// is brought to the front in normal state. In both cases its To, Cc and Bcc are
		/// overwritten. The reference is then dropped, so the next call opens a new editor unless
		/// EntryTargetForm is set again.
		/// </summary>
		private void menuAddressInput_Click(object sender, EventArgs e)
		{
			if (this._targetForm == null)
			{
				this._targetForm = new FormMailEdit();
				this._targetForm.Show();
				this._targetForm.To = this.getAddressesText(this.listBoxTo);
				this._targetForm.Cc = this.getAddressesText(this.listBoxCc);
				this._targetForm.Bcc = this.getAddressesText(this.listBoxBcc);
			}
			else
			{
				AwFormUtility.ActivateWithStateNormal(this._targetForm);
				this._targetForm.To = this.getAddressesText(this.listBoxTo);
				this._targetForm.Cc = this.getAddressesText(this.listBoxCc);
				this._targetForm.Bcc = this.getAddressesText(this.listBoxBcc);
			}
			this._targetForm = null;
		}

		private void menuAddressTo_Click(object sender, EventArgs e)
		{
			this.addListBoxItemsFromSelectedListViewItems(this.listBoxTo);
		}

		private void menuFileClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void menuFileExport_Click(object sender, EventArgs e)
		{
			this.export();
		}

		private void menuFileImport_Click(object sender, EventArgs e)
		{
			this.import();
		}

		/// <summary>
		/// Outside "Professional Edition" the column headers cannot be clicked, which turns off
		/// column sorting.
		/// </summary>
		private void setupControlStateForCurrentEdition()
		{
			bool flag = AppValue.EditionName != "Professional Edition";
			if (flag)
			{
				this.listViewAddress.HeaderStyle = ColumnHeaderStyle.Nonclickable;
				bool flag2 = AppValue.EditionName == "Light Edition";
			}
		}

		/// <summary>
		/// Rebuilds every item from _dv in the view's sort order; BeginUpdate and EndUpdate hold
		/// off redrawing while the list is cleared and refilled.
		/// </summary>
		private void setupListViewValue()
		{
			this.listViewAddress.BeginUpdate();
			this.listViewAddress.Items.Clear();
			for (int i = 0; i < this._dv.Count; i++)
			{
				string[] items = new string[]
				{
				this._dv[i]["adr_id"].ToString(),
				this._dv[i]["adr_name"].ToString(),
				this._dv[i]["adr_email"].ToString()
				};
				this.listViewAddress.Items.Add(new ListViewItem(items));
			}
			this.listViewAddress.EndUpdate();
		}

		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
		}

		//
		// Properties
		//
		public string Bcc
		{
			get
			{
				return this.getAddressesText(this.listBoxBcc);
			}
			// Replaces the whole list with the parsed addresses; the getter returns the same
			// comma-joined text as getAddressesText.
			set
			{
				this.listBoxBcc.Items.Clear();
				this.addListBoxItemsFromAddressText(value, this.listBoxBcc);
			}
		}

		public string Cc
		{
			get
			{
				return this.getAddressesText(this.listBoxCc);
			}
			set
			{
				this.listBoxCc.Items.Clear();
				this.addListBoxItemsFromAddressText(value, this.listBoxCc);
			}
		}

		public FormMailEdit EntryTargetForm
		{
			set
			{
				this._targetForm = value;
			}
		}

		/// <summary>
		/// Picks the recipient list that double-click uses: 2 selects Cc, 3 selects Bcc, and any
		/// other value, 1 included, selects To.
		/// </summary>
		public int FlagNumber
		{
			set
			{
				if (value != 1)
				{
					if (value != 2)
					{
						if (value != 3)
						{
							this.radioTo.Checked = true;
						}
						else
						{
							this.radioBcc.Checked = true;
						}
					}
					else
					{
						this.radioCc.Checked = true;
					}
				}
				else
				{
					this.radioTo.Checked = true;
				}
			}
		}

		public string To
		{
			get
			{
				return this.getAddressesText(this.listBoxTo);
			}
			set
			{
				this.listBoxTo.Items.Clear();
				this.addListBoxItemsFromAddressText(value, this.listBoxTo);
			}
		}

		private void addToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.add();
		}

		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.delete();
		}

		private void editToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.edit();
		}


		/// <summary>
		/// Same steps as menuAddressInput_Click: the recipient text is pushed into the editor, and
		/// _targetForm is then cleared.
		/// </summary>
		private void inputToMailToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this._targetForm == null)
			{
				this._targetForm = new FormMailEdit();
				this._targetForm.Show();
				this._targetForm.To = this.getAddressesText(this.listBoxTo);
				this._targetForm.Cc = this.getAddressesText(this.listBoxCc);
				this._targetForm.Bcc = this.getAddressesText(this.listBoxBcc);
			}
			else
			{
				AwFormUtility.ActivateWithStateNormal(this._targetForm);
				this._targetForm.To = this.getAddressesText(this.listBoxTo);
				this._targetForm.Cc = this.getAddressesText(this.listBoxCc);
				this._targetForm.Bcc = this.getAddressesText(this.listBoxBcc);
			}
			this._targetForm = null;
		}

		private void importToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.import();
		}

		private void exportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.export();
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Toolbar items 1 to 6 call add, delete, edit, send to message, import and export in that
		/// order.
		/// </summary>
		private void buttonItem1_Click(object sender, EventArgs e)
		{
			this.add();
		}

		private void buttonItem2_Click(object sender, EventArgs e)
		{
			this.delete();
		}

		private void buttonItem3_Click(object sender, EventArgs e)
		{
			this.edit();
		}

		private void buttonItem4_Click(object sender, EventArgs e)
		{
			// Always opens a new editor, ignoring any form set through EntryTargetForm, and leaves
			// _targetForm pointing at it. A later menuAddressInput_Click will therefore bring this
			// editor to the front instead of opening another.
			this._targetForm = new FormMailEdit();
			this._targetForm.Show();
			this._targetForm.To = this.getAddressesText(this.listBoxTo);
			this._targetForm.Cc = this.getAddressesText(this.listBoxCc);
			this._targetForm.Bcc = this.getAddressesText(this.listBoxBcc);
		}

		private void buttonItem5_Click(object sender, EventArgs e)
		{
			this.import();
		}

		private void buttonItem6_Click(object sender, EventArgs e)
		{
			this.export();
		}
	}
}

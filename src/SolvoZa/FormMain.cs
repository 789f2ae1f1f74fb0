using System;
using System.Windows.Forms;
using Telsano.Data;
using Telsano.Utility;

namespace SolvoZa
{
	/// <summary>
	/// Main window. It opens the message tables that AppCommon writes through and opens the
	/// address book.
	/// </summary>
	public class FormMain : Form
	{
		//
		// Fields
		//
		private Button buttonAddressBook;

		//
		// Constructors
		//

		public FormMain()
		{
			InitializeComponent();
		}

		//
		// Methods
		//
		private void buttonAddressBook_Click(object sender, EventArgs e)
		{
			// The address book sets AppCommon.AddressBookForm in its Load and clears it when it
			// closes, so only one is open at a time.
			if (AppCommon.AddressBookForm == null)
			{
				FormAddressBook formAddressBook = new FormAddressBook();
				formAddressBook.Show();
			}
			else
			{
				AwFormUtility.ActivateWithStateNormal(AppCommon.AddressBookForm);
			}
		}

		private void FormMain_Load(object sender, EventArgs e)
		{
			// SetupMdbDataFromSrcMessage finds rows in DvMd1 and DvMd2 and writes them back
			// through DbExDataMd1 and DbExDataMd2.
			AppCommon.DbExDataMd1 = new AwDbExData(AppCommon.DataFileName, "md1tbl");
			AppCommon.DbExDataMd1.Fill("SELECT * FROM md1tbl");
			AppCommon.DvMd1 = AppCommon.DbExDataMd1.View;
			AppCommon.DbExDataMd2 = new AwDbExData(AppCommon.DataFileName, "md2tbl");
			AppCommon.DbExDataMd2.Fill("SELECT * FROM md2tbl");
			AppCommon.DvMd2 = AppCommon.DbExDataMd2.View;
		}

		private void InitializeComponent()
		{
			this.buttonAddressBook = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonAddressBook
			// 
			this.buttonAddressBook.Location = new System.Drawing.Point(12, 12);
			this.buttonAddressBook.Name = "buttonAddressBook";
			this.buttonAddressBook.Size = new System.Drawing.Size(120, 24);
			this.buttonAddressBook.TabIndex = 0;
			this.buttonAddressBook.Text = "Address Book";
			this.buttonAddressBook.Click += new System.EventHandler(this.buttonAddressBook_Click);
			// 
			// FormMain
			// 
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.buttonAddressBook);
			this.Name = "FormMain";
			this.Text = "Element Mail";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.ResumeLayout(false);

		}
	}
}

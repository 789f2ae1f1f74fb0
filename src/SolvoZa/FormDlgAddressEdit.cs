/*
 * A modal contact dialog with one box for the name and one for the mail address. Callers fill and
 * read the boxes through Fn and Email, which pass straight through to the text boxes. OK and
 * Cancel close the dialog with the matching DialogResult, and Enter and Esc press them.
 */
using System;
using System.Windows.Forms;

namespace SolvoZa
{
	/// <summary>
	/// Contact dialog for the address book's add and edit: the name (Fn) and the mail address.
	/// </summary>
	public class FormDlgAddressEdit : Form
	{
		//
		// Fields
		//
		private Button buttonCancel;

		private Button buttonOK;

		private Label labelEmail;

		private Label labelFn;

		private TextBox textBoxEmail;

		private TextBox textBoxFn;

		//
		// Constructors
		//

		public FormDlgAddressEdit()
		{
			InitializeComponent();
		}

		//
		// Methods
		//
		private void InitializeComponent()
		{
			this.labelFn = new System.Windows.Forms.Label();
			this.textBoxFn = new System.Windows.Forms.TextBox();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelFn
			// 
			this.labelFn.Location = new System.Drawing.Point(12, 15);
			this.labelFn.Name = "labelFn";
			this.labelFn.Size = new System.Drawing.Size(80, 20);
			this.labelFn.TabIndex = 0;
			this.labelFn.Text = "Name";
			// 
			// textBoxFn
			// 
			this.textBoxFn.Location = new System.Drawing.Point(98, 12);
			this.textBoxFn.Name = "textBoxFn";
			this.textBoxFn.Size = new System.Drawing.Size(250, 20);
			this.textBoxFn.TabIndex = 1;
			// 
			// labelEmail
			// 
			this.labelEmail.Location = new System.Drawing.Point(12, 41);
			this.labelEmail.Name = "labelEmail";
			this.labelEmail.Size = new System.Drawing.Size(80, 20);
			this.labelEmail.TabIndex = 2;
			this.labelEmail.Text = "Mail address";
			// 
			// textBoxEmail
			// 
			this.textBoxEmail.Location = new System.Drawing.Point(98, 38);
			this.textBoxEmail.Name = "textBoxEmail";
			this.textBoxEmail.Size = new System.Drawing.Size(250, 20);
			this.textBoxEmail.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(192, 70);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 24);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(273, 70);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 24);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// FormDlgAddressEdit
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(360, 106);
			this.Controls.Add(this.labelFn);
			this.Controls.Add(this.textBoxFn);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.textBoxEmail);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDlgAddressEdit";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Contact";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		//
		// Properties
		//
		public string Email
		{
			get
			{
				return this.textBoxEmail.Text;
			}
			set
			{
				this.textBoxEmail.Text = value;
			}
		}

		/// <summary>
		/// Holds the name box's text, so an empty box reads as "".
		/// </summary>
		public string Fn
		{
			get
			{
				return this.textBoxFn.Text;
			}
			set
			{
				this.textBoxFn.Text = value;
			}
		}
	}
}

/*
 * A message window with To, Cc and Bcc boxes, one per row. The To, Cc and Bcc properties read and
 * write the boxes directly, so a value set while the window is open shows at once. The window has
 * no buttons of its own. It keeps the default resizable border.
 */
using System;
using System.Windows.Forms;

namespace SolvoZa
{
	/// <summary>
	/// Message window. The address book's "Send to message" fills its To, Cc and Bcc.
	/// </summary>
	public class FormMailEdit : Form
	{
		//
		// Fields
		//
		private Label labelBcc;

		private Label labelCc;

		private Label labelTo;

		private TextBox textBoxBcc;

		private TextBox textBoxCc;

		private TextBox textBoxTo;

		//
		// Constructors
		//

		public FormMailEdit()
		{
			InitializeComponent();
		}

		//
		// Methods
		//
		private void InitializeComponent()
		{
			this.labelTo = new System.Windows.Forms.Label();
			this.textBoxTo = new System.Windows.Forms.TextBox();
			this.labelCc = new System.Windows.Forms.Label();
			this.textBoxCc = new System.Windows.Forms.TextBox();
			this.labelBcc = new System.Windows.Forms.Label();
			this.textBoxBcc = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelTo
			// 
			this.labelTo.Location = new System.Drawing.Point(12, 15);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(40, 20);
			this.labelTo.TabIndex = 0;
			this.labelTo.Text = "To";
			// 
			// textBoxTo
			// 
			this.textBoxTo.Location = new System.Drawing.Point(58, 12);
			this.textBoxTo.Name = "textBoxTo";
			this.textBoxTo.Size = new System.Drawing.Size(450, 20);
			this.textBoxTo.TabIndex = 1;
			// 
			// labelCc
			// 
			this.labelCc.Location = new System.Drawing.Point(12, 41);
			this.labelCc.Name = "labelCc";
			this.labelCc.Size = new System.Drawing.Size(40, 20);
			this.labelCc.TabIndex = 2;
			this.labelCc.Text = "Cc";
			// 
			// textBoxCc
			// 
			this.textBoxCc.Location = new System.Drawing.Point(58, 38);
			this.textBoxCc.Name = "textBoxCc";
			this.textBoxCc.Size = new System.Drawing.Size(450, 20);
			this.textBoxCc.TabIndex = 3;
			// 
			// labelBcc
			// 
			this.labelBcc.Location = new System.Drawing.Point(12, 67);
			this.labelBcc.Name = "labelBcc";
			this.labelBcc.Size = new System.Drawing.Size(40, 20);
			this.labelBcc.TabIndex = 4;
			this.labelBcc.Text = "Bcc";
			// 
			// textBoxBcc
			// 
			this.textBoxBcc.Location = new System.Drawing.Point(58, 64);
			this.textBoxBcc.Name = "textBoxBcc";
			this.textBoxBcc.Size = new System.Drawing.Size(450, 20);
			this.textBoxBcc.TabIndex = 5;
			// 
			// FormMailEdit
			// 
			this.ClientSize = new System.Drawing.Size(520, 96);
			this.Controls.Add(this.labelTo);
			this.Controls.Add(this.textBoxTo);
			this.Controls.Add(this.labelCc);
			this.Controls.Add(this.textBoxCc);
			this.Controls.Add(this.labelBcc);
			this.Controls.Add(this.textBoxBcc);
			this.Name = "FormMailEdit";
			this.Text = "Message";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		//
		// Properties
		//
		public string Bcc
		{
			get
			{
				return this.textBoxBcc.Text;
			}
			set
			{
				this.textBoxBcc.Text = value;
			}
		}

		public string Cc
		{
			get
			{
				return this.textBoxCc.Text;
			}
			set
			{
				this.textBoxCc.Text = value;
			}
		}

		/// <summary>
		/// Holds the text of the To box as typed, with no splitting or checking of addresses.
		/// </summary>
		public string To
		{
			get
			{
				return this.textBoxTo.Text;
			}
			set
			{
				this.textBoxTo.Text = value;
			}
		}
	}
}

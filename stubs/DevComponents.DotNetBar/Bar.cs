// A stand-in for DevComponents.DotNetBar, a commercial toolbar library that no package registry
// serves. Written from its callers (FormAddressBook's InitializeComponent): a Bar is a
// Windows Forms ToolStrip that shows its ButtonItems as buttons, and a click on one raises the
// item's Click. The look-only settings are kept and otherwise ignored
// (Stretch is the ToolStrip's own).
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public enum eDotNetBarStyle { Office2007 }

	public enum eButtonColor { Flat }

	public class BaseItem : ToolStripButton
	{
	}

	public class ButtonItem : BaseItem
	{
		public eButtonColor ColorTable;
		public int ImagePaddingHorizontal;
	}

	public class Bar : ToolStrip, ISupportInitialize
	{
		public bool FadeEffect;
		public bool RoundCorners;
		public eDotNetBarStyle Style;

		public Bar()
		{
			this.GripStyle = ToolStripGripStyle.Hidden;
			// The system renderer paints the BackColor the form gives the bar.
			this.RenderMode = ToolStripRenderMode.System;
		}

		public void BeginInit() { }

		public void EndInit() { }
	}
}

// SKELETON, to be replaced.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public enum eDotNetBarStyle { Office2007 }
	public enum eButtonColor { Flat }
	public class BaseItem { public string Name; public string Text; public event EventHandler Click; }
	public class ButtonItem : BaseItem { public eButtonColor ColorTable; public Color ForeColor; public int ImagePaddingHorizontal; }
	public class Bar : Control { public List<BaseItem> Items = new List<BaseItem>(); public bool FadeEffect; public bool RoundCorners; public bool Stretch; public eDotNetBarStyle Style; }
}

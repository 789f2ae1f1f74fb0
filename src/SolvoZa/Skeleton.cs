// SKELETON, to be replaced by the real classes.
using System;
using System.Windows.Forms;

namespace SolvoZa
{
	public class FormMain : Form { }
	public class FormMailEdit : Form { public string To; public string Cc; public string Bcc; }
	public class FormDlgAddressEdit : Form { public string Fn; public string Email; }
	public class AppSystemNodeId { public static Guid Send = Guid.Empty; }
	static class Program { [STAThread] static void Main() { } }
}
namespace Telsano.Setting
{
	public class AwFormSetting { public void RestoreLocation(Form f) { } public void RestoreSize(Form f) { } }
}

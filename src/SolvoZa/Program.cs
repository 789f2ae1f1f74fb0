using System;
using System.IO;
using System.Windows.Forms;

namespace SolvoZa
{
	static class Program
	{
		/// <summary>
		/// The data folders beside the exe are made when missing, then the main window runs.
		/// </summary>
		[STAThread]
		static void Main()
		{
			if (!Directory.Exists(AppCommon.AppSrcMessagePath))
			{
				Directory.CreateDirectory(AppCommon.AppSrcMessagePath);
			}
			if (!Directory.Exists(AppCommon.AppCachePath))
			{
				Directory.CreateDirectory(AppCommon.AppCachePath);
			}
			if (!Directory.Exists(AppCommon.AppWorkSpacePath))
			{
				Directory.CreateDirectory(AppCommon.AppWorkSpacePath);
			}
			AppCommon.MainForm = new FormMain();
			Application.Run(AppCommon.MainForm);
		}
	}
}

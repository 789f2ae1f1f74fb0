using System;
using System.Windows.Forms;

namespace Telsano.IO
{
	/// <summary>
	/// OpenFileDialog/SaveFileDialogのラッパー
	/// 既定値が空白ではなく、フィルタが未指定だと標準設定ではなくて
	/// すべてのファイル(*.*)|*.*になるように調整
	/// エラー処理も加え、閉じたあとの捜査もこの中で終わるようにする
	/// that simplifies the handling of the open and save dialog boxes.
	/// </summary>
	public class AwFileDialog
	{
		/// <summary>
		/// インスタンスを作らないようにする
		/// </summary>
		private AwFileDialog()
		{
		}


		/// <summary>
		/// 「開く」ダイアログボックスを表示し、選択されたファイルのパスのみを返す。
		/// disp file opening dialog box, and return file path selected.
		/// </summary>
		/// <param name="title">title text of "Open".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>file path selected.</returns>
		public static string GetOpenFileName(string title, string initialDirectory, string filter)
		{
			// Passes a null owner, so the dialog is shown with no parent window.
			return GetOpenFileName(null, title, initialDirectory, filter);
  		} // public static string GetOpenFileName(string title, string initialDirectory, string filter)



		/// <summary>
		/// 「開く」ダイアログボックスを表示し、選択されたファイルのパスのみを返す。
		/// disp file opening dialog box, and return file path selected.
		/// </summary>
		/// <param name="owner">親ウィンドウを指定。nullなら指定なし</param>
		/// <param name="title">title text of "Open".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>file path selected.</returns>
		public static string GetOpenFileName(IWin32Window owner, string title, string initialDirectory, string filter)
		{
			// Holds the dialog's result. Only OK yields a path. Cancel or closing the dialog
			// leaves the empty string.
			DialogResult r;
			// An empty string is the "nothing chosen" value, so callers test for "" rather than
			// null.
			string selectedFileName = "";
			OpenFileDialog dlg = new OpenFileDialog();
			
			// Empty arguments leave the dialog's own defaults in place. Only non-empty values
			// override them.
			if (title != "")
			{
				dlg.Title = title;
			} // if (title != "")
			
			if (initialDirectory != "")
			{
				dlg.InitialDirectory = initialDirectory;
			} // if (initialDirectory != "")
			
			// With no filter the dialog would list files unfiltered. This sets an explicit
			// all-files entry instead.
			if (filter != "")
			{
				dlg.Filter = filter;
			}
			else
			{
				// The filter uses the "label|pattern" pair format. Pairs must alternate, or
				// setting Filter throws.
				dlg.Filter = "All files (*.*)|*.*";
			} // if (filter != "")
			
			// ShowDialog(owner) makes the dialog modal to that window. The parameterless overload
			// uses the active window.
			if (owner == null)
			{
				r = dlg.ShowDialog();
			}
			else
			{
				r = dlg.ShowDialog(owner);
			} // if (owner == null)
			
			if (r == DialogResult.OK)
			{
				selectedFileName = dlg.FileName;
			} // if
			
			return selectedFileName;
		} // public static string GetOpenFileName(IWin32Window owner, string title, string initialDirectory, string filter)






		/// <summary>
		/// 「開く」ダイアログボックスを表示し、選択された複数のファイルのパスの配列を返す。
		/// disp file opening dialog box(multi select mode),
		/// and return file path selected.
		/// </summary>
		/// <param name="title">title text of "Open".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>the file path array selected.</returns>
		public static string[] GetOpenFileNames(string title, string initialDirectory, string filter)
		{
			// Passes a null owner, which goes down the parentless ShowDialog branch.
			return GetOpenFileNames(null, title, initialDirectory, filter);
  		} // public static string[] GetOpenFileNames(string title, string initialDirectory, string filter)




		/// <summary>
		/// 「開く」ダイアログボックスを表示し、選択された複数のファイルのパスの配列を返す。
		/// disp file opening dialog box(multi select mode),
		/// and return file path selected.
		/// </summary>
		/// <param name="owner">親ウィンドウを指定。nullなら指定なし</param>
		/// <param name="title">title text of "Open".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>the file path array selected.</returns>
		public static string[] GetOpenFileNames(IWin32Window owner, string title, string initialDirectory, string filter)
		{
			// Stays null on cancel or on an exception. Callers must check for null here, not for
			// an empty array.
			string[] selectedFileNames = null;
			OpenFileDialog dlg = new OpenFileDialog();
			
			// The same empty-means-default rule as the single-file version.
			if (title != "")
			{
				dlg.Title = title;
			} // if (title != "")
			
			if (initialDirectory != "")
			{
				dlg.InitialDirectory = initialDirectory;
			} // if (initialDirectory != "")
			
			if (filter != "")
			{
				dlg.Filter = filter;
			}
			else
			{
				dlg.Filter = "All files (*.*)|*.*";
			} // if (filter != "")
			
			// 複数ファイルを選択
			// select listfile
			dlg.Multiselect = true;

			// Only this multi-select variant catches exceptions. It reports them in a message box
			// and returns null.
			try
			{
				DialogResult r;
				if (owner == null)
				{
					r = dlg.ShowDialog();
				}
				else
				{
					r = dlg.ShowDialog(owner);
				} // if (owner == null)
			
				if (r == DialogResult.OK)
				{
					// FileNames holds every selected path. With a single selection it has one
					// element.
					selectedFileNames = dlg.FileNames;
				} // if
			}
			catch (Exception e)
			{
				MessageBox.Show (e.Message + "    ", "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			} // try ~ catch
			
			return selectedFileNames;
		} // public static string[] GetOpenFileNames(IWin32Window owner, string title, string initialDirectory, string filter)


		/// <summary>
		/// 「名前を付けて保存」ダイアログボックスを表示し、選択されたファイルのパスのみを返す。
		/// disp "Save as" dialog box, and save the file path selected.
		/// </summary>
		/// <param name="title">title text of "Save as".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="fileName">the first selecting file  <c>fileName</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>file path selected.</returns>
		public static string GetSaveFileName(string title, string initialDirectory, string fileName, string filter)
		{
			// Passes a null owner. The other arguments follow the same empty-means-default rule.
			return GetSaveFileName(null, title, initialDirectory, fileName, filter);
		} // public static string GetSaveFileName(string title, string initialDirectory, string fileName, string filter)



		/// <summary>
		/// 「名前を付けて保存」ダイアログボックスを表示し、選択されたファイルのパスのみを返す。
		/// disp "Save as" dialog box, and save the file path selected.
		/// </summary>
		/// <param name="owner">親ウィンドウを指定。nullなら指定なし</param>
		/// <param name="title">title text of "Save as".  <c>title</c> = "" suppress this.</param>
		/// <param name="initialDirectory">the first skipping folder  <c>initialDirectory</c> = "" suppress this.</param>
		/// <param name="fileName">the first selecting file  <c>fileName</c> = "" suppress this.</param>
		/// <param name="filter"> such as  <c>filter</c> = "Text Files(*.txt)|*.txt|All Files(*.*)|*.*" prvide @"Text Files(*.txt)|*.txt|All Files(*.*)|*.*"
		///  <c>filter</c> = "" suppress this.</param>
		/// <returns>file path selected.</returns>
		public static string GetSaveFileName(IWin32Window owner, string title, string initialDirectory, string fileName, string filter)
		{
			DialogResult r;
			string selectedFileName = "";
			SaveFileDialog dlg = new SaveFileDialog();
			
			if (title != "")
			{
				dlg.Title = title;
			} // if (title != "")
			
			if (initialDirectory != "")
			{
				dlg.InitialDirectory = initialDirectory;
			} // if (initialDirectory != "")
			
			// Pre-fills the name box. An empty value leaves it blank.
			if (fileName != "")
			{
				dlg.FileName = fileName;
			} // if (fileName != "")
			
			// With no filter the dialog uses the all-files entry, as the open dialogs do.
			if (filter != "")
			{
				dlg.Filter = filter;
			}
			else
			{
				dlg.Filter = "All files (*.*)|*.*";
			} // if (filter != "")
			
			if (owner == null)
			{
				r = dlg.ShowDialog();
			}
			else
			{
				r = dlg.ShowDialog(owner);
			} // if (owner == null)
			
			// Any result other than OK returns "", so an empty string means the user cancelled.
			if (r == DialogResult.OK)
			{
				selectedFileName = dlg.FileName;
			} // if
			
			return selectedFileName;
		} // public static string GetSaveFileName(IWin32Window owner, string title, string initialDirectory, string fileName, string filter)




	} // public class AwFileDialog

} // namespace Telsano.IO

/*
 * Shows the shell folder-browser dialog and returns the chosen file-system path. GetDirectory
 * stores the title, description and initial folder in fields, then calls ShowDialog. ShowDialog
 * resolves the owner window, gets the root PIDL for StartLocation, builds the flag set and calls
 * SHBrowseForFolder with a callback. When the dialog finishes initialising, the callback applies
 * the stored title and preselects the initial folder. The chosen PIDL is converted to a path held
 * in SelectedDirectory, and the PIDLs are released through the shell allocator in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace Telsano.IO
{
	/// <summary>
	/// フォルダ選択ダイアログボックスを作成します。
	/// </summary>
	public class AwFolderDialog
	{
		/// <summary>
		/// Used both as the byte size of the display-name buffer and as the capacity of the path
		/// StringBuilder.
		/// </summary>
		private const Int32 MAX_PATH = 260;
		private const UInt32 BFFM_INITIALIZED = 1;
		private const Int32 BFFM_SETSELECTION = 1126;
		private string _descriptionText = String.Empty;
		private string _initialDirectory = String.Empty;
		/// <summary>
		/// Always combined with _publicOptions; ShowDialog removes NewDialogStyle on MTA threads.
		/// </summary>
		private BffStyles _privateOptions = BffStyles.NewDialogStyle;
		/// <summary>
		/// Defaults to RestrictToFilesystem plus RestrictToDomain, which is 3; setOptionField edits
		/// this set.
		/// </summary>
		private BffStyles _publicOptions = BffStyles.RestrictToFilesystem | BffStyles.RestrictToDomain;
		private string _selectedDirectory = String.Empty;
		private AwFolderId _startLocation = AwFolderId.Desktop;
		private string _title = String.Empty;

		[DllImport("user32.DLL")]
		private static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll", EntryPoint = "SendMessageA")]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, String lParam);

		[DllImport("user32.dll", EntryPoint = "SetWindowTextA")]
		private static extern Int32 SetWindowText(IntPtr hwnd, String lpString);

		[DllImport("shell32.DLL", CharSet = CharSet.Auto)]
		private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

		[DllImport("shell32.DLL")]
		private static extern Int32 SHGetMalloc(out IMalloc ppMalloc);

		[DllImport("shell32.DLL", CharSet = CharSet.Auto)]
		private static extern Int32 SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

		[DllImport("shell32.DLL")]
		private static extern Int32 SHGetSpecialFolderLocation(IntPtr hwndOwner, Int32 nFolder, out IntPtr ppidl);

		/// <summary>
		/// Field order and packing must match the native structure; lpfn marshals the delegate as a
		/// native function pointer that the dialog calls back.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		private struct BROWSEINFO
		{
			public IntPtr hwndOwner;
			public IntPtr pidlRoot;
			public IntPtr pszDisplayName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpszTitle;
			public Int32 ulFlags;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public BFFCALLBACK lpfn;
			public IntPtr lParam;
			public Int32 iImage;
		}

		/// <summary>
		/// Methods are declared in COM vtable order after IUnknown; that order, not the names,
		/// decides which native method each call reaches, so none may be moved.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000002-0000-0000-C000-000000000046")]
		private interface IMalloc // Originally: // IMalloc : System.IUnknown
		{
			// ptr is: IUnknown
			[PreserveSig]
			IntPtr Alloc([In] Int32 cb);
			[PreserveSig]
			IntPtr Realloc([In] IntPtr pv, [In] Int32 cb);
			[PreserveSig]
			void Free([In] IntPtr pv);
			[PreserveSig]
			Int32 GetSize([In] IntPtr pv);
			[PreserveSig]
			Int32 DidAlloc(IntPtr pv);
			[PreserveSig]
			void HeapMinimize();
		}

		/// <summary>
		/// Bit values passed in BROWSEINFO.ulFlags and combined with bitwise OR.
		/// </summary>
		[Flags]
		private enum BffStyles
		{
			BrowseForComputer = 0x1000,
			BrowseForEverything = 0x4000,
			BrowseForPrinter = 0x2000,
			NewDialogStyle = 0x40,
			RestrictToDomain = 2,
			RestrictToFilesystem = 1,
			RestrictToSubfolders = 8,
			ShowTextBox = 0x10,
			ValidateSelection = 0x20,
		}

		private delegate Int32 BFFCALLBACK(IntPtr hwnd, UInt32 uMsg, IntPtr lParam, IntPtr lpData);

		/// <summary>
		/// Acts only on BFFM_INITIALIZED; an empty title or initial folder skips that step. It
		/// returns 0 for every message.
		/// </summary>
		private Int32 callback(IntPtr hwnd, UInt32 uMsg, IntPtr lParam, IntPtr lpData)
		{
			if (uMsg == BFFM_INITIALIZED)
			{
				if (_title != String.Empty)
					SetWindowText(hwnd, _title);
				// A wParam of 1 tells the dialog that lParam is a path string rather than a PIDL.
				if (_initialDirectory != String.Empty)
					SendMessage(hwnd, BFFM_SETSELECTION, 1, _initialDirectory);
			}

			return 0;
		}

		/// <summary>
		/// ダイアログ表示
		/// </summary>
		/// <param name="title">タイトル</param>
		/// <param name="descriptionText">フォルダ選択中のラベル名</param>
		/// <param name="initialDirectory">初期ディレクトリ</param>
		/// <returns>選択したディレクトリのパス、キャンセル時は空文字列</returns>
		public string GetDirectory(string title, string descriptionText, string initialDirectory)
		{
			return GetDirectory(null, title, descriptionText, initialDirectory);
		}

		/// <summary>
		/// ダイアログ表示
		/// </summary>
		/// <param name="owner">親となるフォーム</param>
		/// <param name="title">タイトル</param>
		/// <param name="descriptionText">フォルダ選択中のラベル名</param>
		/// <param name="initialDirectory">初期ディレクトリ</param>
		/// <returns>選択したディレクトリのパス、キャンセル時は空文字列</returns>
		public string GetDirectory(IWin32Window owner, string title, string descriptionText, string initialDirectory)
		{
			// Stores the arguments in the same fields the properties expose, so they persist for
			// later ShowDialog calls. It returns "" on any cancel or failure, even if
			// SelectedDirectory still holds an earlier choice.
			string ret = "";

			this._title = title;
			this._descriptionText = descriptionText;
			this._initialDirectory = initialDirectory;

			// A null owner falls back to the active window in ShowDialog.
			if (this.ShowDialog(owner) == DialogResult.OK)
			{
				ret = _selectedDirectory;
			}
			return ret;
		}

		/// <summary>
		/// Gets the shell allocator that owns the PIDLs returned by the shell functions; the
		/// finally block frees them through it.
		/// </summary>
		private static IMalloc getSHMalloc()
		{
			IMalloc malloc;
			SHGetMalloc(out malloc);
			return malloc;
		}

		/// <summary>
		/// Sets or clears the given bits in _publicOptions; for example, mask 8 with turnOn true
		/// adds RestrictToSubfolders and turns the default 3 into 11.
		/// </summary>
		private void setOptionField(Int32 mask, Boolean turnOn)
		{
			if (turnOn)
				_publicOptions |= (BffStyles)mask;
			else
				_publicOptions &= ~(BffStyles)mask;
		}

		/// <summary>
		/// 所有ウィンドウを指定しないでダイアログ表示
		/// </summary>
		/// <returns>Win32Api.SHBrowseForFolder メソッド を実行した結果</returns>
		public DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		/// <summary>
		/// 所有ウィンドウを指定してダイアログ表示
		/// </summary>
		/// <param name="owner">親となるフォーム</param>
		/// <returns>Win32Api.SHBrowseForFolder メソッド を実行した結果</returns>
		public DialogResult ShowDialog(IWin32Window owner)
		{
			// Returns Cancel without showing anything when the root folder location cannot be
			// resolved.
			IntPtr mowner;
			IntPtr root = IntPtr.Zero;

			if (owner != null)
			{
				mowner = owner.Handle;
			}
			else
			{
				mowner = GetActiveWindow();
			}

			SHGetSpecialFolderLocation(mowner, (Int32)_startLocation, out root);

			if (root == IntPtr.Zero)
				return DialogResult.Cancel;

			// With the defaults, options is 1|2|0x40 = 0x43; on an MTA thread it becomes 3,
			// because the new-style dialog is only used in a single-threaded apartment.
			Int32 options = (Int32)(_publicOptions | _privateOptions);
			if (((options & (Int32)BffStyles.NewDialogStyle) != 0) &&
				(Application.OleRequired() == System.Threading.ApartmentState.MTA))
			{
				options &= ~(Int32)BffStyles.NewDialogStyle;
			}

			IntPtr pidl = IntPtr.Zero;

			try
			{
				BROWSEINFO bi = new BROWSEINFO();
				// Receives the selected item's display name; the buffer is not read and is freed
				// right after the call.
				IntPtr dn = Marshal.AllocHGlobal(MAX_PATH);
				BFFCALLBACK callback = new BFFCALLBACK(this.callback);

				bi.hwndOwner = mowner;
				bi.pidlRoot = root;
				bi.pszDisplayName = dn;
				bi.lpszTitle = _descriptionText;
				bi.ulFlags = options;
				bi.lpfn = callback;
				bi.lParam = IntPtr.Zero;
				bi.iImage = 0;
				pidl = SHBrowseForFolder(ref bi);

				Marshal.FreeHGlobal(dn);

				// A zero pidl means the user cancelled.
				if (pidl == IntPtr.Zero)
					return DialogResult.Cancel;

				StringBuilder path = new StringBuilder(MAX_PATH);

				// A selection with no file-system path makes this return 0, which is also reported
				// as Cancel.
				if (SHGetPathFromIDList(pidl, path) == 0)
					return DialogResult.Cancel;

				// Written only on success, so after a cancel SelectedDirectory keeps the previous
				// choice.
				_selectedDirectory = path.ToString();
			}
			finally
			{
				// root is nonzero here, since a zero root returned before the try; pidl stays zero
				// when the dialog was cancelled.
				IMalloc malloc = getSHMalloc();
				malloc.Free(root);
				if (pidl != IntPtr.Zero)
					malloc.Free(pidl);
			}

			return DialogResult.OK;
		}

		#region Property

		/// <summary>
		/// ディレクトリの選択方法を説明する文言を取得、または設定
		/// </summary>
		public string DescriptionText
		{
			get { return _descriptionText; }
			set { _descriptionText = value; }
		}

		/// <summary>
		/// ダイアログの初期ディレクトリ パスを取得、または設定
		/// </summary>
		public string InitialDirectory
		{
			get { return _initialDirectory; }
			set { _initialDirectory = value; }
		}

		/// <summary>
		/// ユーザーが選択したディレクトリを取得
		/// </summary>
		public string SelectedDirectory
		{
			get { return _selectedDirectory; }
		}

		/// <summary>
		/// ダイアログを開くAwFolderIdを取得、または設定
		/// </summary>
		public AwFolderId StartLocation
		{
			get { return _startLocation; }
			set
			{
				// Throws a SecurityException unless the caller is granted permission over all
				// windows; the value is read only at the next ShowDialog.
				new UIPermission(UIPermissionWindow.AllWindows).Demand();
				_startLocation = value;
			}
		}

		/// <summary>
		/// ダイアログ ウィンドウのタイトルを取得、または設定
		/// </summary>
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		#endregion
	}
}

/*
 * Sorts the items of a WinForms ListView by one column and shows the matching arrow in the column
 * header. The constructor installs a private comparer as the list view's item sorter. Each Sort
 * call works out the new order from the sort type, stores the column, column type and order on
 * that comparer, and asks the list view to re-sort. It then rewrites each header item's format
 * through native header messages. The comparer holds this state for both classes, so the
 * ColumnIndex and SortOrder properties report what the last Sort call stored.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Telsano.ComponentExtension
{
	//============================================================================
	// AwListViewSort.cs
	//
	// <History>
	// v1.0.0.0	2003/1/10
	//============================================================================
	
	public class AwListViewSort
	{
		//ソートわけ分
		private class Sorter : IComparer
		{
			/// <summary>
			/// Starts at -1, so until Sort sets a column every SubItems[-1] lookup throws and
			/// Compare treats all items as equal.
			/// </summary>
			private int						_columnIndex	= -1;
			private AwListViewColumnType	_columnType		= AwListViewColumnType.Object;
			/// <summary>
			/// Used only for the Object column type, where the text is compared ignoring case.
			/// </summary>
			private CaseInsensitiveComparer	_comparer		= new CaseInsensitiveComparer();
			private SortOrder				_sortOrder		= SortOrder.Ascending;
			private AwListViewSortType		_sortType		= AwListViewSortType.Toggle;

			public Sorter(AwListViewSortType sortType)
			{
				_sortType = sortType;
			}

			/// <summary>
			/// Compares the text of the chosen column in two ListViewItem objects by the column
			/// type, then applies the sort order. The arguments are cast directly, so only list
			/// view items may be passed.
			/// </summary>
			public int Compare(object x, object y)
			{
				int retVal = 0;
				ListViewItem	lvItem1 = (ListViewItem)x;
				ListViewItem	lvItem2 = (ListViewItem)y;

				// 並べ替えの種類に従って、値を比較
				try
				{
					switch (_columnType)
					{
					case AwListViewColumnType.String:		// 文字列として比較
						// Culture-aware and case-sensitive, unlike the Object case below.
						retVal = string.Compare(lvItem1.SubItems[_columnIndex].Text, lvItem2.SubItems[_columnIndex].Text);
						break;

					// The sign of the difference decides the result: "3.5" against "10" gives -6.5
					// and so -1, which orders by value, whereas as text "10" would come first.
					case AwListViewColumnType.Numeric:
						// 数値として扱う
						double difference = double.Parse(lvItem1.SubItems[_columnIndex].Text) - double.Parse( lvItem2.SubItems[_columnIndex].Text);

						//おおきかったら
						if( difference > 0)
						{
							retVal = 1;
						}
						//ちいさかったら
						else if( difference < 0)
						{
							retVal = -1;
						}
						else
						{
							retVal = 0;
						}
						break;

					case AwListViewColumnType.DateTime:	// 日付・時刻として比較
						// Both texts must parse as dates in the current culture; otherwise the
						// catch below reports the pair as equal.
						retVal = DateTime.Compare(DateTime.Parse(lvItem1.SubItems[_columnIndex].Text), DateTime.Parse(lvItem2.SubItems[_columnIndex].Text));
						break;

					case AwListViewColumnType.Object:		// オブジェクトとして比較
						retVal = _comparer.Compare(lvItem1.SubItems[_columnIndex].Text, lvItem2.SubItems[_columnIndex].Text);
						break;
					}
				}
				catch (Exception)
				{
					// A parse failure, a bad column index or a missing sub-item makes the pair
					// compare equal instead of throwing out of the sort.
					retVal = 0;
				}

				// 昇順/降順による結果
				if (_sortOrder == SortOrder.Ascending)
				{
					return retVal;
				}
				else if (_sortOrder == SortOrder.Descending)
				{
					// Negating flips the ascending result, so 1 becomes -1.
					return (-retVal);
				}
				else
				{
					// With SortOrder.None every pair compares equal.
					return 0;
				}
			}

			#region プロパティ

			public int ColumnIndex
			{
				get{ return this._columnIndex;}

				set{ this._columnIndex = value;}
			}

			public AwListViewColumnType ColumnType
			{
				get{ return this._columnType;}

				set{ this._columnType = value;}
			}

			public SortOrder SortOrder
			{
				get{ return this._sortOrder;}

				set{ this._sortOrder = value;}
			}

			#endregion プロパティ
		}

		//API関連
		private class Win32
		{
			#region 外部API

			#region メソッド

			/// <summary>
			/// このメソッドは、参照パラメータとして渡される構造体に、
			/// 特殊なデータ型が含まれます。LPAX 定数は、どのメンバーが 
			/// 参照（簡易な）データを保持する必要があるかを判断するため
			/// に使用されます。
			/// このメソッドを使用して、次のメッセージを送信できます。
			/// HDM_GETITEM, HDM_INSERTITEM, HDM_SETITEM
			/// </summary>
			[DllImport("user32.dll", EntryPoint = "SendMessageW", ExactSpelling = true, CharSet = CharSet.Unicode)]
			extern static private bool SendMessage(
				IntPtr hwnd ,
				int msg ,
				int wParam ,
				ref HDITEM lParam);

			/// <summary>
			/// Overload for LVM_GETHEADER, which passes no structure and returns the header
			/// control's handle as the message result.
			/// </summary>
			[DllImport("user32.dll", EntryPoint = "SendMessageW", ExactSpelling = true, CharSet = CharSet.Unicode)]
			extern static private IntPtr SendMessage(
				IntPtr hwnd ,
				int msg ,
				int wParam ,
				IntPtr lParam);

			#endregion メソッド

			#region 構造体

			/// <summary>
			/// The field order and types follow the native header item layout that SendMessage
			/// marshals; only mask and fmt are set or read here.
			/// </summary>
			public struct HDITEM
			{
				public int mask;
				public int cxy;
				public string pszText;
				public IntPtr hbm;
				public int cchTextMax;
				public int fmt;
				public IntPtr lParam;
			}

			#endregion 構造体

			#endregion 外部API

			#region 内部API

			#region 定数

			/// <summary>
			/// Format bits for the down and up sort arrows; HDI_FORMAT in mask asks the header to
			/// read or write just fmt.
			/// </summary>
			public const int HDF_SORTDOWN = 0x0200;
			public const int HDF_SORTUP = 0x0400;
			public const int HDI_FORMAT = 0x0004;

			/// <summary>
			/// Header message numbers are offsets from HDM_FIRST, and the W forms equal the plain
			/// ones, matching the Unicode SendMessageW entry point.
			/// </summary>
			public const int HDM_FIRST         = 0x1200;
			public const int HDM_GETITEM       = HDM_FIRST + 11;
			public const int HDM_SETITEM       = HDM_FIRST + 12;
			public const int HDM_GETITEMW      = HDM_FIRST + 11;
			public const int HDM_SETITEMW      = HDM_FIRST + 12;

			public const int LVM_FIRST = 0x1000;

			/// <summary>
			/// ヘッダーを取得する。
			/// </summary>
			/// <remarks>
			/// wParam Not used; must be zero.
			/// lParam Not used; must be IntPtr.Zero.
			/// Return value Header control.
			/// </remarks>
			public const int LVM_GETHEADER = LVM_FIRST + 31;

			#endregion 定数

			#region メソッド

			static public bool Header_GetItem(IntPtr hwnd, int index, ref HDITEM phdi)
			{
				return SendMessage(hwnd, HDM_GETITEM, index, ref phdi);
			}

			/// <summary>
			/// Takes the item by value and passes a reference to this local copy, so the call does
			/// not change the caller's struct.
			/// </summary>
			static public bool Header_SetItem(IntPtr hwnd, int index, HDITEM hdi)
			{
				return SendMessage(hwnd, HDM_SETITEM, index, ref hdi);
			}
			/// <summary>
			/// ListView の Handle から Header の Handle を取得する
			/// </summary>
			/// <remarks>
			/// LVM_GETHEADER を使用して、関連する Header 
			/// コントロールのハンドルを取得できます。
			/// SendMessage 関数を使用してリスト ビューに LVM_GETHEADER を送信します。
			/// SendMessage は、Header コントロールへのハンドルを返します。
			/// 詳細：http://msdn.microsoft.com/library/ja/jpcomctl/htm/cmgrplist_common_77lj.htm
			/// </remarks>
			static public IntPtr ListView_GetHeader(IntPtr hwnd)
			{
				return SendMessage(hwnd, Win32.LVM_GETHEADER, 0, IntPtr.Zero);
			}
			#endregion メソッド

			#endregion 内部API
		}

		private ListView _listView;
		private Sorter _sorter;
		private AwListViewSortType _sortType;

		#region 初期化
		/// <summary>
		/// Installs a Toggle-mode sorter as the list view's ListViewItemSorter; listView is
		/// dereferenced at once, so it must not be null.
		/// </summary>
		public AwListViewSort(ListView listView)
		{
			//初期化
			_listView = null;
			_sortType = AwListViewSortType.Toggle;

			//正規化
			//リストビューの登録
			_listView = listView;
			_sorter = new Sorter(_sortType);
			_listView.ListViewItemSorter = _sorter;
		}

		/// <summary>
		/// Same as the other constructor but with the given sort type, which decides how later Sort
		/// calls pick the order.
		/// </summary>
		public AwListViewSort(ListView listView, AwListViewSortType sortType)
		{
			//初期化
			_listView = null;
			_sortType = AwListViewSortType.Toggle;

			//正規化
			//リストビューの登録
			_listView = listView;
			_sortType = sortType;
			_sorter = new Sorter(_sortType);
			_listView.ListViewItemSorter = _sorter;
		}

		#endregion 初期化

		/// <summary>
		/// Reads each column's header format, sets the up or down arrow on the sorted column and
		/// clears both arrows on the others, keeping all other format bits.
		/// </summary>
		private void setupHeaderState()
		{
			IntPtr hwnd = Win32.ListView_GetHeader(this._listView.Handle);
			Win32.HDITEM hdi = new Win32.HDITEM();

			for (int i = 0; i < _listView.Columns.Count; i++)
			{
				// Reset on every pass because the same struct is reused and the mask tells the
				// header which member to fill.
				hdi.mask = Win32.HDI_FORMAT;
				Win32.Header_GetItem(hwnd, i, ref hdi);

				if (i == _sorter.ColumnIndex)
				{
					// Any order other than Ascending, None included, shows the down arrow.
					if (_sorter.SortOrder == SortOrder.Ascending)
					{
						hdi.fmt = (hdi.fmt & ~Win32.HDF_SORTDOWN) | Win32.HDF_SORTUP;
					}
					else
					{
						hdi.fmt = (hdi.fmt & ~Win32.HDF_SORTUP) | Win32.HDF_SORTDOWN;
					}
				}
				else
				{
					hdi.fmt = (hdi.fmt & ~Win32.HDF_SORTUP) & ~Win32.HDF_SORTDOWN;
				}

				Win32.Header_SetItem(hwnd, i, hdi);
			}
		}

		public void Sort(int columnIndex)
		{
			// The Object column type compares the text ignoring case.
			this.Sort(columnIndex, AwListViewColumnType.Object);
		}

		/// <summary>
		/// With Toggle, sorting column 2 after column 0 gives Ascending, sorting column 2 again
		/// gives Descending, and a third time gives Ascending again.
		/// </summary>
		public void Sort(int columnIndex, AwListViewColumnType columnType)
		{
			//とりあえず昇順でお茶を濁そう。
			SortOrder sortOrder = _sorter.SortOrder;

			switch (_sortType)
			{
				case AwListViewSortType.Ascending:
					sortOrder = SortOrder.Ascending;
					break;

				case AwListViewSortType.Descending:
					sortOrder = SortOrder.Descending;
					break;

				case AwListViewSortType.Toggle:
					// Switching to a different column always restarts at Ascending.
					if (_sorter.ColumnIndex != columnIndex)
					{
						sortOrder = SortOrder.Ascending;
					} else {
                        // If the stored order is None it stays None, since neither case matches.
                        switch (sortOrder) {
                            case SortOrder.Ascending:
                                sortOrder = SortOrder.Descending;
                                break;

                            case SortOrder.Descending:
                                sortOrder = SortOrder.Ascending;
                                break;

                        }
                    }

				break;

				case AwListViewSortType.None:
					// None makes Compare return 0 for every pair.
					sortOrder = SortOrder.None;
				break;
			}

			//計算した結果を埋める。
			_sorter.SortOrder = sortOrder;
			// Order, column and type must all be stored before the list view sorts, because the
			// comparer reads them during Sort.
			_sorter.ColumnIndex = columnIndex;
			_sorter.ColumnType = columnType;

			//ソートして
			_listView.Sort();

			//インジケータ入れておこうのはあとにしよう。じゃないとリロード↓の際に消えちゃうんだね
			//正規化
			setupHeaderState();
		}

		#region プロパティ

		public int ColumnIndex
		{
			get{ return _sorter.ColumnIndex;}
		}

		public ListView ListView
		{
			get{ return _listView;}
		}

		public SortOrder SortOrder
		{
			get{ return _sorter.SortOrder;}
		}

		/// <summary>
		/// Changing this affects only later Sort calls; the Sorter keeps the type it was built
		/// with, and Compare never reads it.
		/// </summary>
		public AwListViewSortType SortType
		{
			get{ return _sortType;}

			set{ _sortType = value;}
		}

		#endregion プロパティ
	}
}

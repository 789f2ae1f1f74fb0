/*
 * Dials a named dial-up entry through WinINet, then looks up the resulting RAS connection handle
 * so it can later hang up and report statistics. The constructor detects the platform first,
 * because every later RAS call picks a Win9x or NT struct layout from that flag. It then caches
 * the phone-book entry names once. Connect and Close toggle the shared _isConnected flag. The
 * statistics properties refresh only while that flag is set; each refresh goes through
 * getStateInfo, which is throttled by StateUpdateInterval and clears the flag when RAS reports no
 * active connection.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Telsano.Dialup
{
	/// <summary>
	/// Provides Dial-Up for Win9x/NT.
	/// </summary>
	public class AwDialup
	{
		/// <summary>
		/// Passed to InternetDial so the entry is dialled unattended, with no parent window.
		/// </summary>
		private const int INTERNET_AUTO_DIAL_UNATTENDED   = 2;
		/// <summary>
		/// The _95 and _NT maximums size the fixed-length string fields of the marshalled structs;
		/// each field adds one character for the terminating null, so an NT entry name occupies 21
		/// characters.
		/// </summary>
		private const int RAS_MAX_CALLBACK_NUMBER_95      = 128;
		private const int RAS_MAX_CALLBACK_NUMBER_NT      = 48;

		private const int RAS_MAX_DEVICE_NAME_95          = 128;
		private const int RAS_MAX_DEVICE_NAME_NT          = 32;
		private const int RAS_MAX_DEVICE_TYPE             = 16;
		private const int RAS_MAX_ENTRY_NAME_95           = 256;
		private const int RAS_MAX_ENTRY_NAME_NT           = 20;

		/// <summary>
		/// Cached connection figures, refreshed by getStateInfo and returned by the properties;
		/// they keep their last values when a refresh is skipped or the connection has gone.
		/// </summary>
		private int _bps;
		private int _connectDuration;
		private string[] _entryNames;
		private bool _isConnected;

		/// <summary>
		/// Overwritten by getOSPlatform in the constructor before any RAS call reads it.
		/// </summary>
		private bool _isWin32NT = true;

		private int _receivedBytes;
		private RAS_STATS_NT _ras_stats_NT = new RAS_STATS_NT();
		private RASCONN_95 _rasconn_95 = new RASCONN_95();
		private RASCONN_NT _rasconn_NT = new RASCONN_NT();
		/// <summary>
		/// Handle of the first RAS connection found right after dialling; Close hangs up this
		/// handle.
		/// </summary>
		private IntPtr _rasHandle = IntPtr.Zero;
		private int _sentBytes;
		/// <summary>
		/// Tick count taken at connect time; the Win9x branch derives the connection duration from
		/// it.
		/// </summary>
		private long _startTicks;
		private int _stateUpdateInterval = 100;
		/// <summary>
		/// Starts at 0, so the first refresh after connecting always runs.
		/// </summary>
		private long _stateUpdatedTicks;

		/// <summary>
		///  AwDialupオブジェクトを初期化します。
		/// </summary>
		public AwDialup()
		{
			// Plays the same buffer-size role for the Win9x layout as the NT field set below.
			_rasconn_95.dwSize = 412;
			_rasconn_95.hrasconn = IntPtr.Zero;

			// Every RasEnumConnections call passes this field as the buffer size, so it must equal
			// the marshalled size.
			_rasconn_NT.dwSize = Marshal.SizeOf(_rasconn_NT);
			_rasconn_NT.hrasconn = IntPtr.Zero;

			// RasGetConnectionStatistics reads dwSize to tell which structure version it was
			// given, so it is set once here and never changes.
			_ras_stats_NT.dwSize = Marshal.SizeOf(_ras_stats_NT);

			// Must run before getEntryNames, which picks the struct layout from _isWin32NT.
			getOSPlatform();
			getEntryNames();
		}

		/// <summary>
		/// ダイアルアップ接続を閉じます。
		/// </summary>
		/// <returns>閉じられたかどうかを返します。</returns>
		public bool Close()
		{
			// Returns true only when a tracked connection existed and RasHangUp returned 0; when
			// not connected it returns false at once, without the wait. If RasHangUp fails, the
			// flag stays set, so a later Close tries the same handle again.
			bool Return = false;

			if (_isConnected)
			{
				int returnValue = RasHangUp(_rasHandle);

				// 切断直後に再接続すると以下の問題が起こるため、3秒の待ち時間をとる。
				// ２回目以降は S T A R T E D のメッセージがでっぱなしで
				// C O N N E C T E D にならなくなる。
				System.Threading.Thread.Sleep(3000);

				// The wait comes before the result check, so a failed hang-up also pauses for
				// three seconds.
				if (returnValue == 0)
				{
					_isConnected = false;
					Return = true;
				}
			}

			return Return;
		}

		/// <summary>
		/// Internet Explorerの接続を利用して、ダイアルアップ接続を開始します。
		/// </summary>
		/// <param name="entryName">使用するダイアルアップ接続名</param>
		/// <returns>正常に接続したら True</returns>
		public bool Connect(string entryName)
		{
			// Returns false when already connected or when InternetDial reports a nonzero error
			// code; otherwise it returns true whatever RasEnumConnections yields.
			bool Return = false;
			int cb = 0;

			if (_isConnected)
			{
				return Return;
			}

			int returnValue = 0;
			if (AwDialup.InternetDial(IntPtr.Zero, entryName, AwDialup.INTERNET_AUTO_DIAL_UNATTENDED, out returnValue, 0) != 0) 
			{
				return Return;
			}

			// The buffer holds a single connection record, so only the first active connection's
			// handle is captured; cb starts as one struct's size.
			if (_isWin32NT)
			{
				cb = _rasconn_NT.dwSize;
				returnValue = 0;
				RasEnumConnections(ref _rasconn_NT, ref cb, out returnValue);
				_rasHandle = _rasconn_NT.hrasconn;
			}
			else
			{
				cb = _rasconn_95.dwSize;
				returnValue = 0;
				RasEnumConnections(ref _rasconn_95, ref cb, out returnValue);
				_rasHandle = _rasconn_95.hrasconn;
			}

			// Ticks are 100 ns units; getStateInfo divides the elapsed ticks by 10,000 to get
			// milliseconds.
			_startTicks = DateTime.Now.Ticks;
			_isConnected = true;

			return true;
		}

		/// <summary>
		/// ダイアルアップエントリ名の配列を設定します。
		/// </summary>
		private void getEntryNames()
		{
			// Enumerates the default phone book in two passes. A first call with a one-element
			// array and cb of 0 learns how many entries exist. The array is then resized to that
			// count with every dwSize set, and the call is repeated with cb as the first call left
			// it. When no entries are reported, EntryNames becomes null rather than an empty
			// array.
			int cb = 0;
			int cEntries = 0;
			int entrySize = 0;
			RASENTRYNAME_NT[] ras_entryNames;
			RASENTRYNAME_95[] ras_entryNames_95;

			if (_isWin32NT)
			{
				entrySize = Marshal.SizeOf(typeof(RASENTRYNAME_NT));

				ras_entryNames = new RASENTRYNAME_NT[1];
				// RAS checks the first element's dwSize to identify the struct version, so it must
				// be set even for the sizing call.
				ras_entryNames[0].dwSize = entrySize;

				RasEnumEntries(null, null, ras_entryNames, ref cb, out cEntries);
				if (0 < cEntries)
				{
					ras_entryNames = new RASENTRYNAME_NT[cEntries];
					for (int i = 0; i < ras_entryNames.Length; i++)
					{
						// Each element carries its own size field, and every one must match the
						// marshalled layout.
						ras_entryNames[i].dwSize = entrySize;
					}

					RasEnumEntries(null, null, ras_entryNames, ref cb, out cEntries);
				}

				if (0 < cEntries)
				{
					_entryNames = new string[ras_entryNames.Length];
					for (int i = 0; i < ras_entryNames.Length; i++)
					{
						_entryNames[i] = ras_entryNames[i].szEntryName;
					}
				}
				else
				{
					_entryNames = null;
				}
			}
			else
			{
				// Uses the same two-pass scheme with the Win9x layout, whose entry names may be up
				// to 256 characters.
				entrySize = Marshal.SizeOf(typeof(RASENTRYNAME_95));

				ras_entryNames_95 = new RASENTRYNAME_95[1];
				ras_entryNames_95[0].dwSize = entrySize;

				RasEnumEntries(null, null, ras_entryNames_95, ref cb, out cEntries);
				if (0 < cEntries)
				{
					ras_entryNames_95 = new RASENTRYNAME_95[cEntries];
					for (int i = 0; i < ras_entryNames_95.Length; i++)
					{
						ras_entryNames_95[i].dwSize = entrySize;
					}

					RasEnumEntries(null, null, ras_entryNames_95, ref cb, out cEntries);
				}

				if (0 < cEntries)
				{
					_entryNames = new string[ras_entryNames_95.Length];
					for (int i = 0; i < ras_entryNames_95.Length; i++)
					{
						_entryNames[i] = ras_entryNames_95[i].szEntryName;
					}
				}
				else
				{
					_entryNames = null;
				}
			}
		}

		/// <summary>
		/// OSがWin32NTベースかどうかを判定します。
		/// </summary>
		private void getOSPlatform()
		{
			// Any platform other than Win32NT takes the Win9x code paths.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				_isWin32NT = true;
			}
			else
			{
				_isWin32NT = false;
			}
		}

		/// <summary>
		/// インターネット接続の各状態プロパティを更新します。
		/// </summary>
		private void getStateInfo()
		{
			// Refreshes at most once per StateUpdateInterval milliseconds while connected;
			// otherwise it returns without touching the cached values.
			int cb = 0;
			int connectionCount = 0;

			if (_isConnected)
			{
				DateTime dt = System.DateTime.Now;
				// The interval is in milliseconds, and one millisecond is 10,000 ticks. With the
				// default of 100, at least 1,000,000 ticks must have passed; an interval of 0 or
				// less refreshes on every call.
				if ((dt.Ticks - _stateUpdatedTicks) >= _stateUpdateInterval * 10000)
				{
					_stateUpdatedTicks = DateTime.Now.Ticks;

					if (_isWin32NT)
					{
						cb = _rasconn_NT.dwSize;
						RasEnumConnections(ref _rasconn_NT, ref cb, out connectionCount);
						
						// No active connection means the line has dropped; the flag is cleared and
						// the cached figures are left as they were.
						if (connectionCount == 0)
						{
							_isConnected = false;
							return;
						}

						// The statistics call uses the handle just re-enumerated, not _rasHandle.
						RasGetConnectionStatistics(_rasconn_NT.hrasconn, ref _ras_stats_NT);

						_connectDuration = _ras_stats_NT.dwConnectDuration;
						_bps = _ras_stats_NT.dwBps;
						_sentBytes = _ras_stats_NT.dwBytesXmited;
						_receivedBytes = _ras_stats_NT.dwBytesRcved;
					} 
					else
					{
						cb = _rasconn_95.dwSize;
						RasEnumConnections(ref _rasconn_95, ref cb, out connectionCount);
						if (connectionCount == 0)
						{
							_isConnected = false;
							return;
						}

						RegistryKey regkeyModem;

						// Win9x has no RasGetConnectionStatistics, so this branch reads the
						// counters from the dynamic performance registry. If the key is missing,
						// the previous values are kept; a missing value counts as 0.
						regkeyModem = Registry.DynData.OpenSubKey(@"PerfStats\StatData", false);
						if (regkeyModem != null)
						{
							_bps = BitConverter.ToInt32((byte[]) regkeyModem.GetValue(@"Dial-Up Adapter\ConnectSpeed", new byte[4]), 0);
							_sentBytes = BitConverter.ToInt32((byte[]) regkeyModem.GetValue(@"Dial-Up Adapter\BytesXmit", new byte[4]), 0);
							_receivedBytes = BitConverter.ToInt32((byte[]) regkeyModem.GetValue(@"Dial-Up Adapter\BytesRecvd", new byte[4]), 0);
							regkeyModem.Close();
						}

						// Gives the elapsed time since Connect in milliseconds; for example,
						// 50,000,000 ticks after connecting gives 5,000.
						_connectDuration = (int) ((DateTime.Now.Ticks - _startTicks) / 10000);
					}
				}
			}
		}

		#region Win32 API

		//API

		[DllImport("wininet.dll", CharSet=CharSet.Auto, EntryPoint="InternetDial")]
		private static extern int InternetDial(IntPtr hwndParent, string lpszConnectoid, int dwFlags, out int lpdwConnection, int dwReserved);

		//構造体
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RASCONN_95 
		{
			public int dwSize;
			public IntPtr hrasconn;

			/*
			OSVersion

			256 Win9x/Me
			20 Win2000/XP/2003
			*/
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_ENTRY_NAME_95 + 1))]
			public string szEntryName;

			/// <summary>
			/// These device fields follow the entry name so the managed layout, and with it the
			/// marshalled size, matches the Win9x connection record.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_DEVICE_TYPE + 1))]
			public string szDeviceType;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_DEVICE_NAME_95 + 1))]
			public string szDeviceName;
		}

		//接続情報を取得・設定する構造体 (for 95/Me)
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RASENTRYNAME_95 
		{
			public int dwSize;
			/*
			OSVersion

			256 Win9x/Me
			20 Win2000/XP/2003
			*/
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_ENTRY_NAME_95 + 1))]
			public string szEntryName;
		}

		//接続情報を取得・設定する構造体 (for NT/2000/XP/2003)
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RASCONN_NT 
		{
			/// <summary>
			/// The NT layout ends after the entry name; its marshalled size, taken in the
			/// constructor, is what RasEnumConnections receives as the buffer size.
			/// </summary>
			public int dwSize;
			public IntPtr hrasconn;

			/*
			OSVersion

			256 Win9x/Me
			20 Win2000/XP/2003
			*/
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_ENTRY_NAME_NT + 1))]
			public string szEntryName;
		}

		//接続情報を取得・設定する構造体 (for NT/2000/XP/2003)
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RASENTRYNAME_NT 
		{
			public int dwSize;
			/*
			OSVersion

			256 Win9x/Me
			20 Win2000/XP/2003
			*/
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(RAS_MAX_ENTRY_NAME_NT + 1))]
			public string szEntryName;
		}

		//接続状態を返す関数
		[DllImport("rasapi32.dll", SetLastError=true, EntryPoint="RasEnumConnectionsA")]
		private static extern int RasEnumConnections(ref RASCONN_95 lprasconn, ref int lpcb, out int lpcConnections);

		//接続状態を返す関数
		[DllImport("rasapi32.dll", SetLastError=true, EntryPoint="RasEnumConnectionsA")]
		private static extern int RasEnumConnections(ref RASCONN_NT lprasconn, ref int lpcb, out int lpcConnections);

		//エントリ名一覧を取得
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RasEnumEntries(string reserved, string lpszPhonebook, [In, Out] RASENTRYNAME_95[] lprasentryname, ref int lpcb, out int lpcEntries);

		//エントリ名一覧を取得
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RasEnumEntries(string reserved, string lpszPhonebook, [In, Out] RASENTRYNAME_NT[] lprasentryname, ref int lpcb, out int lpcEntries);

		//各種情報を取得する構造体
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct RAS_STATS_NT 
		{
			/// <summary>
			/// RasGetConnectionStatistics fills the fields in this exact order, so the sequence
			/// must not change; only the transmit, receive, speed and duration counters are read.
			/// </summary>
			public int dwSize;           //  SIZEOF(RAS_STATS_NT)

			public int dwBytesXmited;    
			public int dwBytesRcved;     
			public int dwFramesXmited;   
			public int dwFramesRcved;    
			public int dwCrcErr;         
			public int dwTimeoutErr;     
			public int dwAlignmentErr;   
			public int dwHardwareOverrunErr;
			public int dwFramingErr;    
			public int dwBufferOverrunErr;
			public int dwCompressionRatioIn;
			public int dwCompressionRatioOut;
			public int dwBps;            
			public int dwConnectDuration;
		}

		//接続情報を取得する関数
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RasGetConnectionStatistics(IntPtr hRasConn, ref RAS_STATS_NT lpStatistics);

		//ダイアルアップ切断関数
		[DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RasHangUp(IntPtr hrasconn);

		#endregion


		#region プロパティ

		/// <summary>
		/// 現在のダイアルアップ接続の継続時間を取得します。
		/// </summary>
		public int ConnectDuration
		{
			// Returns 0 once disconnected. If the refresh inside this call detects a drop, this
			// call still returns the last cached duration, and later calls return 0.
			get
			{
				if (_isConnected)
				{
					getStateInfo();
					return _connectDuration;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// ダイアルアップ接続が接続中かどうか調べます。
		/// </summary>
		public bool Connected
		{
			// Unlike the counter properties, the value returned already reflects a drop detected
			// by the refresh made in this same call.
			get
			{
				getStateInfo();
				return _isConnected;
			}
		}

		/// <summary>
		/// 現在のダイアルアップ接続の通信速度を取得します。
		/// </summary>
		public int ConnectSpeed
		{
			get
			{
				// Comes from dwBps on NT and from the registry on Win9x; it is 0 when not
				// connected.
				if (_isConnected)
				{
					getStateInfo();
					return _bps;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// ダイアルアップエントリ名の配列を取得します。ダイアルアップエントリ名を
		/// 取得できなかった場合は null を返します。
		/// </summary>
		public string[] EntryNames
		{
			// Filled once in the constructor, so entries created later are not seen by this
			// instance.
			get {return _entryNames;}
		}

		/// <summary>
		/// 現在のダイアルアップ接続で受信したバイト数を取得します。
		/// </summary>
		public int ReceivedBytes
		{
			get
			{
				// Comes from dwBytesRcved on NT and from the registry on Win9x; it is 0 when not
				// connected.
				if (_isConnected)
				{
					getStateInfo();
					return _receivedBytes;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// 現在のダイアルアップ接続で送信したバイト数を取得します。
		/// </summary>
		public int SentBytes
		{
			get
			{
				// Comes from dwBytesXmited on NT and from the registry on Win9x; it is 0 when not
				// connected.
				if (_isConnected)
				{
					getStateInfo();
					return _sentBytes;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// 接続経過時間や受信バイトなどの接続情報を更新する間隔をミリ秒単位で指定
		/// 、または取得します。既定値は100ミリ秒です。
		/// </summary>
		public int StateUpdateInterval
		{
			get {return _stateUpdateInterval;}
			// Read by getStateInfo in milliseconds; the value is stored with no range check.
			set{_stateUpdateInterval = value;}
		}

		#endregion
	}
}

using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Telsano.Mail
{
	/// <summary>
	/// POP3サーバとの通信クラス
	/// </summary>
	public class AwPop
	{
		//改行
		private const string CRLF = "\r\n";

		//Apop使用Flag
		private bool	_apop;

		//SslでPOP接続するかどうかのFlag
		private bool	_popOverSsl;

		//POPサーバとのストリーム
		private Stream	_stream;
		
		//POPサーバとのセッション
		private TcpClient _tc;

		/// <summary>
		/// All connection settings come through properties. Server must be set before Connect,
		/// which returns false while it is empty.
		/// </summary>
		public AwPop() : base()
		{}


		/// <summary>
		/// POPセッションを閉じる
		/// </summary>
		public bool Close()
		{
			bool r = true;
			
			// QUIT is sent before the socket closes. It is not sent at all if the stream is
			// already null, because sendCommandText returns false then.
			sendCommandText ("QUIT" + CRLF);
			
			try
			{
				// Closing the TcpClient also closes the NetworkStream it owns. The SslStream
				// wrapping it stops working from then on.
				_tc.Close();
			}
			catch
			{
				r = false;
			}
			finally
			{
				// Both fields are reset even when Close throws. Later reads and sends then see a
				// null stream and return at once.
				_stream	= null;
				_tc		= null;
			}
			
			// call garbage collection at forced pop closing
			GC.Collect();
			// Waits for finalizers so that the released socket and buffers are reclaimed before
			// returning.
			GC.WaitForPendingFinalizers();
			
			return r;
		} // public bool Close()


		/// <summary>
		/// POP3サーバーに接続
		/// </summary>
		public bool Connect()
		{
			// Starts true. Each failed step below clears it, and the later steps still run after
			// an earlier failure.
			bool			r = true;
			string			cmd ="";
			string			apopChallenge	= "";
			
			// An empty server name makes Connect fail without opening a socket.
			if (_server == "")
			{
				return false;
			} // if
			
			_tc	= new TcpClient();
			
			//送受信ＴｉｍｅＯＵＴをセット
			_tc.ReceiveTimeout	= _timeout;
			// Timeout is in milliseconds and defaults to 60000. A stalled read then throws, and
			// the receive helpers turn that into an empty or null result.
			_tc.SendTimeout		= _timeout;
			// The receive buffer is sized to match the 1 MB read buffers used by the receive
			// helpers.
			_tc.ReceiveBufferSize	= 1048576;	// 1MB
			
			try
			{
				if (_popOverSsl)
				{
					// For SSL the connection is encrypted right after TCP connect, before the
					// greeting is read.
					_tc.Connect(_server, _port);
					SslStream ssl	= new SslStream(_tc.GetStream(), false);
					// The server name is passed as the target host, so the certificate must match
					// the name that was set.
					ssl.AuthenticateAsClient(_server);
					_stream	= ssl;
				} // if (_popOverSsl)
				else
				{
					_tc.Connect(_server, _port);
					_stream	= _tc.GetStream();
				} // if (_popOverSsl)
			}
			catch
			{
				// On connect failure the session is torn down, which leaves _stream and _tc null.
				Close();
				r = false;
				
				return r;
			} // 
			
			//サーバからの応答を受信し、接続できたかを確認する
			cmd = receiveResponseText();
			// The greeting must begin "+OK". Otherwise the result is false, but authentication is
			// still attempted.
			if( !cmd.StartsWith("+OK") )
			{
				r = false;
			} // if (!cmd.StartsWith("+OK"))
			
			if( _apop ) //APOPの場合
			{
				//受信した文字列から"<His IP address, time stamp>"部分を取り出す
				apopChallenge = "<.+?>";
			
				// The lazy pattern takes the first "<...>" in the greeting, which is the APOP
				// timestamp. Without it, APOP fails.
				Regex reg	= new Regex(apopChallenge);
				Match ma	= reg.Match(cmd);
			
				//"<His IP address, time stamp>"部分がなかったらPOPサーバがAPOPに対応していない
				if (ma.Success)
				{
					//APOP認証シーケンス開始
					cmd = getApopResponse(ma.Value + _password);
					// The digest is computed over the timestamp followed by the password, as APOP
					// requires. The password itself is never sent.
					sendCommandText("APOP " + _userId + " " + cmd + CRLF);
				
					cmd = receiveResponseText();
					if( !cmd.StartsWith("+OK") )
					{
						r = false;
					} // if (!cmd.StartsWith("+OK"))
				} // if (ma.Success)
				else
				{
					r = false;
				} // if (ma.Success)
			} // if (bApop)
			else	//通常認証の場合
			{
				//ApopをしないのならUserIDとパスワードを送信
				//USERコマンド
				sendCommandText("USER " + _userId + CRLF);
				
				// The USER reply is checked, but PASS is sent even if USER was rejected.
				cmd = receiveResponseText();
				if( !cmd.StartsWith("+OK") )
				{
					r = false;
				} // if (!cmd.StartsWith("+OK"))
				
				//PASSコマンド
				sendCommandText("PASS " + _password + CRLF);
				
				cmd = receiveResponseText();
				if( !cmd.StartsWith("+OK") )
				{
					r = false;
				} // if (!cmd.StartsWith("+OK"))
			} // if (bApop)
			
			// On any failure QUIT is sent but the socket stays open. The caller still has to call
			// Close or ForciblyClose.
			if (r == false)
			{
				//認証できなかったら終了する
				sendCommandText("QUIT" + CRLF);
			} // if (r == false)

			return r;
		} // public bool Connect()


		/// <summary>
		/// 指定したメッセージを削除
		/// 一旦セッションを切る必要あり
		/// </summary>
		public void DeleteMessage(int targetNum)
		{
			// The message number is 1-based, as in STAT and LIST. The deletion only takes effect
			// when the session ends with QUIT.
			sendCommandText("DELE " + targetNum + CRLF);
			// The reply is read and discarded, which keeps the stream in step for the next
			// command.
			receiveResponseText();
		} // public void DeleteMessage(int targetNum)



		/// <summary>
		/// POPセッションを強制終了
		/// Forcibly close POP session
		/// </summary>
		public void ForciblyClose()
		{
			try
			{
				// No QUIT is sent here. Any DELE issued in this session is therefore not
				// committed.
				_tc.Close();
			}
			catch
			{
				// skip and through 
			}
			finally
			{
				_stream	= null;
				_tc		= null;
			}
			
			// call garbage collection at forced pop closing
			GC.Collect();
			GC.WaitForPendingFinalizers();
		} // public void ForciblyClose()


		/// <summary>
		/// APOP認証用のレスポンスを生成
		/// チャレンジと認証されるユーザのパスワードの結合文字列をMD5で暗号化して
		/// 16進文字列にしたものを返す
		/// </summary>
		//チャレンジと認証されるユーザのパスワードの結合文字を引数に
		private string getApopResponse(string challenge)
		{
			//MD5暗号化
			MD5	md5	= new MD5CryptoServiceProvider();
			
			// The challenge is ASCII-encoded. Non-ASCII password characters become '?' before
			// hashing.
			byte[]	sBytes	= Encoding.ASCII.GetBytes(challenge);
			// Turns the 16 hash bytes into 32 lowercase hex digits. For example, "0A-1B-..."
			// becomes "0a1b...".
			return BitConverter.ToString(md5.ComputeHash(sBytes)).Replace("-", "").ToLower();
		} // private string getApopResponse(string challenge)
		
		
		/// <summary>
		/// メッセージ数を取得
		/// get the number of message in POP session opened
		/// </summary>
		public int GetMessageCount()
		{
			string response = "";
			
			sendCommandText("STAT" + CRLF);
			response = receiveResponseText();
			
			if (response.StartsWith("+OK"))
			{
				// The STAT reply is "+OK count size". For "+OK 3 4500" this returns 3.
				return int.Parse(response.Split(' ')[1]);
			}
			else
			{
				// -1 means the STAT command failed. It is different from an empty mailbox, which
				// returns 0.
				return -1;
			}
		} // GetMessageCount()


		/// <summary>
		/// メッセージIDリストを取得
		/// get list of message ID
		/// </summary>
		public string[] GetMessageList()
		{
			//POP3の一覧表示で帰ってくる文字列
			//サーバによっては空行が入ったり
			//1行ずつ帰ってきたりするので注意
			
			//+OK
			//1 2000
			//2 1000
			//.
			
			string[]	resultList	= null;
			string		cmd;
			
			sendCommandText("LIST" + CRLF);
			// LIST is a multi-line reply, so it is read up to the terminating "\r\n.\r\n".
			cmd	= receiveMessageTextToEnd(System.Text.Encoding.ASCII);
			
			if (! cmd.StartsWith("+OK"))
			{
				return null;
			} // if 
			
			// CRLFを\rに置き換えて行ごとに分割
			string dataString			= cmd.Replace(CRLF, "\r");
			string [] tempDataStrings	= dataString.Split('\r');
			int saveRecordCount			= 0;
			// Sized to the line count as an upper bound. It is trimmed to the real count below.
			string[] saveRecords		= new string [tempDataStrings.Length];
			
			for(int i = 0; i < tempDataStrings.Length; i++)
			{
				// 先頭の+OKを飛ばす
				if (i != 0)
				{
					// もし"."が見つかったらレスポンスボディの最後
					if (tempDataStrings[i] == ".")
					{
						// Stops at the lone "." terminator. Anything after it is ignored.
						break;
					}
					else
					{
						saveRecords[saveRecordCount]	= tempDataStrings[i];
						saveRecordCount++;
					} // if (tempDataStrings[i] == ".")
				} // if (i != 0) // for skip top sign
			} // for(int i = 0; i < tempDataStrings.Length; i++)

			// An empty mailbox gives null rather than an empty array, just as a failed command
			// does.
			if (0 < saveRecordCount)
			{
				resultList	= new string [saveRecordCount];
				Array.Copy (saveRecords, resultList, saveRecordCount);
			} // if 
			
			return resultList;
		} // public string[] GetMessageList()



		/// <summary>
		/// メッセージIDリストを取得
		/// get list of message ID
		/// </summary>
		public string[] GetMessageUniqueIdList()
		{
			//POP3の一覧表示で帰ってくる文字列
			//サーバによっては空行が入ったり
			//1行ずつ帰ってきたりするので注意
			
			//+OK
			//1 2000
			//2 1000
			//.
			
			string[]	resultList	= null;
			string		cmd;
			
			sendCommandText("UIDL" + CRLF);
			// The UIDL reply has lines of the form "number unique-id". It is parsed in the same
			// way as LIST.
			cmd	= receiveMessageTextToEnd(System.Text.Encoding.ASCII);
			
			if (! cmd.StartsWith("+OK"))
			{
				return null;
			} // if 
			
			// CRLFを\rに置き換えて行ごとに分割
			string dataString			= cmd.Replace(CRLF, "\r");
			string [] tempDataStrings	= dataString.Split('\r');
			int saveRecordCount			= 0;
			string[] saveRecords		= new string [tempDataStrings.Length];
			
			for(int i = 0; i < tempDataStrings.Length; i++)
			{
				// 先頭の+OKを飛ばす
				if (i != 0)
				{
					// もし"."が見つかったらレスポンスボディの最後
					if (tempDataStrings[i] == ".")
					{
						break;
					}
					else
					{
						saveRecords[saveRecordCount]	= tempDataStrings[i];
						saveRecordCount++;
					} // if (tempDataStrings[i] == ".")
				} // if (i != 0) // for skip top sign
			} // for(int i = 0; i < tempDataStrings.Length; i++)

			// Null here means either the UIDL command failed or there are no messages.
			if (0 < saveRecordCount)
			{
				resultList	= new string [saveRecordCount];
				Array.Copy (saveRecords, resultList, saveRecordCount);
			} // if 
			
			return resultList;
		} // public string[] GetMessageUniqueIdList()



		/// <summary>
		/// 指定したメッセージを取得
		/// default encoding is ASCII.
		/// </summary>
		public string ReceiveMessage(int targetNum)
		{
			return ReceiveMessage(targetNum, System.Text.Encoding.ASCII);
		} // public string ReceiveMessage(int targetNum)


		/// <summary>
		/// 指定したメッセージを取得 with specifing encoding
		/// </summary>
		public string ReceiveMessage(int targetNum, System.Text.Encoding enc)
		{
			string cmd = "";

			//RETRする際は、POP3に一行ずつリクエストする
			sendCommandText("RETR " + targetNum + CRLF);
			// The whole reply is decoded with enc, including the status line and the terminator.
			cmd	= receiveMessageTextToEnd(enc);
			
			//リクエストした次の行が全体のサイズ表示のため捨てる
			if (cmd.StartsWith("+OK"))
			{
				int i = cmd.IndexOf(AwPop.CRLF);
				// Drops the "+OK ..." status line and its CRLF, which leaves only the message
				// text.
				cmd	= cmd.Substring(i + AwPop.CRLF.Length);
			}
			else
			{
				// もし"+OK"が返ってこなかったらエラー
				return "";
			} // if (cmd.StartsWith("+OK"))

			//取得したメッセージの最後にある "\r\n.\r\n" を捨てる
			int footerSize	= AwPop.CRLF.Length + AwPop.CRLF.Length + 1;
			
			// footerSize is 2+2+1 = 5, the length of the trailing "\r\n.\r\n". A body "abc\r\n.\r\n"
			// therefore yields "abc".
			return cmd.Substring(0, cmd.Length - footerSize);
		} // public string ReceiveMessage(int targetNum, System.Text.Encoding enc)



		/// <summary>
		/// 指定したメッセージをバイト列で取得
		/// </summary>
		public byte[] ReceiveMessageBytes(int targetNum)
		{
			/*
			 POPでのテキスト受信時に、1行ずつ読み込むのにNetworkStreamの
			 StramReaderとしてレスポンスコードまで読んでいくのもよいかと思うが
			 その方法では、Subjectに2000などと行頭に記入された物を受け取ったときに
			 エラーになり、受信できなくなってしまう。
			 そのため、レスポンスコードは見ず、ページ最終行の".\r\n"がきたら
			 受信完了としている、
			 このやりだと、BASE64などでもデータがない限り異常動作しないので
			 本モジュールに実装しました。
			 */

			/*
			 もう一つ注意しないといけない点は、メールのソースには日本語であれ何語であれ
			 ASCII7ビット以内で構成される部分までいるのでByte配列で取得し
			 必要な部分のみ指定したエンコーディングで変換することとする。
			 */
			byte[] resultBytes	= null;
			// The reply is kept as raw bytes so that the caller can decode the message with its
			// own charset.
			byte[] cmdBytes		= null;
			
			//RETRする際は、POP3に一行ずつリクエストする
			sendCommandText("RETR " + targetNum + CRLF);
			
			cmdBytes	= receiveMessageBytesToEnd();
			
			if (cmdBytes == null)
			{
				return null;
			} // if (cmdBytes == null)
			
			//取得した内容をASCIIで配列→1行目の部分を取りファイルサイズ文字列を抽出
			string sizeResponse	= "";
			
			for (int i = 0; i < cmdBytes.Length; i++)
			{
				// Finds the first CR LF pair. i is the index of the LF, so the status line covers
				// bytes 0 to i.
				if ((0 < i) && (cmdBytes[i - 1] == 13) && (cmdBytes[i] == 10))
				{
					sizeResponse	= System.Text.Encoding.ASCII.GetString (cmdBytes, 0, i + 1);
					break;
				}
			} // for (int i = 0; i < cmdBytes.Length; i++)
			
			//受信サイズ表示が存在
			if (sizeResponse.StartsWith("+OK"))
			{
				// 頭「+OK～」の文字数をもちいる（CRLFも含む）
				int headerSize		= sizeResponse.Length;
				
				//取得したメッセージの最後にある "\r\n.\r\n" を捨てる
				int footerSize	= 5;
				// For example, a 100-byte reply with a 20-byte "+OK" line gives 75 message bytes.
				int resultLength	= cmdBytes.Length - headerSize - footerSize;
				resultBytes = new Byte[resultLength];
				Array.Copy (cmdBytes, headerSize, resultBytes, 0, resultLength);
			}
			else
			{
				// もし"+OK"が返ってこなかったらエラー
				resultBytes = null;
			} // if (sizeResponse.StartsWith("+OK"))

			return resultBytes;
		} // public byte[] ReceiveMessageBytes(int targetNum)


		/// <summary>
		/// メッセージの終端まではcmdにバイト列で受信
		/// </summary>
		private byte[] receiveMessageBytesToEnd()
		{
			if (_stream == null)
			{
				return null;
			} // if 

			// The reply is gathered here, because one Read may return only part of a long message.
			MemoryStream ms		= new MemoryStream();
			byte[] cmdBytes		= new Byte [1048576];
			string cmdString	= "";
			
			try
			{
				do
				{
					// Keeps the UI responsive while the read blocks on the UI thread.
					Application.DoEvents();
					int i = _stream.Read (cmdBytes, 0, cmdBytes.Length);
					// A read of 0 bytes means the server closed the connection, which fails as a read
					// error does.
					if (i == 0) throw new IOException();
					ms.Write (cmdBytes, 0, i);
					
					// Only the last 5 bytes received are checked for the terminator. A read
					// shorter than 5 bytes is appended to the previous tail instead.
					if (5 <= i)
					{
						cmdString = System.Text.Encoding.ASCII.GetString (cmdBytes, i - 5, 5);
					}
					else
					{
						cmdString = cmdString + System.Text.Encoding.ASCII.GetString (cmdBytes, 0, i);
					} // if (5 <= i)
					
					// An error reply ("-ERR ...") is a single line, so it ends at its CRLF.
				} while (! cmdString.EndsWith("\r\n.\r\n") && ! (ms.GetBuffer()[0] == '-' && cmdString.EndsWith(CRLF)));
				
				cmdBytes	= null;
				GC.Collect();
				GC.WaitForPendingFinalizers();

				// Returns null on any read error or timeout. The caller treats that as a failed
				// fetch.
				return ms.ToArray();
			}
			catch
			{
				return null;
			} // try
		} // private byte[] receiveMessageBytesToEnd()


		/// <summary>
		/// 指定したメッセージ「ヘッダ」を取得
		/// </summary>
		public string ReceiveMessageHeader(int targetNum)
		{
			return ReceiveMessageHeader(targetNum, System.Text.Encoding.ASCII);
		} // public string ReceiveMessageHeader(int targetNum)


		/// <summary>
		/// 指定したメッセージ「ヘッダ」を取得
		/// </summary>
		public string ReceiveMessageHeader(int targetNum, System.Text.Encoding enc)
		{
			string cmd = "";

			// 空行までヘッダを取得する
			sendCommandText("TOP " + targetNum + " 0" + CRLF);
			cmd	= receiveMessageTextToEnd(enc);
			
			//リクエストした次の行が全体のサイズ表示のため捨てる
			if (cmd.StartsWith("+OK"))
			{
				int i = cmd.IndexOf(AwPop.CRLF);
				cmd	= cmd.Substring(i + AwPop.CRLF.Length);
			}
			else
			{
				// もし"+OK"が返ってこなかったらエラー
				return "";
			} // if (cmd.StartsWith("+OK"))

			//取得したメッセージの最後にある "\r\n.\r\n" を捨てる
			int footerSize	= AwPop.CRLF.Length + AwPop.CRLF.Length + 1;
			
			// Removes the 5-character "\r\n.\r\n" terminator, in the same way as ReceiveMessage.
			return cmd.Substring(0, cmd.Length - footerSize);
		} // public string ReceiveMessageHeader(int targetNum, System.Text.Encoding enc)



		/// <summary>
		/// メッセージの終端までを受信するメソッド
		/// </summary>
		private string receiveMessageTextToEnd(System.Text.Encoding enc)
		{
			if (_stream == null)
			{
				return "";
			} // if 
			
			string responseString	= "";
			MemoryStream ms			= new MemoryStream();
			byte[] cmdBytes			= new Byte [1048576];
			string cmd				= "";
			
			try
			{
				do
				{
					Application.DoEvents();
					int i = _stream.Read (cmdBytes, 0, cmdBytes.Length);
					// A read of 0 bytes means the server closed the connection, which fails as a read
					// error does.
					if (i == 0) throw new IOException();
					ms.Write (cmdBytes, 0, i);
					
					if (5 <= i)
					{
						// Tracks the reply's last 5 bytes in ASCII so that the terminator check
						// does not depend on enc.
						cmd = System.Text.Encoding.ASCII.GetString(cmdBytes, i - 5, 5);
					}
					else
					{
						cmd = cmd + System.Text.Encoding.ASCII.GetString(cmdBytes, 0, i);
					} // if (5 <= i)
					
					// An error reply ("-ERR ...") is a single line, so it ends at its CRLF.
				} while (! cmd.EndsWith("\r\n.\r\n") && ! (ms.GetBuffer()[0] == '-' && cmd.EndsWith(CRLF)));
				
				//どこでキャラクタコードがずれてもなんとか表示できるように
				//二重書き： 取得指定の文字コードで。致命的にエンコードミス発生 ASCII Mojibake

				try
				{
					// The first attempt decodes with the requested encoding. ASCII is the
					// fallback, and "" is returned if both fail.
					responseString	= enc.GetString (ms.ToArray());
				}
				catch
				{
					try
					{
						responseString	= System.Text.Encoding.ASCII.GetString (ms.ToArray());
					}
					catch
					{
						responseString = "";
					} // try ~ catch
				} // try ~ catch
			}
			catch
			{
				// A read failure or timeout returns "". Callers that test StartsWith("+OK") then
				// see an error.
				responseString	= "";
			} // try ~ catch
			
			ms.Close();
			ms		= null;
			cmdBytes= null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return responseString;
		} // private string receiveMessageTextToEnd(System.Text.Encoding enc)



		/// <summary>
		/// レスポンスメッセージの取得メソッド
		/// </summary>
		//POP3サーバから送られてくるコードを受けるメソッド
		private string receiveResponseText()
		{
			if (_stream == null)
			{
				return "";
			} // if 

			string cmd			= "";
			// Single-line replies are short, so a 1 KB buffer is read repeatedly until the line
			// ends in CRLF.
			byte[] cmdBytes		= new Byte [1024];
			Encoding enc		= System.Text.Encoding.ASCII;
			
			try
			{
				do
				{
					Application.DoEvents();
					int i = _stream.Read (cmdBytes, 0, cmdBytes.Length);
					// A read of 0 bytes means the server closed the connection, which fails as a read
					// error does.
					if (i == 0) throw new IOException();
					// The reply is appended across reads, because a single status line can arrive
					// in several pieces.
					cmd	= cmd + enc.GetString (cmdBytes, 0, i);
				} while (! cmd.EndsWith(AwPop.CRLF));
			}
			catch
			{
				// Any read error gives "", which fails every "+OK" test in the callers.
				cmd	= "";
			} // try ~ catch

			return cmd;
		} // private string receiveResponseText()



		/// <summary>
		/// コマンド送信メソッド
		/// </summary>
		private bool sendCommandText(string command)
		{
			bool r = true;
			
			if (_stream == null)
			{
				return false;
			} // if 
			
			try
			{
				//送信するコマンド文字列のエンコーディング
				byte[]	cmdBytes	= System.Text.Encoding.ASCII.GetBytes(command);
				
				//サーバストリームに送信byte配列を送出する
				_stream.Write(cmdBytes, 0, cmdBytes.Length);
			}
			catch
			{
				r = false;
			} // try ~ catch
			
			return r;
		} // metohd private bool sendCommandText(string command)


		#region プロパティ
		/// <summary>
		/// APOPを使用するかどうか
		/// </summary>
		//Apopを使うかどうか
		public bool Apop
		{
			set{_apop = value;}
			get{return _apop;}
		}

		/// <summary>
		/// POPユーザのpassword
		/// </summary>
		//パスワード
		public string Password
		{
			set{_password = value;}
			get{return _password;}
		}

		/// <summary>
		/// SslでPOP通信を行うかどうか
		/// </summary>
		//SslでPOP接続するかどうか
		public bool PopOverSsl
		{
			set{_popOverSsl = value;}
			get{return _popOverSsl;}
		}

		/// <summary>
		/// POPサーバの port
		/// </summary>
		//使用port set及びget property
		public int Port
		{
			set{_port = value;}
			get{return _port;}
		}

		/// <summary>
		/// POPサーバのアドレス
		/// </summary>
		//サーバアドレス
		public string Server
		{
			set{_server = value;}
			get{return _server;}
		}
		
		/// <summary>
		/// 送受信によるTimeOut時間(msec)
		/// </summary>
		//送受信によるTimeOut時間(msec)
		public int Timeout
		{
			set{_timeout = value;}
			get{return _timeout;}
		}

		/// <summary>
		/// POPユーザのID
		/// </summary>
		//ユーザーID
		public string UserId
		{
			set{_userId = value;}
			get{return _userId;}
		}

		#endregion


		#region プライベートなメンバー変数
		//パスワード
		private string	_password	= "";

		//使用port
		private int		_port		= 110;

		//送受信によるTimeOut時間(msec)
		private int		_timeout	= 60000;

		//サーバアドレス
		private string	_server		= "";

		//ユーザーID
		private string	_userId		= "";

		#endregion

	} // public class AwPop

} // namespace Telsano.Mail

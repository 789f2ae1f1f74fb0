/*
 * Splits a raw mail message into header text and body text at the first blank line, then parses
 * each part. The header is parsed first because the body parser is built from the header's
 * Content-Type, Content-Transfer-Encoding and Content-Disposition values. Both constructors store
 * the message and the default charset, then run the split at once, so every property is ready
 * after construction.
 */
using System;
using System.Text;

namespace Telsano.Mail
{
	/// <summary>
	/// A class that reads Mail Message.
	/// メールメッセージを読み込みます。
	/// </summary>
	public class AwMessageRead
	{
		private const string CRLF = "\r\n";
		private const int PARTS_MAX_COUNT = 1024;

		private AwBodyRead _body;
		private string _bodyText;
		/// <summary>
		/// Default charset passed to both the header and body parsers; it is ASCII unless the
		/// second constructor supplies one.
		/// </summary>
		private System.Text.Encoding _charsetEnc;
		private AwHeaderRead _header;
		private string _headerText;
		private string _srcMessage;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="srcMessage">Mail Message</param>
		public AwMessageRead(string srcMessage)
		{
			_srcMessage = "";
			_headerText = "";
			_bodyText = "";
			_charsetEnc = Encoding.ASCII;

			_srcMessage = srcMessage;
			_charsetEnc = Encoding.ASCII;

			analyze();
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="srcMessage">Mail Message</param>
		/// <param name="defaultCharsetEnc">Default Character set</param>
		public AwMessageRead(string srcMessage, Encoding defaultCharsetEnc)
		{
			_srcMessage = "";
			_headerText = "";
			_bodyText = "";
			_charsetEnc = Encoding.ASCII;

			_srcMessage = srcMessage;
			_charsetEnc = defaultCharsetEnc;

			analyze();
		}

		/// <summary>
		/// An empty message gives empty header and body parsers, and HeaderText and BodyText stay
		/// "".
		/// </summary>
		private void analyze()
		{
			//ヘッダ部、ボディ部の切り分け
			if(_srcMessage == "")
			{
				//Emptyのインスタンス作成
				_header = new AwHeaderRead("", _charsetEnc);
				_body = new AwBodyRead("", "", "", "", _charsetEnc);
			}
			else
			{
				int boundAryPos = _srcMessage.IndexOf(CRLF + CRLF);
				// The separator must start after position 0, so a message with no blank line, or
				// one that starts with it, is parsed wholly as header with an empty body.
				if(boundAryPos > 0)
				{
					_headerText = _srcMessage.Substring(0, boundAryPos);
					// Adding 4 skips both CRLFs, so for "A: b\r\n\r\nHi" the header text is "A: b"
					// and the body text is "Hi".
					_bodyText = _srcMessage.Substring(boundAryPos + 4);

					//analyze header
					_header = new AwHeaderRead(_headerText, _charsetEnc);

					//analyze body
					_body = new AwBodyRead(_bodyText,
						_header.Content_Type,
						_header.Content_Transfer_Encoding,
						_header.Content_Disposition,
						_charsetEnc);
				}
				else
				{
					_header = new AwHeaderRead(_srcMessage, _charsetEnc);
					_body = new AwBodyRead("", "", "", "", _charsetEnc);
				}
			}
		}


		/// <summary>
		/// メールメッセージのBody
		/// </summary>
		public AwBodyRead Body
		{
			get
			{
				return(_body);
			}
		}

		/// <summary>
		/// メールメッセージのBodyのテキスト
		/// </summary>
		public string BodyText
		{
			get
			{
				return(_bodyText);
			}
		}

		/// <summary>
		/// メールメッセージのHeader
		/// </summary>
		public AwHeaderRead Header
		{
			get
			{
				return(_header);
			}
		}

		/// <summary>
		/// メールメッセージのHeaderのテキスト
		/// </summary>
		public string HeaderText
		{
			get
			{
				return(_headerText);
			}
		}

		/// <summary>
		/// メールメッセージのテキスト
		/// </summary>
		public string SrcMessage
		{
			get
			{
				return(_srcMessage);
			}
		}

	}
}

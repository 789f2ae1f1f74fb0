/*
 * Builds the parts of a MIME mail body as strings. The constructor fixes the body charset, the
 * parameter encoding and the transfer encoding. The first AddPartMessage call turns DisplayText
 * into a text/plain part at index 0 and then appends the given part, so DisplayText must be set
 * before that call. The file overload builds an attachment header and encoded content, then passes
 * both to the string overload. ClearPartMessage empties the list, so the next addition rebuilds
 * the text part.
 */
using System;
using System.Text;
using Telsano.ExEncoding;
using Telsano.Utility;

namespace Telsano.Mail
{
	/// <summary>
	///  メール本文を組み立てる
	/// </summary>
	public class AwBodyWrite
	{
		/// <summary>
		/// Separates header lines, and doubled it forms the blank line between a part's header and
		/// its body.
		/// </summary>
		const string CRLF = "\r\n";		// CRLF

		private Encoding _charsetEnc; //ボディのエンコーディング


		#region [PrivateFields 内部フィールド]
		private AwHeaderEncodingType _fieldEncodingType;
		private AwHeaderEncodingType _parameterEncodingType;
		private AwContentTransferEncodingType _contentTransferEncodingType;
		/// <summary>
		/// Header token written into the text part, and the key that picks how the text body is
		/// encoded.
		/// </summary>
		private string _contentTransferEncoding; //Content-Transfer-Encoding
		private string _displayText; //テキストの内容
		/// <summary>
		/// Null means no parts yet; the first addition fills index 0 with the text part.
		/// </summary>
		private String[] _partMessages; //パートメッセージの配列（テキスト本文もパートの一つとして先頭に入る）
		#endregion
		#region [Constructor コンストラクタ]
		public AwBodyWrite()
		{
			_charsetEnc = Encoding.ASCII;
			_fieldEncodingType = AwHeaderEncodingType.B;
			_parameterEncodingType = AwHeaderEncodingType.RFC2231;
			_contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
			_contentTransferEncoding = "7bit";
			_displayText = "";
			_partMessages = null;
			_charsetEnc = Encoding.ASCII;
			_fieldEncodingType = AwHeaderEncodingType.B;
			_parameterEncodingType = AwHeaderEncodingType.RFC2231;
			_contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
			_contentTransferEncoding = "7bit";
		}
		/// <summary>
		/// Defaults are set first and then overwritten by the arguments, so an enum value the
		/// switch does not list keeps the "7bit" token.
		/// </summary>
		public AwBodyWrite(Encoding charsetEnc, AwHeaderEncodingType fieldEncodingType, AwHeaderEncodingType parameterEncodingType, AwContentTransferEncodingType contentTransferEncodingType)
		{
			_charsetEnc = Encoding.ASCII;
			_fieldEncodingType = AwHeaderEncodingType.B;
			_parameterEncodingType = AwHeaderEncodingType.RFC2231;
			_contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
			_contentTransferEncoding = "7bit";
			_displayText = "";
			_partMessages = null;
			_charsetEnc = charsetEnc;
			_fieldEncodingType = fieldEncodingType;
			_parameterEncodingType = parameterEncodingType;
			_contentTransferEncodingType = contentTransferEncodingType;
			switch (_contentTransferEncodingType)
			{
				case AwContentTransferEncodingType.SevenBit:
					_contentTransferEncoding = "7bit";
					break;
				case AwContentTransferEncodingType.EightBit:
					_contentTransferEncoding = "8bit";
					break;
				case AwContentTransferEncodingType.Binary:
					_contentTransferEncoding = "binary";
					break;
				case AwContentTransferEncodingType.Quoted_Printable:
					_contentTransferEncoding = "quoted-printable";
					break;
				case AwContentTransferEncodingType.Base64:
					_contentTransferEncoding = "base64";
					break;
			}
		}
		#endregion
		#region [Method メソッド]

		/// <summary>
		///  パートメッセージを追加する
		/// </summary>
		/// <param name="partMessage">メール本文のパートメッセージ</param>
		public void AddPartMessage(string partMessage)
		{
			//パートメッセージがなかったらテキストパートを作成する
			if (_partMessages == null)
			{
				// This block runs only while no parts exist, so DisplayText is read once; later
				// changes to it have no effect until ClearPartMessage is called.
				string tmpStr = "";
				string bodyStr = "";
				Encoding inputEnc = Encoding.Unicode;
				Encoding outputEnc = _charsetEnc;

				//テキストパートメッセージ作成
				tmpStr = "";
				// With the default ASCII encoding, this yields charset="us-ascii" and
				// "Content-Transfer-Encoding: 7bit".
				tmpStr += "Content-Type: text/plain; charset=\"" + _charsetEnc.WebName + "\"" + CRLF + "Content-Transfer-Encoding: " + _contentTransferEncoding;

				//成形されたボディ作成
				bodyStr = ""; //先に空にする

				// The text goes through UTF-16, which holds every character, before conversion to
				// the chosen charset.
				byte[] bodyByte = inputEnc.GetBytes(_displayText);
				// Characters the target charset cannot hold are replaced by its fallback; for
				// ASCII that is '?'.
				byte[] outputBodyByte = Encoding.Convert(inputEnc, outputEnc, bodyByte);

				// Only the quoted-printable and base64 tokens get special handling; 7bit, 8bit and
				// binary all fall to the default branch.
				switch (_contentTransferEncoding)
				{
					case "quoted-printable":
						//qpメールボディ変換
						bodyStr = new AwQuotedPrintable().EncodeFromString(outputEnc.GetString(outputBodyByte), outputEnc);
						break;
					case "base64":
						// Base64 works on the converted bytes directly, with no round trip back
						// through a string.
						bodyStr = AwMessageProcessing.ConvertBinaryToFoldedBase64Text(outputBodyByte);
						break;
					default:
						//Binaryデータの直接変換はCrLfの本文中の偽装により、メールサーバでの処理に問題がある。
						bodyStr = outputEnc.GetString(outputBodyByte);
						break;
				}

				//ドットスタートをダブルドットに変換
				bodyStr = AwMessageProcessing.ConvertToDoubleDotStart(bodyStr);

				string textPart = "";
				// Header, blank line, then body is the layout every part uses.
				textPart += tmpStr + CRLF + CRLF + bodyStr;
				_partMessages = new String[] { textPart }; //ボディパーツとして追加
			}
			//パートメッセージがあったら配列追加
			_partMessages = AwArrayConvert.ConvertArrayLength(_partMessages, _partMessages.Length + 1);
			_partMessages[_partMessages.Length - 1] = partMessage;
		}

		/// <summary>
		///  パートメッセージを追加する
		/// </summary>
		/// <param name="filePath">添付ファイルのパス</param>
		/// <param name="fileEncodingType">添付ファイルのエンコード形式</param>
		public void AddPartMessage(string filePath, AwContentTransferEncodingType fileEncodingType)
		{
			string tmpStr = "";
			string partStr = "";

			string fileName = System.IO.Path.GetFileName(filePath);
			// Only the file name, without its directory, is encoded using the body charset and the
			// parameter encoding type.
			string nameParameter = AwMessageProcessing.ConvertToFoldedEncodedParameter("name=\"" + fileName + "\"", _charsetEnc, _parameterEncodingType);
			string filenameParameter = AwMessageProcessing.ConvertToFoldedEncodedParameter("filename=\"" + fileName + "\"", _charsetEnc, _parameterEncodingType);


			//パートヘッダ作成
			tmpStr = "Content-Type: application/octet-stream;" + CRLF
				+ " " + nameParameter + CRLF
				+ "Content-Disposition: attachment;" + CRLF
				+ " " + filenameParameter + CRLF;

			// Any type other than Quoted-Printable or Base64 throws before the file is read.
			switch (fileEncodingType)
			{
				case AwContentTransferEncodingType.Quoted_Printable:
					tmpStr += "Content-Transfer-Encoding: quoted-printable";
					break;
				case AwContentTransferEncodingType.Base64:
					tmpStr += "Content-Transfer-Encoding: base64";
					break;
				default:
					throw new Exception("Please select Base64 or Quoted-Printable.    ");
			}

			partStr = AwMessageProcessing.ConvertFileToFoldedEncodedText(filePath, fileEncodingType);
			// Empty encoded content adds nothing, so in that case no text part is created either.
			if (partStr != "")
			{
				AddPartMessage(tmpStr + CRLF + CRLF + partStr);
			}
		}

		/// <summary>
		/// 添付ファイルを含めたメッセージを空にする
		/// </summary>
		public void ClearPartMessage()
		{
			// The next addition rebuilds the text part from the current DisplayText.
			_partMessages = null;
		}
		#endregion

		#region [Property プロパティ]
		/// <summary>
		/// テキストの内容
		/// </summary>
		public string DisplayText
		{
			get { return _displayText; }
			set { _displayText = value; }
		}

		/// <summary>
		/// パートメッセージの配列（テキスト本文もパートの一つとして先頭に入る）
		/// </summary>
		public string[] PartMessages
		{
			get { return _partMessages; }
			// Assigning a non-null array here skips creation of the text part on the next
			// addition.
			set { _partMessages = value; }
		}
		#endregion
	}
}

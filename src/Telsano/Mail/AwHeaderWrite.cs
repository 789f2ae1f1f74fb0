/*
 * Collects the header fields of an outgoing mail message. AddField takes a raw header line and
 * splits it into name and value with AwMessageProcessing. By the lower-cased name, it stores the
 * value in one of eleven standard fields, drops the four MIME fields, or appends the whole line to
 * a growing array of extra fields. The standard fields can also be set directly through
 * properties, and they start as empty strings.
 */
using System;
using Telsano.Utility;

namespace Telsano.Mail
{
	//============================================================================
	// AwHeaderWrite.cs
	//============================================================================
	public class AwHeaderWrite
	{
		//新規ヘッダー
		public AwHeaderWrite()
		{
			//何もしない。
		}

		/// <summary>
		/// Matching ignores case, so "SUBJECT: Hi" sets Subject. A repeated standard field replaces
		/// the earlier value, while a repeated unknown field is appended again.
		/// </summary>
		public void AddField(string field) {
			//フィールド名
			//フィールド内容
			bool isAdditional = false;
			string fieldName = AwMessageProcessing.GetFieldName(field);
			string fieldValue = AwMessageProcessing.GetFieldValue(field);

			//もしかすると失敗するかもしれない。
			switch(fieldName.ToLower())
			{
				case "from":
					_from = fieldValue;
					break;

				case "sender":
					_sender = fieldValue;
					break;

				case "reply-to":
					_reply_To = fieldValue;
					break;

				case "to":
					_to = fieldValue;
					break;

				case "cc":
					_cc = fieldValue;
					break;
				
				case "bcc":
					_bcc = fieldValue;
					break;

				case "subject":
					_subject = fieldValue;
					break;

				case "date":
					_date = fieldValue;
					break;

				case "message-id":
					_message_Id = fieldValue;
					break;

				case "in-reply-to":
					_in_Reply_To = fieldValue;
					break;

				case "references":
					_references = fieldValue;
					break;

				case "mime-version":
					//do nothing.automatically added.
					break;

				case "content-type":
					//do nothing.automatically added.
					break;

				case "content-transfer-encoding":
					//do nothing.automatically added.
					break;

				case "content-disposition":
					//do nothing.automatically added.
					break;

				default:
					isAdditional = true;
					break;
			}
			// The extra line is kept whole, name included, not just its value; the array grows by
			// one element on each call.
			if (isAdditional) {
				if (_additionalFields == null) {
					_additionalFields = new string [] {field};
				} else {
					_additionalFields = AwArrayConvert.ConvertArrayLength(_additionalFields, _additionalFields.Length + 1);
					_additionalFields[_additionalFields.Length - 1] = field;
				}
			}
		}

		/// <summary>
		/// After clearing, AdditionalFields returns null, as it does before any extra field is
		/// added.
		/// </summary>
		public void ClearAdditionalFields()
		{
			_additionalFields = null;
		}

		//フィールド
		private string _bcc = "";
		private string _cc = "";
		private string _date = "";
		private string _from = "";
		private string _in_Reply_To = "";
		private string _message_Id = "";
		private string _references = "";
		private string _reply_To = "";
		private string _sender = "";
		private string _subject = "";
		private string _to = "";

		private string[] _additionalFields;


		//プロパティ。
		public string[] AdditionalFields
		{
			// Returns the stored array itself, so changes to its elements show up here.
			get{ return _additionalFields;}
		}

		public string Bcc
		{
			get
			{
				return _bcc;
			}
			set
			{
				_bcc = value;
			}
		}

		public string Cc
		{
			get
			{
				return _cc;
			}

			set
			{
				_cc = value;
			}
		}

		public string Date
		{
			get
			{
				return _date;
			}
			set
			{
				_date = value;
			}
		}

		public string From
		{
			get
			{
				return _from;
			}
			set
			{
				_from = value;
			}
		}

		public string In_Reply_To
		{
			get
			{
				return _in_Reply_To;
			}

			set
			{
				_in_Reply_To = value;
			}
		}

		public string Message_Id
		{
			get
			{
				return _message_Id;
			}

			set
			{
				_message_Id = value;
			}
		}

		public string References
		{
			get
			{
				return _references;
			}
			set
			{
				_references = value;
			}
		}

		public string Reply_To
		{
			get
			{
				return _reply_To;
			}

			set
			{
				_reply_To = value;
			}
		}

		public string Sender
		{
			get
			{
				return _sender;
			}
			set
			{
				_sender = value;
			}
		}

		public string Subject
		{
			get
			{
				return _subject;
			}
			set
			{
				_subject = value;
			}
		}

		public string To
		{
			get
			{
				return _to;
			}

			set
			{
				_to = value;
			}
		}
	}
}

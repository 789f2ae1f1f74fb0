/*
 * Parses a raw mail header block once, at construction, and exposes the results through read-only
 * properties. Both constructors reset every field, pick a fallback encoding and call analyze.
 * analyze splits the text into fields with AwMessageProcessing and matches field names
 * case-insensitively. It also pulls the charset, boundary, filename and name parameters out of
 * Content-Type and Content-Disposition. Repeated To, Cc and Bcc values are joined with commas, and
 * Received values are kept as an array. GetFieldValue re-parses the stored source text on every
 * call and does not use the parsed state.
 */
namespace Telsano.Mail;
using System;
using System.Linq;
using System.Text;

public class AwHeaderRead
{
	private string _bcc;
	private string _boundary;
	private string _cc;
	private string _charset;
	/// <summary>
	/// Encoding chosen from the header's charset parameter, or _defaultCharsetEnc when that charset
	/// is empty or GetEncoding rejects it.
	/// </summary>
	private Encoding _charsetEnc;
	private string _content_Disposition;
	private string _content_Transfer_Encoding;
	private string _content_Type;
	private string _date;
	private Encoding _defaultCharsetEnc;
	/// <summary>
	/// Raw field strings from the last parse, in header order; stays null when the header text is
	/// empty.
	/// </summary>
	private string[] _fields;
	private string _filename;
	private string _from;
	private string _in_Reply_To;
	private string _lastReceivedDate;
	private string _message_Id;
	private string _mime_Version;
	private string _name;
	/// <summary>
	/// One entry per Received field, in header order; stays null when there are none.
	/// </summary>
	private string[] _received;
	private string _references;
	private string _reply_To;
	private string _return_Path;
	private string _sender;
	private string _srcText;
	private string _subject;
	private string _to;

	/// <summary>
	/// Uses ASCII as the fallback encoding when the header gives no charset or an unusable one.
	/// </summary>
	public AwHeaderRead(string headerText)
	{
		_srcText = "";
		_from = "";
		_sender = "";
		_reply_To = "";
		_to = "";
		_cc = "";
		_bcc = "";
		_subject = "";
		_date = "";
		_message_Id = "";
		_in_Reply_To = "";
		_references = "";
		_return_Path = "";
		_received = null;
		_mime_Version = "";
		_content_Type = "";
		_content_Transfer_Encoding = "";
		_content_Disposition = "";
		_fields = null;
		_lastReceivedDate = "";
		_charset = "";
		_boundary = "";
		_filename = "";
		_name = "";
		_defaultCharsetEnc = Encoding.ASCII;
		_charsetEnc = Encoding.ASCII;
		_srcText = headerText;
		_defaultCharsetEnc = Encoding.ASCII;
		_charsetEnc = Encoding.ASCII;
		analyze();
	}

	/// <summary>
	/// Same as the other constructor, except that defaultCharsetEnc becomes the fallback encoding
	/// and the initial CharsetEnc.
	/// </summary>
	public AwHeaderRead(string headerText, Encoding defaultCharsetEnc)
	{
		_srcText = "";
		_from = "";
		_sender = "";
		_reply_To = "";
		_to = "";
		_cc = "";
		_bcc = "";
		_subject = "";
		_date = "";
		_message_Id = "";
		_in_Reply_To = "";
		_references = "";
		_return_Path = "";
		_received = null;
		_mime_Version = "";
		_content_Type = "";
		_content_Transfer_Encoding = "";
		_content_Disposition = "";
		_fields = null;
		_lastReceivedDate = "";
		_charset = "";
		_boundary = "";
		_filename = "";
		_name = "";
		_defaultCharsetEnc = Encoding.ASCII;
		_charsetEnc = Encoding.ASCII;
		_srcText = headerText;
		_defaultCharsetEnc = defaultCharsetEnc;
		_charsetEnc = defaultCharsetEnc;
		analyze();
	}

	private void analyze()
	{
		// An empty header skips all parsing, so every string property stays "" and Fields and
		// Received stay null.
		if (_srcText != "")
		{
			string strText = _srcText;
			int i = 0;
			int j = 0;
			int k = 0;
			int l = 0;
			// The address arrays start with one empty slot, so the joins below still run when the
			// field is absent and produce "".
			string[] arrTo = new string[1];
			arrTo[0] = "";
			string[] arrCc = new string[1];
			arrCc[0] = "";
			string[] arrBcc = new string[1];
			arrBcc[0] = "";
			string[] arr = AwMessageProcessing.ConvertToFieldArray(strText);
			_fields = arr;
			for (int m = 0; m < arr.Length; m++)
			{
				string strField = arr[m].Trim();
				string strName = AwMessageProcessing.GetFieldName(strField);
				string strValue = AwMessageProcessing.GetFieldValue(strField);
				// Names are lowercased before matching, so "SUBJECT" and "Subject" both land here.
				// A repeated single-valued field overwrites the earlier one, so the last
				// occurrence wins.
				switch (strName.ToLower())
				{
					case "from":
						{
							_from = strValue;
							break;
						}

					case "sender":
						{
							_sender = strValue;
							break;
						}

					case "reply-to":
						{
							_reply_To = strValue;
							break;
						}

					case "to":
						{
							// j counts the To fields seen so far. The array is passed to
							// ConvertArrayLength with that count, and the new value is stored at
							// index j - 1.
							j += 1;
							arrTo = Telsano.Utility.AwArrayConvert.ConvertArrayLength(arrTo, j);
							arrTo[j - 1] = strValue;
							break;
						}

					case "cc":
						{
							k += 1;
							arrCc = Telsano.Utility.AwArrayConvert.ConvertArrayLength(arrCc, k);
							arrCc[k - 1] = strValue;
							break;
						}

					case "bcc":
						{
							l += 1;
							arrBcc = Telsano.Utility.AwArrayConvert.ConvertArrayLength(arrBcc, l);
							arrBcc[l - 1] = strValue;
							break;
						}

					case "subject":
						{
							_subject = strValue;
							break;
						}

					case "date":
						{
							_date = strValue;
							break;
						}

					case "message-id":
						{
							_message_Id = strValue;
							break;
						}

					case "in-reply-to":
						{
							_in_Reply_To = strValue;
							break;
						}

					case "references":
						{
							_references = strValue;
							break;
						}

					case "return-path":
						{
							_return_Path = strValue;
							break;
						}

					case "received":
						{
							// i counts the Received fields and is used the same way as the To
							// counter.
							i += 1;
							_received = Telsano.Utility.AwArrayConvert.ConvertArrayLength(_received, i);
							_received[i - 1] = strValue;
							break;
						}

					case "mime-version":
						{
							_mime_Version = strValue;
							break;
						}

					case "content-type":
						{
							_content_Type = strValue;
							break;
						}

					case "content-transfer-encoding":
						{
							_content_Transfer_Encoding = strValue;
							break;
						}

					case "content-disposition":
						{
							_content_Disposition = strValue;
							break;
						}
				}
			}

			if (_received != null)
			{
				// Takes the first Received value in header order, the topmost one in the text.
				_lastReceivedDate = AwMessageProcessing.GetRfcDateValue(_received[0]);
			}

			StringBuilder sb;
			sb = new StringBuilder();

			for (l = 0; l <= arrTo.Length - 1; l++)
			{
				sb.Append(arrTo[l] + ", ");
			}

			// Trace: To values "a" and "b" build "a, b, ". Trim gives "a, b," and TrimEnd gives
			// "a, b". With no To field, ", " reduces to "".
			_to = sb.ToString().Trim().TrimEnd(',');
			sb = new StringBuilder();

			for (l = 0; l <= arrCc.Length - 1; l++)
			{
				sb.Append(arrCc[l] + ", ");
			}

			_cc = sb.ToString().Trim().TrimEnd(',');
			sb = new StringBuilder();

			for (l = 0; l <= arrBcc.Length - 1; l++)
			{
				sb.Append(arrBcc[l] + ", ");
			}

			_bcc = sb.ToString().Trim().TrimEnd(',');
			// These four parameter lookups run after the loop, so they read the final Content-Type
			// and Content-Disposition values.
			_charset = AwMessageProcessing.GetParameterValue(_content_Type, "charset");
			_boundary = AwMessageProcessing.GetParameterValue(_content_Type, "boundary");
			_filename = AwMessageProcessing.GetParameterValue(_content_Disposition, "filename");
			_name = AwMessageProcessing.GetParameterValue(_content_Type, "name");
			if (_charset != "")
			{
				// Any exception from GetEncoding, such as an unknown charset name, is swallowed,
				// and the fallback encoding is used instead.
				try
				{
					_charsetEnc = Encoding.GetEncoding(_charset);
				}
				catch
				{
					_charsetEnc = _defaultCharsetEnc;
				}
			}
			else
			{
				_charsetEnc = _defaultCharsetEnc;
			}
		}
	}

	/// <summary>
	/// Unlike analyze, this returns the first matching field, not the last. The comparison ignores
	/// case, and the method returns "" when nothing matches or when either input is empty.
	/// </summary>
	public string GetFieldValue(string fieldName)
	{
		string strText = _srcText;
		if (strText == "" || fieldName == "")
		{
			return "";
		}

		// Re-parses the source text on each call, so the cost grows with the header size for every
		// lookup.
		string[] arr = AwMessageProcessing.ConvertToFieldArray(strText);
		if (arr != null)
		{
			for (int i = 0; i < arr.Length; i++)
			{
				string strField = arr[i].Trim();
				if (AwMessageProcessing.GetFieldName(strField).ToLower() == fieldName.ToLower())
				{
					return AwMessageProcessing.GetFieldValue(strField);
				}
			}
		}

		return "";
	}

	public string Bcc
	{
		get
		{
			return _bcc;
		}
	}

	public string Boundary
	{
		get
		{
			return _boundary;
		}
	}

	public string Cc
	{
		get
		{
			return _cc;
		}
	}

	public string Charset
	{
		get
		{
			return _charset;
		}
	}

	public Encoding CharsetEnc
	{
		get
		{
			return _charsetEnc;
		}
	}

	public string Content_Disposition
	{
		get
		{
			return _content_Disposition;
		}
	}

	public string Content_Transfer_Encoding
	{
		get
		{
			return _content_Transfer_Encoding;
		}
	}

	public string Content_Type
	{
		get
		{
			return _content_Type;
		}
	}

	public string Date
	{
		get
		{
			return _date;
		}
	}

	/// <summary>
	/// Returns the array held internally, not a copy, so changes made by a caller are visible to
	/// this object.
	/// </summary>
	public string[] Fields
	{
		get
		{
			return _fields;
		}
	}

	public string Filename
	{
		get
		{
			return _filename;
		}
	}

	public string From
	{
		get
		{
			return _from;
		}
	}

	public string HeaderText
	{
		get
		{
			return _srcText;
		}
	}

	public string In_Reply_To
	{
		get
		{
			return _in_Reply_To;
		}
	}

	/// <summary>
	/// Value derived by AwMessageProcessing.GetRfcDateValue from the first Received field; "" when
	/// there is no Received field.
	/// </summary>
	public string LastReceivedDate
	{
		get
		{
			return _lastReceivedDate;
		}
	}

	public string Message_Id
	{
		get
		{
			return _message_Id;
		}
	}

	public string MIME_Version
	{
		get
		{
			return _mime_Version;
		}
	}

	/// <summary>
	/// Read from the name parameter of Content-Type, while Filename comes from Content-Disposition.
	/// </summary>
	public string Name
	{
		get
		{
			return _name;
		}
	}

	public string[] Received
	{
		get
		{
			return _received;
		}
	}

	public string References
	{
		get
		{
			return _references;
		}
	}

	public string Reply_To
	{
		get
		{
			return _reply_To;
		}
	}

	public string Return_Path
	{
		get
		{
			return _return_Path;
		}
	}

	public string Sender
	{
		get
		{
			return _sender;
		}
	}

	public string Subject
	{
		get
		{
			return _subject;
		}
	}

	/// <summary>
	/// Holds every To field's value joined with ", ", in header order.
	/// </summary>
	public string To
	{
		get
		{
			return _to;
		}
	}
}

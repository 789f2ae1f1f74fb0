/*
 * Reads and builds message headers and bodies. The read side splits a header into unfolded fields,
 * decodes encoded-words and RFC 2231 parameters, splits address lists and strips HTML to plain
 * text. The write side turns text into Token lists: addWords splits plain text, and the address
 * and parameter methods build tokens of their own. fold then joins the tokens, encodes the marked
 * ones as B or Q words and breaks lines at 76 characters. splitOutsideQuotes and unquote serve
 * both sides. Everything is static, and no call depends on an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Telsano.ExEncoding;

namespace Telsano.Mail
{
	/// <summary>
	/// メッセージのヘッダ、本文の加工 (RFC 2045, 2047, 2231, 5322)
	/// </summary>
	public class AwMessageProcessing
	{
		private const string CRLF = "\r\n";
		private const int LINE_MAX = 76;		// 1行の最大長

		// The longest field name the address fields are written after ("Reply-To: ").
		private const int ADDRESS_FIELD_NAME_LENGTH = 10;

		/// <summary>
		/// Group 1 is the charset, group 2 is B or Q, and group 3 is the encoded text. Neither the
		/// charset nor the text may hold '?' or white space, so a word broken by a space doesn't
		/// match.
		/// </summary>
		private static readonly Regex _encodedWordRegex = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=");

		/// <summary>
		/// Only the static methods are used, so nothing can create an instance.
		/// </summary>
		private AwMessageProcessing()
		{
		}

		#region [読み込み]

		/// <summary>
		/// ヘッダをフィールドの配列にする。継続行はそのフィールドに CRLF でつないで含める。
		/// </summary>
		public static string[] ConvertToFieldArray(string headerText)
		{
			List<string> fields = new List<string>();
			// Accepts both CRLF and bare LF line ends.
			string[] lines = headerText.Split(new string[] { CRLF, "\n" }, StringSplitOptions.None);
			for (int i = 0; i < lines.Length; i++)
			{
				// Blank lines, such as the one that ends a header, never start a field or join
				// one.
				if (lines[i] == "")
				{
					continue;
				}
				// A line that starts with a space or tab joins the field before it, with CRLF put
				// back. For example, "Subject: a" followed by " b" gives "Subject: a\r\n b". A
				// continuation line with no field before it becomes a field of its own.
				if ((lines[i][0] == ' ' || lines[i][0] == '\t') && fields.Count > 0)
				{
					fields[fields.Count - 1] += CRLF + lines[i];
				}
				else
				{
					fields.Add(lines[i]);
				}
			}
			return fields.ToArray();
		}

		/// <summary>
		/// フィールド名 (最初のコロンの前)
		/// </summary>
		public static string GetFieldName(string field)
		{
			int pos = field.IndexOf(':');
			if (pos < 0)
			{
				return "";
			}
			// Trims, so "Subject :" gives "Subject".
			return field.Substring(0, pos).Trim();
		}

		/// <summary>
		/// フィールドの内容。継続行をつなぎ、RFC 2047 の encoded-word をデコードする。
		/// </summary>
		public static string GetFieldValue(string field)
		{
			int pos = field.IndexOf(':');
			if (pos < 0)
			{
				return "";
			}
			// Only the line breaks are removed, so the leading blank of a continuation line stays
			// as the space between words: "a\r\n b" becomes "a b".
			string value = field.Substring(pos + 1).Replace(CRLF, "").Replace("\n", "").Trim();
			return decodeEncodedWords(value);
		}

		/// <summary>
		/// Content-Type などのパラメータの値。RFC 2231 (name*=charset'lang'%XX、name*0*= の継続) と
		/// RFC 2047 の値はデコードする。無ければ ""。
		/// </summary>
		public static string GetParameterValue(string text, string name)
		{
			string src = text.Replace(CRLF, "").Replace("\n", "");
			// Compares attribute names without regard to case.
			string lowerName = name.ToLower();
			string plainValue = null;
			string extendedValue = null;
			// The sections are kept sorted by number, so name*2 comes before name*10 in whatever
			// order they appear.
			SortedDictionary<int, string> sections = new SortedDictionary<int, string>();
			Dictionary<int, bool> sectionExtended = new Dictionary<int, bool>();

			// A ';' inside quotes doesn't split, so filename="a;b" stays whole.
			foreach (string parameter in splitOutsideQuotes(src, ';'))
			{
				// Parts with no '=', such as the media type, are skipped.
				int eq = parameter.IndexOf('=');
				if (eq < 0)
				{
					continue;
				}
				string attribute = parameter.Substring(0, eq).Trim().ToLower();
				string value = unquote(parameter.Substring(eq + 1).Trim());
				if (attribute == lowerName)
				{
					plainValue = value;
				}
				else if (attribute == lowerName + "*")
				{
					extendedValue = value;
				}
				else if (attribute.StartsWith(lowerName + "*"))
				{
					// name*0, name*1*, ...
					string section = attribute.Substring(lowerName.Length + 1);
					int number;
					// A section whose number doesn't parse, such as name*x, is ignored.
					if (int.TryParse(section.TrimEnd('*'), out number))
					{
						sections[number] = value;
						// A trailing '*' marks the section as percent-encoded.
						sectionExtended[number] = section.EndsWith("*");
					}
				}
			}

			// A single name*= value wins over both the sections and the plain value.
			if (extendedValue != null)
			{
				sections.Clear();
				sections[0] = extendedValue;
				sectionExtended[0] = true;
			}
			if (sections.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				MemoryStream bytes = new MemoryStream();
				// Bytes decode as ASCII until section 0 names a charset.
				Encoding enc = Encoding.ASCII;
				foreach (KeyValuePair<int, string> section in sections)
				{
					string value = section.Value;
					// A section that isn't extended first decodes the bytes gathered so far, then
					// adds its own text without percent-decoding.
					if (sectionExtended[section.Key] == false)
					{
						sb.Append(enc.GetString(bytes.ToArray()) + value);
						bytes.SetLength(0);
						continue;
					}
					// Only section 0 carries charset'language'. Later extended sections reuse its
					// encoding.
					if (section.Key == 0)
					{
						// charset'language'value
						string[] items = value.Split(new char[] { '\'' }, 3);
						if (items.Length == 3)
						{
							// An unknown charset falls back to Encoding.Default. Without exactly
							// two quotes, the whole value is decoded as bytes.
							enc = getEncoding(items[0]) ?? Encoding.Default;
							value = items[2];
						}
					}
					for (int i = 0; i < value.Length; i++)
					{
						int octet;
						// "%" and two hex digits make one byte, and any other character gives its
						// low byte. Bytes from adjacent extended sections are joined before
						// decoding. So title*0*=utf-8''%E3%81 followed by title*1*=%82 decodes the
						// three bytes E3 81 82 together as one UTF-8 character.
						if (value[i] == '%' && i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out octet))
						{
							bytes.WriteByte((byte)octet);
							i += 2;
						}
						else
						{
							bytes.WriteByte((byte)value[i]);
						}
					}
				}
				sb.Append(enc.GetString(bytes.ToArray()));
				return sb.ToString();
			}
			if (plainValue != null)
			{
				// A plain value may still hold RFC 2047 words.
				return decodeEncodedWords(plainValue);
			}
			return "";
		}

		/// <summary>
		/// Received フィールドの日付 (最後の ';' の後)
		/// </summary>
		public static string GetRfcDateValue(string receivedValue)
		{
			// The date comes after the last ';', so a ';' earlier in the field doesn't matter.
			// Without any ';', the result is "".
			int pos = receivedValue.LastIndexOf(';');
			if (pos < 0)
			{
				return "";
			}
			return receivedValue.Substring(pos + 1).Trim();
		}

		/// <summary>
		/// アドレスの並びを、引用符と山括弧の外のコンマで分ける。無ければ null。
		/// </summary>
		public static string[] ConvertToAddressArray(string addresses)
		{
			List<string> list = new List<string>();
			// A comma in a quoted name or inside angle brackets doesn't split, so "\"Doe, J\"
			// <j@x>" stays one entry.
			foreach (string address in splitOutsideQuotes(addresses, ','))
			{
				if (address.Trim() != "")
				{
					list.Add(address.Trim());
				}
			}
			// An empty or blank list gives null rather than an empty array, so callers must check
			// for null.
			if (list.Count == 0)
			{
				return null;
			}
			return list.ToArray();
		}

		/// <summary>
		/// HTML の表示テキスト。タグ、スクリプト、スタイルを除き、br、p、ブロックの終わりを改行にし、
		/// 文字参照をデコードする。
		/// </summary>
		public static string ConvertHtmlToNormalText(string html)
		{
			RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			// Comments go first, so tags inside them don't survive.
			string text = Regex.Replace(html, @"<!--.*?-->", "", options);
			// The \1 means a block ends only at the closing tag of its own name, and everything
			// between is dropped.
			text = Regex.Replace(text, @"<(script|style|head)\b[^>]*>.*?</\1\s*>", "", options);
			// All white space in the source, line breaks too, becomes one space, so only the tags
			// below make new lines.
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<br\b[^>]*>|</?p\b[^>]*>|</(div|h[1-6]|li|tr|table|ul|ol|dl|dd|dt|blockquote|pre|address|center)\s*>", CRLF, options);
			text = Regex.Replace(text, @"<[^>]*>", "");
			// Character references are decoded after the tags are stripped, so "&lt;b&gt;" stays
			// as the text "<b>".
			text = System.Net.WebUtility.HtmlDecode(text);
			text = Regex.Replace(text, @"[ \t]*\r\n[ \t]*", CRLF);
			// Three or more line breaks become one blank line.
			text = Regex.Replace(text, @"(\r\n){3,}", CRLF + CRLF);
			return text.Trim();
		}

		#endregion

		#region [書き込み]

		/// <summary>
		/// "Name: value" の ASCII でない語を enc の encoded-word (B か Q) にし、76 文字以内の行に折り返す
		/// </summary>
		public static string ConvertToFoldedEncodedField(string field, Encoding enc, AwHeaderEncodingType type)
		{
			List<Token> tokens = new List<Token>();
			// The field name is ASCII, so it stays plain and the folding counts from column 0.
			addWords(field, tokens);
			return fold(0, tokens, enc, type);
		}

		/// <summary>
		/// アドレスの並びの表示名 (アドレスそのものではなく) を encoded-word にし、76 文字以内の行に折り返す
		/// </summary>
		public static string ConvertToFoldedEncodedAddressFieldValue(string value, Encoding enc, AwHeaderEncodingType type)
		{
			List<Token> tokens = new List<Token>();
			string[] addresses = ConvertToAddressArray(value);
			if (addresses == null)
			{
				// If there are no addresses, the value is returned unchanged.
				return value;
			}
			for (int i = 0; i < addresses.Length; i++)
			{
				string address = addresses[i];
				// The last '<' separates the display name from the address. With no '<', the whole
				// entry counts as the display name, and a bare address is ASCII, so it stays
				// plain.
				int lt = address.LastIndexOf('<');
				string displayName = (0 <= lt) ? address.Substring(0, lt).Trim() : address;
				if (isAscii(displayName))
				{
					if (displayName != "")
					{
						addWords(displayName, tokens);
					}
				}
				else if (2 <= displayName.Length && displayName.StartsWith("\"") && displayName.EndsWith("\""))
				{
					// A quoted name loses its quotes, unless it holds specials (a comma...) that
					// need them to read back as one name.
					string inner = displayName.Substring(1, displayName.Length - 2);
					if (Regex.IsMatch(inner, @"[()<>\[\]:;@\\,.""]"))
					{
						tokens.Add(new Token("\"", inner, "\"", true));
					}
					else
					{
						tokens.Add(new Token("", inner, "", true));
					}
				}
				else
				{
					// An unquoted non-ASCII name is encoded whole, spaces included, as one token.
					tokens.Add(new Token("", displayName, "", true));
				}
				if (0 <= lt)
				{
					// The angle address is its own plain token, so it is never encoded and only
					// moves to a new line as a whole.
					tokens.Add(new Token("", address.Substring(lt), "", false));
				}
				if (i < addresses.Length - 1)
				{
					// The comma is a Suffix on the entry's last token, so it never starts a line.
					tokens[tokens.Count - 1].Suffix += ",";
				}
			}
			// Counts from the length of the longest field name the value goes after.
			return fold(ADDRESS_FIELD_NAME_LENGTH, tokens, enc, type);
		}

		/// <summary>
		/// "name=\"value\"" の値が ASCII でなければ、RFC 2231 (長ければ継続に分ける) か、引用符の中の
		/// RFC 2047 の encoded-word にする
		/// </summary>
		public static string ConvertToFoldedEncodedParameter(string parameter, Encoding enc, AwHeaderEncodingType type)
		{
			// The parameter must contain '='.
			int eq = parameter.IndexOf('=');
			string name = parameter.Substring(0, eq);
			string value = unquote(parameter.Substring(eq + 1));
			if (isAscii(value))
			{
				// An ASCII value is returned exactly as given, quotes included.
				return parameter;
			}

			if (type != AwHeaderEncodingType.RFC2231)
			{
				// name="=?charset?B?...?=<CRLF> =?charset?B?...?=", after the caller's leading space
				List<Token> tokens = new List<Token>();
				tokens.Add(new Token(name + "=\"", value, "\"", true));
				// Starts at 1 to allow for the caller's leading space.
				return fold(1, tokens, enc, type);
			}

			// %XX units of the value's bytes
			List<string> units = new List<string>();
			foreach (byte b in enc.GetBytes(value))
			{
				// Letters, digits and the listed marks stay as they are, and every other byte
				// becomes %XX. A space, for example, becomes "%20".
				if (('a' <= b && b <= 'z') || ('A' <= b && b <= 'Z') || ('0' <= b && b <= '9') || "!#$&+-.^_`|~".IndexOf((char)b) >= 0)
				{
					units.Add(((char)b).ToString());
				}
				else
				{
					units.Add("%" + b.ToString("X2"));
				}
			}
			// The language between the two quotes is left empty.
			string head = enc.WebName + "''";
			string single = name + "*=" + head + string.Concat(units.ToArray());
			// leading space and trailing ';'
			if (single.Length + 2 <= LINE_MAX)
			{
				// The length counts the leading space and the trailing ';' the caller adds.
				return single;
			}
			List<string> sections = new List<string>();
			int u = 0;
			while (u < units.Count)
			{
				// The sections are name*0*, name*1* and so on, and only section 0 carries the
				// charset.
				StringBuilder sb = new StringBuilder(name + "*" + sections.Count + "*=" + (sections.Count == 0 ? head : ""));
				do
				{
					sb.Append(units[u]);
					u++;
				}
				while (u < units.Count && sb.Length + units[u].Length + 2 <= LINE_MAX);
				sections.Add(sb.ToString());
			}
			// Each continuation goes on its own folded line after "; ".
			return string.Join(";" + CRLF + " ", sections.ToArray());
		}

		/// <summary>
		/// base64 を 76 文字の行にし CRLF でつなぐ
		/// </summary>
		public static string ConvertBinaryToFoldedBase64Text(byte[] bytes)
		{
			// Breaks the text every 76 characters with CRLF, with no line break at the end.
			return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
		}

		/// <summary>
		/// ファイルの内容を base64 か quoted-printable にする。読めなければ ""。
		/// </summary>
		public static string ConvertFileToFoldedEncodedText(string path, AwContentTransferEncodingType type)
		{
			byte[] bytes;
			try
			{
				bytes = File.ReadAllBytes(path);
			}
			catch
			{
				// Any read failure gives "", the same result an empty file gives.
				return "";
			}
			if (type == AwContentTransferEncodingType.Quoted_Printable)
			{
				return new AwQuotedPrintable().EncodeFromBytes(bytes);
			}
			// Any type but quoted-printable gives base64.
			return ConvertBinaryToFoldedBase64Text(bytes);
		}

		/// <summary>
		/// "." で始まる行の頭に "." を足す (SMTP)
		/// </summary>
		public static string ConvertToDoubleDotStart(string text)
		{
			// Multiline makes ^ match after every line break, so each line starting with "." gets
			// a second one.
			return Regex.Replace(text, @"^\.", "..", RegexOptions.Multiline);
		}

		/// <summary>
		/// ".." で始まる行の頭の "." を一つ除く (SMTP)
		/// </summary>
		public static string ConvertToSingleDotStart(string text)
		{
			// Reverses ConvertToDoubleDotStart.
			return Regex.Replace(text, @"^\.\.", ".", RegexOptions.Multiline);
		}

		#endregion

		#region [内部処理]

		/// <summary>
		/// 引用符 (と \ のエスケープ) と山括弧の外の separator で分ける
		/// </summary>
		private static List<string> splitOutsideQuotes(string text, char separator)
		{
			List<string> list = new List<string>();
			StringBuilder sb = new StringBuilder();
			bool quoted = false;
			int angle = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// Inside quotes, a backslash and the character after it are both copied, so \"
				// doesn't end the quoted part. The backslash stays for unquote to remove.
				if (c == '\\' && quoted && i + 1 < text.Length)
				{
					sb.Append(c);
					c = text[++i];
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == '<' && !quoted)
				{
					// Counts nested brackets. A '>' with no open '<' doesn't change the count.
					angle++;
				}
				else if (c == '>' && !quoted && 0 < angle)
				{
					angle--;
				}
				else if (c == separator && !quoted && angle == 0)
				{
					list.Add(sb.ToString());
					sb.Length = 0;
					continue;
				}
				sb.Append(c);
			}
			// The last piece is always added, so "" gives one empty element and a trailing
			// separator gives a trailing "".
			list.Add(sb.ToString());
			return list;
		}

		private static string unquote(string value)
		{
			if (2 <= value.Length && value.StartsWith("\"") && value.EndsWith("\""))
			{
				// Drops the outer quotes and the backslash escapes, so "a\"b" becomes a"b.
				return Regex.Replace(value.Substring(1, value.Length - 2), @"\\(.)", "$1");
			}
			return value;
		}

		private static bool isAscii(string text)
		{
			foreach (char c in text)
			{
				// Only characters above '~' count as non-ASCII, so control characters pass.
				if (0x7e < c)
				{
					return false;
				}
			}
			return true;
		}

		private static Encoding getEncoding(string charset)
		{
			try
			{
				// Anything from the first '*' on is dropped before lookup. An unknown name gives
				// null.
				return Encoding.GetEncoding(charset.Split('*')[0]);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// RFC 2047 の encoded-word をデコードする。並んだ encoded-word の間の空白は除き、同じ文字セットの
		/// 語はバイトをつないでからデコードする。
		/// </summary>
		private static string decodeEncodedWords(string text)
		{
			StringBuilder sb = new StringBuilder();
			MemoryStream bytes = new MemoryStream();
			// "" means no decoded bytes are waiting.
			string charset = "";
			int last = 0;
			foreach (Match m in _encodedWordRegex.Matches(text))
			{
				Encoding enc = getEncoding(m.Groups[1].Value);
				byte[] decoded = null;
				if (enc != null)
				{
					try
					{
						decoded = decodeWord(m.Groups[2].Value.ToUpper(), m.Groups[3].Value);
					}
					catch
					{
						decoded = null;
					}
				}
				// A word with an unknown charset or bad data is skipped, so its raw text stays in
				// the output.
				if (decoded == null)
				{
					continue;
				}
				// Only white space since the last encoded-word: it is dropped.
				string between = text.Substring(last, m.Index - last);
				// "adjacent" means a word has been decoded and only white space lies between it
				// and this one.
				bool adjacent = (charset != "" && between.Trim() == "");
				// Adjacent words in the same charset share one byte buffer, so a character split
				// across two words decodes whole. Any other case flushes first and keeps the text
				// between unless it is only white space.
				if (!(adjacent && string.Compare(charset, m.Groups[1].Value, true) == 0))
				{
					flush(sb, bytes, charset);
					if (!adjacent)
					{
						sb.Append(between);
					}
				}
				charset = m.Groups[1].Value;
				bytes.Write(decoded, 0, decoded.Length);
				last = m.Index + m.Length;
			}
			// Text after the last decoded word is added as is.
			flush(sb, bytes, charset);
			sb.Append(text.Substring(last));
			return sb.ToString();
		}

		private static void flush(StringBuilder sb, MemoryStream bytes, string charset)
		{
			// The charset was set only after a successful lookup, so getEncoding can't return null
			// here.
			if (charset != "")
			{
				sb.Append(getEncoding(charset).GetString(bytes.ToArray()));
			}
			bytes.SetLength(0);
		}

		private static byte[] decodeWord(string type, string text)
		{
			if (type == "B")
			{
				return Convert.FromBase64String(text);
			}
			// In Q, '_' stands for a space, so it is turned back before quoted-printable decoding.
			// Bad base64 throws, and the caller catches it.
			return new AwQuotedPrintable().DecodeToBytes(text.Replace('_', ' '));
		}

		/// <summary>
		/// 一つの encoded-word
		/// </summary>
		private static string encodeWord(string text, Encoding enc, AwHeaderEncodingType type)
		{
			byte[] bytes = enc.GetBytes(text);
			if (type == AwHeaderEncodingType.Q)
			{
				StringBuilder sb = new StringBuilder();
				foreach (byte b in bytes)
				{
					// Letters, digits and !*+-/ stay literal, a space becomes '_' and the rest
					// become =XX. For example, "a b?" gives "a_b=3F".
					if (('a' <= b && b <= 'z') || ('A' <= b && b <= 'Z') || ('0' <= b && b <= '9') || b == '!' || b == '*' || b == '+' || b == '-' || b == '/')
					{
						sb.Append((char)b);
					}
					else if (b == ' ')
					{
						sb.Append('_');
					}
					else
					{
						sb.Append("=" + b.ToString("X2"));
					}
				}
				return "=?" + enc.WebName + "?Q?" + sb.ToString() + "?=";
			}
			return "=?" + enc.WebName + "?B?" + Convert.ToBase64String(bytes) + "?=";
		}

		/// <summary>
		/// text を encoded-word に分ける。最初の語は firstRoom 文字、以降は room 文字以内 (1 文字は必ず入れる)。
		/// </summary>
		private static List<string> encodeWords(string text, Encoding enc, AwHeaderEncodingType type, int firstRoom, int room)
		{
			List<string> words = new List<string>();
			int start = 0;
			int currentRoom = firstRoom;
			while (start < text.Length)
			{
				string word = "";
				int end = start;
				while (end < text.Length)
				{
					// Surrogate pairs are kept together.
					int next = end + ((char.IsHighSurrogate(text[end]) && end + 1 < text.Length) ? 2 : 1);
					string candidate = encodeWord(text.Substring(start, next - start), enc, type);
					// The word grows one character at a time until its encoded form exceeds the
					// room. The first character is always taken, even if it alone is too long.
					if (currentRoom < candidate.Length && end != start)
					{
						break;
					}
					word = candidate;
					end = next;
				}
				words.Add(word);
				start = end;
				// Only the first word uses firstRoom; the rest get the full room.
				currentRoom = room;
			}
			return words;
		}

		/// <summary>
		/// 空白で分けた語を、ASCII の語と ASCII でない語の並び (encoded-word にする) に分ける
		/// </summary>
		private static void addWords(string text, List<Token> tokens)
		{
			bool lastEncoded = false;
			// Splitting on single spaces turns a double space into an empty word.
			foreach (string word in text.Split(' '))
			{
				// An empty word after an encoded one joins it, so the spaces in a run of non-ASCII
				// words are encoded too.
				bool encode = !isAscii(word) || (word == "" && lastEncoded);
				if (encode && lastEncoded)
				{
					// Neighbouring non-ASCII words merge into one token. Decoding drops the white
					// space between adjacent encoded-words, so separate words would lose their
					// space.
					tokens[tokens.Count - 1].Text += " " + word;
				}
				else
				{
					tokens.Add(new Token("", word, "", encode));
				}
				lastEncoded = encode;
			}
		}

		/// <summary>
		/// 語を空白でつなぎ、76 文字を超える行は語の前で折り返す。Encode の語は encoded-word にし、
		/// 入りきらなければ複数の encoded-word に分けて折り返す。
		/// </summary>
		private static string fold(int lineLength, List<Token> tokens, Encoding enc, AwHeaderEncodingType type)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < tokens.Count; i++)
			{
				Token t = tokens[i];
				string separator = (i == 0) ? "" : " ";
				int glue = t.Prefix.Length + t.Suffix.Length;
				// Without room for the whole word (or for one encoded character), the line is folded
				// at the white space before it.
				string first = t.Text;
				if (t.Encode)
				{
					// An Encode token needs at least one character. Only its first encoded
					// character, or surrogate pair, has to fit on the current line.
					first = encodeWord(t.Text.Substring(0, char.IsHighSurrogate(t.Text[0]) ? 2 : 1), enc, type);
				}
				// The first token never breaks a line. For example, at line length 70 a plain
				// "world" fits, since 70+1+5=76, but "worlds" moves to a new line. A plain word
				// longer than 76 is never broken.
				if (i != 0 && LINE_MAX < lineLength + separator.Length + glue + first.Length)
				{
					sb.Append(CRLF);
					lineLength = 0;
				}
				List<string> words = new List<string>();
				if (t.Encode)
				{
					// The first encoded-word gets whatever is left on the current line. Later ones
					// get a fresh line, less one for the leading space and less the Prefix and
					// Suffix.
					words = encodeWords(t.Text, enc, type, LINE_MAX - lineLength - separator.Length - glue, LINE_MAX - 1 - glue);
				}
				else
				{
					words.Add(t.Text);
				}
				for (int j = 0; j < words.Count; j++)
				{
					// Each further encoded-word starts a continuation line beginning with a space.
					if (j != 0)
					{
						sb.Append(CRLF);
						lineLength = 0;
						separator = " ";
					}
					// The Prefix goes only on the first piece and the Suffix only on the last.
					string word = (j == 0 ? t.Prefix : "") + words[j] + (j == words.Count - 1 ? t.Suffix : "");
					sb.Append(separator + word);
					lineLength += separator.Length + word.Length;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// fold の語。Prefix と Suffix (引用符、コンマ) は空白を挟まずにつく。
		/// </summary>
		private class Token
		{
			public string Prefix;
			public string Text;
			public string Suffix;
			/// <summary>
			/// Tells fold to turn Text into encoded-words. Suffix stays writable so the address
			/// code can add a comma.
			/// </summary>
			public bool Encode;

			public Token(string prefix, string text, string suffix, bool encode)
			{
				Prefix = prefix;
				Text = text;
				Suffix = suffix;
				Encode = encode;
			}
		}

		#endregion
	}
}

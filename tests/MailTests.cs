/*
 * Round-trip and parsing tests for the mail library. Messages are built with AwMessageWrite,
 * turned into text with GetMessage and parsed back with AwMessageRead, and the decoded header,
 * body and attachment values are compared with what went in. A fixed received message checks the
 * reader on folded fields, encoded-words, nested boundaries, HTML-to-text and RFC 2231 parameters,
 * then feeds its fields to a new writer. Smaller tests cover quoted-printable, folding, parameter
 * encoding, address splitting and dot-stuffing through AwQuotedPrintable and the
 * AwMessageProcessing static helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Telsano.Mail;
using Telsano.ExEncoding;

namespace Tests
{
	public class MailTests
	{
		/// <summary>
		/// The subject holds '_', '=' and '?', which Q encoding must escape, and is long enough
		/// that it has to be split into several encoded-words over folded lines.
		/// </summary>
		const string Subject = "Re: 日本語の件名_a=b?cがとても長い場合は折り返されて複数のエンコードされた語になります 2nd part";
		/// <summary>
		/// Lines that are a lone dot, start with two dots or start with one dot exercise
		/// dot-stuffing.
		/// </summary>
		const string Body = "本文の一行目\r\n.\r\n..two dots\r\n.one dot\r\nlast line ñ é";
		/// <summary>
		/// A long non-ASCII file name with a space, so its encoded parameters cannot fit on one
		/// header line.
		/// </summary>
		const string AttachName = "長い日本語のファイル名をつけた添付ファイル・テスト用 データ.bin";

		static byte[] AttachBytes()
		{
			// Every byte value from 0 to 255, so the attachment encodings must carry NUL, control
			// and high bytes.
			byte[] all = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
			// ASCII edge cases for the transfer encodings: CRLF, a line starting with a dot, a
			// lone CR, a lone LF, a literal '=', a tab before a line break and a trailing space at
			// the very end.
			byte[] edges = Encoding.ASCII.GetBytes("line \r\n.dot start\r\nlone cr\rlone lf\n=\t\r\nend ");
			return all.Concat(edges).Concat(all).ToArray();
		}

		/// <summary>
		/// Fails if any CRLF-separated line of a header block is longer than 76 characters.
		/// </summary>
		static void AssertFolded(string headerText)
		{
			foreach (string line in headerText.Split(new[] { "\r\n" }, StringSplitOptions.None))
			{
				// Multipart Content-Type lines are exempt from the length check.
				if (!line.StartsWith("Content-Type: multipart/"))
				{
					Assert.True(line.Length <= 76, "too long: " + line);
				}
			}
		}

		// A message written by AwMessageWrite comes back the same through AwMessageRead.
		[Theory]
		[InlineData("utf-8", AwHeaderEncodingType.B, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.Base64, AwContentTransferEncodingType.Base64)]
		[InlineData("utf-8", AwHeaderEncodingType.Q, AwHeaderEncodingType.B, AwContentTransferEncodingType.Quoted_Printable, AwContentTransferEncodingType.Quoted_Printable)]
		[InlineData("iso-2022-jp", AwHeaderEncodingType.B, AwHeaderEncodingType.Q, AwContentTransferEncodingType.SevenBit, AwContentTransferEncodingType.Base64)]
		[InlineData("shift_jis", AwHeaderEncodingType.Q, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.EightBit, AwContentTransferEncodingType.Quoted_Printable)]
		[InlineData("utf-8", AwHeaderEncodingType.B, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.Quoted_Printable, null)]
		[InlineData("utf-8", AwHeaderEncodingType.Q, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.Base64, null)]
		[InlineData("utf-8", AwHeaderEncodingType.B, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.EightBit, null)]
		public void WriteThenRead(string charset, AwHeaderEncodingType fieldType, AwHeaderEncodingType parameterType, AwContentTransferEncodingType bodyType, AwContentTransferEncodingType? attachType)
		{
			Encoding enc = Encoding.GetEncoding(charset);
			// For the Japanese charsets the accented tail is dropped, so the round trip is
			// compared only on the Japanese and ASCII text.
			string body = charset == "utf-8" ? Body : Body.Replace(" ñ é", "");
			string dir = Path.Combine(Path.GetTempPath(), "mailtests-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			try
			{
				AwMessageWrite w = new AwMessageWrite(enc, fieldType, parameterType, bodyType);
				w.Header.Date = "Mon, 14 Dec 2026 15:20:04 +0900";
				w.Header.Subject = Subject;
				w.Header.From = "山田 太郎 <taro@example.com>";
				w.Header.To = "\"鈴木, 一郎\" <ichiro@example.com>, plain@example.com, \"Ann Lee\" <ann@example.com>";
				w.Header.Cc = "とても長い表示名を持つ受信者のひとりめです <cc1@example.com>, とても長い表示名を持つ受信者のふたりめです <cc2@example.com>";
				w.Body.DisplayText = body;
				byte[] bytes = AttachBytes();
				if (attachType != null)
				{
					string path = Path.Combine(dir, AttachName);
					File.WriteAllBytes(path, bytes);
					w.Body.AddPartMessage(path, attachType.Value);
				}
				string message = w.GetMessage();
				AwMessageRead r = new AwMessageRead(message, Encoding.ASCII);
				AssertFolded(r.HeaderText);
				// Proves the fields were really encoded: with utf-8 and Q the header must contain
				// "=?utf-8?Q?", the enum name giving the B or Q letter.
				Assert.Contains("=?" + enc.WebName + "?" + fieldType + "?", r.HeaderText);
				Assert.Equal(Subject, r.Header.Subject);
				// a run of spaces between non-ASCII words stays inside the encoded-word
				w.Header.Subject = "日本  語 a  b";
				Assert.Equal("日本  語 a  b", new AwMessageRead(w.GetMessage(), Encoding.ASCII).Header.Subject);
				Assert.Equal("山田 太郎 <taro@example.com>", r.Header.From);
				Assert.Contains("<taro@example.com>", r.HeaderText);
				// A comma inside a quoted display name does not split the address, so To gives
				// three entries in order.
				Assert.Equal(new[] { "\"鈴木, 一郎\" <ichiro@example.com>", "plain@example.com", "\"Ann Lee\" <ann@example.com>" }, AwMessageProcessing.ConvertToAddressArray(r.Header.To));
				Assert.Equal(2, AwMessageProcessing.ConvertToAddressArray(r.Header.Cc).Length);
				Assert.Equal(body, r.Body.DisplayText);
				if (attachType == null)
				{
					Assert.Null(r.Body.PartMessages);
					// With 8bit the raw body keeps dot-stuffing, so the lone "." line reads as
					// ".." and "..two dots" as "...two dots"; for the encoded bodies only a line
					// break is required.
					Assert.Contains(bodyType == AwContentTransferEncodingType.EightBit ? "\r\n..\r\n...two dots\r\n" : "\r\n", r.BodyText);
				}
				else
				{
					AssertFolded(r.Body.PartMessages[0].HeaderText);
					AssertFolded(r.Body.PartMessages[1].HeaderText);
					// The display text is part 0 and the attachment part 1.
					Assert.Equal(2, r.Body.PartMessages.Length);
					Assert.Equal(AttachName, r.Body.PartMessages[1].Header.Filename);
					Assert.Equal(AttachName, r.Body.PartMessages[1].Header.Name);
					Assert.Equal(bytes, r.Body.PartMessages[1].Body.BinaryValue);
				}
			}
			finally
			{
				// Removes the folder and the attachment file in it even when an assertion fails.
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// Two Received fields, the first folded; encoded-words in B and Q, one inside quotes, one
		/// across a fold, one in an unknown charset; a quoted boundary with '+', '(' and ')'; a
		/// nested multipart/alternative; and attachment names as encoded-words, RFC 2231
		/// continuations and a backslash-escaped quoted string.
		/// </summary>
		const string Received =
			"Received: from mx.example.net (mx.example.net [192.0.2.1])\r\n" +
			"\tby mail.example.com with ESMTP id 1234;\r\n" +
			"\tTue, 15 Dec 2026 09:00:01 +0900\r\n" +
			"Received: from a by b; Tue, 15 Dec 2026 08:59:00 +0900\r\n" +
			"From: =?ISO-2022-JP?B?GyRCOzNFRBsoQg==?= <yamada@example.net>\r\n" +
			"To: \"=?utf-8?Q?Caf=C3=A9?=\" <cafe@example.com>, =?utf-8?B?6Yi05pyo?= <s@example.com>\r\n" +
			"Subject: =?utf-8?B?5pel5pys?=\r\n =?utf-8?B?6Kqe?= and =?utf-8?Q?=E3=83=86?=\r\n" +
			"\t=?utf-8?Q?=E3=82=B9=E3=83=88?= =?unknown-x?B?AAAA?=\r\n" +
			"X-Mailer: test\r\n" +
			"MIME-Version: 1.0\r\n" +
			"Content-Type: multipart/mixed;\r\n boundary=\"outer+b(1)\"\r\n" +
			"\r\n" +
			"preamble\r\n" +
			"--outer+b(1)\r\n" +
			"Content-Type: multipart/alternative; boundary=inner.b\r\n" +
			"\r\n" +
			"--inner.b\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"Caf=C3=A9 soft=\r\n break =3D ok\r\n" +
			"..dot\r\n" +
			"--inner.b\r\n" +
			"Content-Type: text/html; charset=\"utf-8\"\r\n" +
			"Content-Transfer-Encoding: 8bit\r\n" +
			"\r\n" +
			"<html><head><title>T</title><style>p{x:y}</style></head><body><script>var a='<p>';</script>\r\n" +
			"<p>First&nbsp;para &amp; <b>bold</b></p><p>Second<br>line &#x65E5;</p><!-- c --><div>Div</div></body></html>\r\n" +
			"--inner.b--\r\n" +
			"\r\n" +
			"--outer+b(1)\r\n" +
			"Content-Type: application/octet-stream; name=\"=?utf-8?B?5pel5pys?=\r\n =?utf-8?B?6KqeLnR4dA==?=\"\r\n" +
			"Content-Disposition: attachment;\r\n filename*0*=utf-8''%E6%97%A5%E6%9C;\r\n filename*1*=%AC%E8%AA%9E;\r\n filename*2=\".txt\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"AAEC\r\n/w==\r\n" +
			"--outer+b(1)\r\n" +
			"Content-Type: text/plain; name*=iso-8859-1'en'%E9t%E9.txt\r\n" +
			"Content-Disposition: attachment; filename=\"a \\\"q\\\";b.txt\"\r\n" +
			"\r\n" +
			"abc\r\n" +
			"--outer+b(1)--\r\n";

		// A received multipart message with a nested multipart, an HTML part and attachments.
		[Fact]
		public void ReadReceivedMultipart()
		{
			AwMessageRead r = new AwMessageRead(Received, Encoding.ASCII);
			AwHeaderRead h = r.Header;
			// Two Received fields, From, To, Subject, X-Mailer, MIME-Version and Content-Type make
			// 8; folded lines add no fields.
			Assert.Equal(8, h.Fields.Length);
			// Fields keeps a folded field raw, its CRLFs and leading tabs included.
			Assert.Equal("Received: from mx.example.net (mx.example.net [192.0.2.1])\r\n\tby mail.example.com with ESMTP id 1234;\r\n\tTue, 15 Dec 2026 09:00:01 +0900", h.Fields[0]);
			// The date after the ';' of the first, topmost Received field is taken.
			Assert.Equal("Tue, 15 Dec 2026 09:00:01 +0900", h.LastReceivedDate);
			Assert.Equal("山田 <yamada@example.net>", h.From);
			// An encoded-word inside quotes is decoded and the quotes are kept around it.
			Assert.Equal("\"Café\" <cafe@example.com>, 鈴木 <s@example.com>", h.To);
			// Whitespace between adjacent encoded-words, even across a fold, is dropped, while the
			// plain "and" keeps its spaces; the unknown-charset word is left as written.
			Assert.Equal("日本語 and テスト =?unknown-x?B?AAAA?=", h.Subject);
			// Field lookup ignores case.
			Assert.Equal("test", h.GetFieldValue("x-mailer"));
			Assert.Equal("outer+b(1)", h.Boundary);

			// Taken from the text/plain part of the nested alternative: the soft break "=\r\n"
			// joins lines, "=3D" becomes "=", the ".." line loses one dot, and the final line
			// break goes.
			Assert.Equal("Café soft break = ok\r\n.dot", r.Body.DisplayText);
			// The preamble is not a part: the three are the alternative, the base64 attachment and
			// the text attachment.
			Assert.Equal(3, r.Body.PartMessages.Length);
			AwMessageRead alternative = r.Body.PartMessages[0];
			Assert.Equal("inner.b", alternative.Header.Boundary);
			// Title, style, script and comment content is dropped, entities and numeric references
			// decoded (&nbsp; to U+00A0), and p, br and div boundaries become line breaks, with a
			// blank line between two paragraphs.
			Assert.Equal("First\u00a0para & bold\r\n\r\nSecond\r\nline 日\r\nDiv", alternative.Body.PartMessages[1].Body.DisplayText);

			AwHeaderRead attach = r.Body.PartMessages[1].Header;
			// Name comes from encoded-words in a quoted value spanning a fold; Filename from RFC
			// 2231 segments *0*, *1* and *2, joined in order with the charset of the first.
			Assert.Equal("日本語.txt", attach.Name);
			Assert.Equal("日本語.txt", attach.Filename);
			// Base64 split over two lines is decoded as one stream.
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, r.Body.PartMessages[1].Body.BinaryValue);
			Assert.Equal("été.txt", r.Body.PartMessages[2].Header.Name);
			// Backslash escapes in the quoted value are removed, and its ';' does not end the
			// parameter.
			Assert.Equal("a \"q\";b.txt", r.Body.PartMessages[2].Header.Filename);
			Assert.Equal("abc", Encoding.ASCII.GetString(r.Body.PartMessages[2].Body.BinaryValue));
			// A missing parameter gives an empty string, not null.
			Assert.Equal("", AwMessageProcessing.GetParameterValue(h.Content_Type, "charset"));

			// The fields, added to a new message (as a reply or a resend does), are written again.
			AwMessageWrite w = new AwMessageWrite(Encoding.UTF8, AwHeaderEncodingType.B, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.Base64);
			// Raw fields, folds included, are added as they are and re-encoded with UTF-8 and B.
			foreach (string field in h.Fields)
			{
				w.Header.AddField(field.Trim());
			}
			AwMessageRead again = new AwMessageRead(w.GetMessage());
			Assert.Equal(h.Subject, again.Header.Subject);
			Assert.Equal(h.From, again.Header.From);
			// After rewriting, the quotes around the display name are gone.
			Assert.Equal("Café <cafe@example.com>, 鈴木 <s@example.com>", again.Header.To);
			Assert.Equal(2, again.Header.Received.Length);
			Assert.Equal("test", again.Header.GetFieldValue("X-Mailer"));
		}

		// Quoted-printable keeps lines within 76 characters and gives the bytes back.
		[Theory]
		[InlineData("", "")]
		[InlineData("a=b\r\n", "a=3Db\r\n")]
		[InlineData("trailing space \r\ntab\t", "trailing space=20\r\ntab=09")]
		[InlineData(".start\r\nmid.dot", "=2Estart\r\nmid.dot")]
		[InlineData("0123456789012345678901234567890123456789012345678901234567890123456789012345678", "012345678901234567890123456789012345678901234567890123456789012345678901234=\r\n5678")]
		[InlineData("01234567890123456789012345678901234567890123456789012345678901234567890123é", "01234567890123456789012345678901234567890123456789012345678901234567890123=\r\n=C3=A9")]
		public void QuotedPrintable(string text, string encoded)
		{
			// The 79-character row breaks after 75 characters plus "=", a 76-character line, and
			// "5678" follows; in the é row 74 digits plus the 6-character "=C3=A9" would make 80,
			// so the whole escape moves down rather than being split.
			AwQuotedPrintable qp = new AwQuotedPrintable();
			Assert.Equal(encoded, qp.EncodeFromString(text, Encoding.UTF8));
			Assert.Equal(text, Encoding.UTF8.GetString(qp.DecodeToBytes(encoded)));
			// Decoding accepts lowercase hex, keeps an '=' not followed by two hex digits ("=c"),
			// and drops soft breaks ended by a bare LF or by CRLF.
			Assert.Equal("a=b=cd", Encoding.ASCII.GetString(qp.DecodeToBytes("a=3db=c=\nd=\r\n")));
		}

		// Folding of long plain text and dot-stuffing, as the message text carries them.
		[Fact]
		public void FoldingAndDots()
		{
			string longWord = new string('x', 90);
			// ASCII-only text is not encoded although B is asked for; it folds at the last space
			// that fits, and the 90-character word gets a continuation line of its own, longer
			// than 76.
			string folded = AwMessageProcessing.ConvertToFoldedEncodedField("Subject: short words that go past the end of the line and so are folded " + longWord + " end", Encoding.UTF8, AwHeaderEncodingType.B);
			Assert.Equal("Subject: short words that go past the end of the line and so are folded\r\n " + longWord + "\r\n end", folded);
			// The field name is dropped and each CRLF removed, its following space kept.
			Assert.Equal("short words that go past the end of the line and so are folded " + longWord + " end", AwMessageProcessing.GetFieldValue(folded));
			// An ASCII value comes back unchanged; a non-ASCII one becomes an RFC 2231 name*
			// value, percent-encoded with the space as %20 and the quotes dropped.
			Assert.Equal("name=\"plain.txt\"", AwMessageProcessing.ConvertToFoldedEncodedParameter("name=\"plain.txt\"", Encoding.UTF8, AwHeaderEncodingType.RFC2231));
			Assert.Equal("name*=utf-8''%C3%A9%20x.txt", AwMessageProcessing.ConvertToFoldedEncodedParameter("name=\"é x.txt\"", Encoding.UTF8, AwHeaderEncodingType.RFC2231));
			// Only separators and spaces give null, not an empty array.
			Assert.Null(AwMessageProcessing.ConvertToAddressArray(" , "));
			AwBodyWrite unreadable = new AwBodyWrite();
			// No file exists at a new Guid's path, so no part is added and PartMessages stays
			// null.
			unreadable.AddPartMessage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin"), AwContentTransferEncodingType.Base64);
			Assert.Null(unreadable.PartMessages);

			// Every line starting with a dot gets one more, the first and last lines included.
			Assert.Equal("..\r\nx\r\n...y\r\n..", AwMessageProcessing.ConvertToDoubleDotStart(".\r\nx\r\n..y\r\n."));
			// Only lines starting with two dots lose one; the single-dot ".z" line is kept.
			Assert.Equal(".\r\nx\r\n..y\r\n.z", AwMessageProcessing.ConvertToSingleDotStart("..\r\nx\r\n...y\r\n.z"));
		}
	}
}

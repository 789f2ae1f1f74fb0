/*
 * Tests of AppCommon's handling of stored message source files, run against a temporary program
 * folder that holds a copy of the data file. Each test writes a raw message into the source folder
 * under a new Guid, then calls AppCommon in the order the program does: CreateCacheMessage builds
 * the cache file and part files, SetupMdbDataFromSrcMessage fills the md1tbl and md2tbl rows from
 * them, and the attachment, header and encoding calls work on the same source, cache and workspace
 * paths. All paths and settings live in AppCommon statics, so the constructor resets them before
 * every test, and the settings test restores what it changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SolvoZa;
using Telsano.Mail;
using Telsano.Utility;
using Xunit;

namespace Tests
{
	// AppCommon's calls on stored messages, on messages stored in the program's SrcMessage folder.
	public class MessageStoreTests
	{
		/// <summary>
		/// Constants use LF line endings, which Store turns into CRLF; the -0500 Date is checked as
		/// 15:00 UTC in md1_date1.
		/// </summary>
		const string Head = "From: \"Alice\" <alice@example.com>\nTo: bob@example.com, carol@example.com\nCc: dave@example.com\nSubject: Files\nDate: Tue, 1 Jul 2025 10:00:00 -0500\nMessage-ID: <m1@example.com>\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b1\"\n\npreamble\n";
		const string PartText = "--b1\nContent-Type: text/plain; charset=us-ascii\n\nSee attached.\n";
		const string PartA = "--b1\nContent-Type: application/octet-stream; name=\"a.bin\"\nContent-Transfer-Encoding: base64\nContent-Disposition: attachment; filename=\"a.bin\"\n\nAAEC/w==\n";
		const string PartQ = "--b1\nContent-Type: text/plain; charset=utf-8; name=\"q.txt\"\nContent-Transfer-Encoding: quoted-printable\nContent-Disposition: attachment; filename=\"q.txt\"\n\ncaf=C3=A9 =3D ok\n";
		/// <summary>
		/// A text part followed by a base64 and a quoted-printable attachment, then the closing
		/// boundary.
		/// </summary>
		const string Multi = Head + PartText + PartA + PartQ + "--b1--\n";
		const string Plain = "From: alice@example.com\nTo: bob@example.com\nSubject: Plain\nContent-Type: text/plain; charset=us-ascii\n\nHello Bob\nBye\n";
		const string Html = "From: alice@example.com\nSubject: Html\nContent-Type: text/html; charset=us-ascii\n\n<p>Hi</p>\n";
		/// <summary>
		/// Header only: callers append either a valid or an invalid base64 body.
		/// </summary>
		const string Single = "From: alice@example.com\nSubject: Single\nContent-Type: application/octet-stream; name=\"s.bin\"\nContent-Transfer-Encoding: base64\nContent-Disposition: attachment; filename=\"s.bin\"\n\n";
		/// <summary>
		/// Two Received fields, the first folded with a tab, and an outer multipart whose second
		/// inner multipart closes just before the outer closing boundary.
		/// </summary>
		const string Nested = "Received: from mx.example.org\n\tby mail.example.com; Wed, 2 Jul 2025 09:30:00 +0530\nReceived: from client by mx.example.org; Wed, 2 Jul 2025 09:29:00 +0530\n" +
			"From: Carol <carol@example.org>\nTo: bob@example.com\nSubject: Nested\nDate: Wed, 2 Jul 2025 09:00:00 +0900\nContent-Type: multipart/mixed; boundary=\"outer\"\n\n" +
			"--outer\nContent-Type: multipart/alternative; boundary=\"inner\"\n\n--inner\nContent-Type: text/plain; charset=us-ascii\n\nPlain part\n--inner\nContent-Type: text/html; charset=us-ascii\n\n<p>HTML part</p>\n--inner--\n" +
			"--outer\nContent-Type: multipart/related; boundary=\"inner2\"\n\n--inner2\nContent-Type: image/png; name=\"p.png\"\nContent-Transfer-Encoding: base64\nContent-Disposition: attachment; filename=\"p.png\"\n\niVBORw0KGgo=\n--inner2--\n--outer--\n";
		/// <summary>
		/// No address or subject fields; boundaries three levels deep, with one attachment at the
		/// middle level and one at the root after it.
		/// </summary>
		const string Deep = "Content-Type: multipart/mixed; boundary=\"L0\"\n\n--L0\nContent-Type: multipart/mixed; boundary=\"L1\"\n\n--L1\nContent-Type: multipart/alternative; boundary=\"L2\"\n\n" +
			"--L2\nContent-Type: text/plain; charset=us-ascii\n\nDeep text.\n--L2\nContent-Type: text/html; charset=us-ascii\n\n<p>Deep html.</p>\n--L2--\n" +
			"--L1\nContent-Type: application/octet-stream; name=\"deep.bin\"\nContent-Transfer-Encoding: base64\n\nAAECAw==\n--L1--\n" +
			"--L0\nContent-Type: application/octet-stream; name=\"top.bin\"\nContent-Transfer-Encoding: base64\n\nBAUGBw==\n--L0--\n";

		// The program's folder: under the test host Application.StartupPath is the SDK's folder, so a
		// fresh folder with a copy of the shipped data file stands in for the exe's.
		static readonly string Dir = NewDir();
		/// <summary>
		/// Runs once, when the class is first used, so every test shares one folder and one data
		/// file, copied from the folder of the assembly that holds FormMain.
		/// </summary>
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "solvoza-store-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "ElementMailDatabase.mdb"), Path.Combine(dir, "ElementMailDatabase.mdb"));
			return dir;
		}

		/// <summary>
		/// xUnit makes a new instance for each test, so this runs before every test and resets
		/// AppCommon's static paths.
		/// </summary>
		public MessageStoreTests()
		{
			// What Program and FormMain do at start, on AppCommon's backslash-joined paths: the data
			// folders made, then md1tbl and md2tbl opened by the main window's Load.
			AppCommon.AppSrcMessagePath = Dir + @"\SrcMessage";
			AppCommon.AppCachePath = Dir + @"\Cache";
			AppCommon.AppWorkSpacePath = Dir + @"\WorkSpace";
			AppCommon.DataFileName = Dir + @"\ElementMailDatabase.mdb";
			foreach (string p in new[] { AppCommon.AppSrcMessagePath, AppCommon.AppCachePath, AppCommon.AppWorkSpacePath })
				Directory.CreateDirectory(p);
			// OnLoad is protected on Form, so it is called by reflection to raise Load without
			// showing the window, after the paths above are set.
			using (FormMain main = new FormMain())
				typeof(Form).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { EventArgs.Empty });
			// Set after the load, so any charset the load chose is overridden for the tests.
			AppCommon.CharsetEnc = Encoding.ASCII;
		}

		/// <summary>
		/// Meant for LF-only text: a CRLF already present would gain a second CR.
		/// </summary>
		static string Crlf(string s) { return s.Replace("\n", "\r\n"); }
		/// <summary>
		/// Written as ASCII, so non-ASCII characters cannot be stored this way; the Latin test
		/// writes its own file instead.
		/// </summary>
		static Guid Store(string text)
		{
			Guid id = Guid.NewGuid();
			File.WriteAllText(AppCommon.GetSrcMessagePath(id, true), Crlf(text), Encoding.ASCII);
			return id;
		}
		static string Src(Guid id) { return File.ReadAllText(AppCommon.GetSrcMessagePath(id, true)); }
		/// <summary>
		/// GetSrcMessageEncoding gives null for an unknown charset name and for the nested message
		/// below; the current charset is used then.
		/// </summary>
		static Encoding Enc(Guid id) { return AppCommon.GetSrcMessageEncoding(id, true) ?? AppCommon.CharsetEnc; }
		/// <summary>
		/// The cache is rebuilt, then its text is parsed with the same encoding as the source.
		/// </summary>
		static AwMessageRead Cache(Guid id)
		{
			AppCommon.CreateCacheMessage(id, true, Enc(id));
			return new AwMessageRead(File.ReadAllText(AppCommon.GetSrcMessageCachePath(id, true)), Enc(id));
		}
		/// <summary>
		/// Empty for a part that has no part file, such as the inline text part.
		/// </summary>
		static string PartId(AwMessageRead m, int i) { return m.Body.PartMessages[i].Header.GetFieldValue("X-SolvoZa-PartCacheId"); }
		static string PartFile(string cacheId) { return File.ReadAllText(AppCommon.GetSrcMessagePartCachePath(cacheId)); }
		/// <summary>
		/// Finds by the primary key, the message id; null when no row was written.
		/// </summary>
		static DataRow Md1(Guid id) { return AppCommon.DvMd1.Table.Rows.Find(id); }
		static DataRow Md2(Guid id) { return AppCommon.DvMd2.Table.Rows.Find(id); }
		// The list view tags of a message's parts, as the program builds them from its md2tbl row.
		static AppPartMessageListViewItemTag Tag(Guid id, Guid node, string fileName)
		{
			AppCommon.CreateCacheMessage(id, true, Enc(id));
			AppCommon.SetupMdbDataFromSrcMessage(id, true, Enc(id), node);
			DataRow r = Md2(id);
			int i = Array.IndexOf(r["md2_filename"].ToString().Split('\t'), fileName);
			return new AppPartMessageListViewItemTag { FileName = fileName, Type = r["md2_type"].ToString().Split('\t')[i],
				Encoding = r["md2_encoding"].ToString().Split('\t')[i], CacheId = r["md2_cacheid"].ToString().Split('\t')[i] };
		}
		// Runs act, closing each modal form (a message box) that it shows; gives their captions.
		static List<string> Boxes(Action act)
		{
			using (Replies replies = new Replies())
			{
				act();
				return replies.Captions;
			}
		}

		[Fact]
		public void CreateCacheMessage_CachesEachKindOfMessage()
		{
			Guid id = Store(Plain);
			// The us-ascii charset in the message's Content-Type gives the source encoding.
			Assert.Equal(Encoding.ASCII.WebName, Enc(id).WebName);
			Assert.False(AppCommon.GetSrcMessageCacheExists(id, true));
			AwMessageRead m = Cache(id);
			Assert.True(AppCommon.GetSrcMessageCacheExists(id, true));
			// For a plain single-part message the cache is the source text without its trailing
			// CRLF.
			Assert.Equal(Crlf(Plain).TrimEnd(), File.ReadAllText(AppCommon.GetSrcMessageCachePath(id, true)));

			// HTML: kept inline and in a part file named by the hash of its text
			id = Store(Html);
			m = Cache(id);
			string htmlId = m.Header.GetFieldValue("X-SolvoZa-PartCacheId");
			// The id is the hash of the HTML text without its final line break, taken in ASCII, so
			// the same text always maps to the same part file.
			Assert.Equal(AwHash.GetHashString("<p>Hi</p>", Encoding.ASCII), htmlId);
			Assert.Equal("<p>Hi</p>", PartFile(htmlId));
			Assert.Contains("<p>Hi</p>", m.BodyText);

			// multipart: the display text inline, the base64 and quoted-printable attachments in part files
			id = Store(Multi);
			// A separate stored copy whose charsets are renamed to an unknown name gives no
			// encoding.
			Assert.Null(AppCommon.GetSrcMessageEncoding(Store(Multi.Replace("us-ascii", "x-none")), true));
			m = Cache(id);
			Assert.Equal(3, m.Body.PartMessages.Length);
			Assert.Equal("See attached.", m.Body.DisplayText);
			// The inline text part gets an empty id; only attachments are written to part files.
			Assert.Equal("", PartId(m, 0));
			// Part files keep the body as sent: base64 and quoted-printable are not decoded when
			// caching.
			Assert.Equal("AAEC/w==", PartFile(PartId(m, 1)));
			Assert.Equal("caf=C3=A9 =3D ok", PartFile(PartId(m, 2)));
			Assert.True(AppCommon.GetSrcMessageCacheExists(id, true));
			File.Delete(AppCommon.GetSrcMessagePartCachePath(PartId(m, 2)));
			// The cache counts as present only while every part file exists, so deleting one makes
			// it missing again.
			Assert.False(AppCommon.GetSrcMessageCacheExists(id, true));
			// A cache id that climbs out of the cache folder is rejected.
			Assert.Throws<ArgumentException>(() => AppCommon.GetSrcMessagePartCachePath(@"..\" + PartId(m, 1)));

			// nested multiparts, the last one closing the message, with Received fields: one flat list of parts under the root boundary
			id = Store(Nested);
			Assert.Null(AppCommon.GetSrcMessageEncoding(id, true));
			m = Cache(id);
			// Inner boundaries are flattened away into one list of parts under the root boundary.
			Assert.DoesNotContain("inner", m.BodyText);
			// Each leaf carries its nesting depth in a header field; here all three are one level
			// below the root.
			Assert.Equal(new[] { "1", "1", "1" }, m.Body.PartMessages.Select(p => p.Header.GetFieldValue("X-SolvoZa-NestLevel")));
			Assert.Equal("Plain part", m.Body.DisplayText);
			Assert.Equal("<p>HTML part</p>", PartFile(PartId(m, 1)));
			Assert.Equal("iVBORw0KGgo=", PartFile(PartId(m, 2)));
			Assert.True(AppCommon.GetSrcMessageCacheExists(id, true));

			// two levels deep, then a part of the root after it
			id = Store(Deep);
			m = Cache(id);
			// The text and HTML parts are at depth 2, deep.bin at 1 and top.bin at 0, so index 2
			// is deep.bin.
			Assert.Equal(new[] { "2", "2", "1", "0" }, m.Body.PartMessages.Select(p => p.Header.GetFieldValue("X-SolvoZa-NestLevel")));
			Assert.Equal("AAECAw==", PartFile(PartId(m, 2)));
			AppCommon.SetupMdbDataFromSrcMessage(id, true, Enc(id), Guid.NewGuid());
			// The text part becomes the md2 text rather than a file, leaving three names; the
			// unnamed HTML part gets "1-HTML.htm", the name GetFileNameFromContentType gives
			// text/html with number 1.
			Assert.Equal("1-HTML.htm\tdeep.bin\ttop.bin", Md2(id)["md2_filename"]);
		}

		[Fact]
		public void SetupMdbDataFromSrcMessage_ReceivedMessage()
		{
			Guid id = Store(Nested);
			DateTime written = new DateTime(2025, 7, 3, 12, 34, 56);
			// md1_date3 takes the source file's last write time, so a fixed value is set to
			// compare with.
			File.SetLastWriteTime(AppCommon.GetSrcMessagePath(id, true), written);
			Guid inbox = Guid.NewGuid();
			AppCommon.CreateCacheMessage(id, true, Enc(id));
			AppCommon.SetupMdbDataFromSrcMessage(id, true, Enc(id), inbox);

			// Expected times are UTC plus the current local offset, as GetLocalDateTime converts
			// them.
			TimeSpan local = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			DataRow r = Md1(id);
			Assert.Equal("Carol <carol@example.org>", r["md1_from"]);
			Assert.Equal("bob@example.com", r["md1_to"]);
			Assert.Equal("Nested", r["md1_subject"]);
			// From Date: 09:00 at +0900 is 00:00 UTC.
			Assert.Equal(new DateTime(2025, 7, 2, 0, 0, 0) + local, Convert.ToDateTime(r["md1_date1"]));
			// From the first Received field: 09:30 at +0530 is 04:00 UTC.
			Assert.Equal(new DateTime(2025, 7, 2, 4, 0, 0) + local, Convert.ToDateTime(r["md1_date2"]));
			Assert.Equal(written, Convert.ToDateTime(r["md1_date3"]));
			Assert.Equal(new FileInfo(AppCommon.GetSrcMessagePath(id, true)).Length, Convert.ToInt64(r["md1_size"]));
			Assert.Equal(true, r["md1_attachment"]);
			// Filed under a node other than Send, the message is unread and not editable.
			Assert.Equal(false, r["md1_opened"]);
			Assert.Equal(false, r["md1_permitedit"]);
			Assert.Equal(inbox, r["md1_nodeid"]);
			DataRow r2 = Md2(id);
			Assert.Equal("Plain part", r2["md2_text"]);
			Assert.Equal("text/html\timage/png", r2["md2_type"]);
			Assert.Equal("1-HTML.htm\tp.png", r2["md2_filename"]);
			// The HTML part has no Content-Transfer-Encoding, so its entry is empty and the list
			// starts with a tab.
			Assert.Equal("\tbase64", r2["md2_encoding"]);
			// One cache id per listed part, even where it is empty.
			Assert.Equal(2, r2["md2_cacheid"].ToString().Split('\t').Length);
			// the rows were written to the data file
			Assert.Equal(Telsano.Data.AwSrcRowState.Unchanged, AppCommon.DbExDataMd1.GetSrcRowState(new object[] { id }));
			Assert.Equal(Telsano.Data.AwSrcRowState.Unchanged, AppCommon.DbExDataMd2.GetSrcRowState(new object[] { id }));
		}

		[Fact]
		public void SetupMdbDataFromSrcMessage_OwnMessageFiledUnderSend()
		{
			Guid id = Store(Multi);
			AppCommon.CreateCacheMessage(id, true, Enc(id));
			// Filing under AppSystemNodeId.Send changes the flags and dates below.
			AppCommon.SetupMdbDataFromSrcMessage(id, true, Enc(id), AppSystemNodeId.Send);

			DataRow r = Md1(id);
			Assert.Equal("\"Alice\" <alice@example.com>", r["md1_from"]);
			Assert.Equal("bob@example.com, carol@example.com", r["md1_to"]);
			Assert.Equal("dave@example.com", r["md1_cc"]);
			Assert.Equal("<m1@example.com>", r["md1_messageid"]);
			// 10:00 at -0500 is 15:00 UTC.
			Assert.Equal(new DateTime(2025, 7, 1, 15, 0, 0) + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), Convert.ToDateTime(r["md1_date1"]));
			// For a Send message the received and file dates are MaxDate, compared after a round
			// trip through its string form.
			DateTime max = DateTime.Parse(AppCommon.MaxDate.ToString());
			Assert.Equal(max, Convert.ToDateTime(r["md1_date2"]));
			Assert.Equal(max, Convert.ToDateTime(r["md1_date3"]));
			Assert.Equal(true, r["md1_attachment"]);
			// A Send message counts as opened and may be edited and sent.
			Assert.Equal(true, r["md1_opened"]);
			Assert.Equal(true, r["md1_permitedit"]);
			Assert.Equal(true, r["md1_permitsend"]);
			Assert.Equal(AppSystemNodeId.Send, r["md1_nodeid"]);
			DataRow r2 = Md2(id);
			Assert.Equal("See attached.", r2["md2_text"]);
			Assert.Equal("application/octet-stream\ttext/plain", r2["md2_type"]);
			Assert.Equal("a.bin\tq.txt", r2["md2_filename"]);
			Assert.Equal("base64\tquoted-printable", r2["md2_encoding"]);

			// a second run updates the same rows
			ReplaceAndSetup(id, "Subject", "Files again");
			Assert.Equal("Files again", Md1(id)["md1_subject"]);
		}
		/// <summary>
		/// The source is changed first and the cache rebuilt from it before the rows are set up,
		/// the order used throughout these tests.
		/// </summary>
		static void ReplaceAndSetup(Guid id, string field, string value)
		{
			AppCommon.ReplaceSrcMessageHeaderFieldValue(id, true, Enc(id), field, value);
			AppCommon.CreateCacheMessage(id, true, Enc(id));
			AppCommon.SetupMdbDataFromSrcMessage(id, true, Enc(id), AppSystemNodeId.Send);
		}

		[Fact]
		public void OpenAttachment_DecodesIntoWorkSpaceAndOpensIt()
		{
			// a stand-in for the system's opener, first on PATH for this test only
			string bin = Path.Combine(Path.GetTempPath(), "store-opener-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(bin);
			// The script appends its first argument, the opened path, to a file named opened
			// beside it.
			File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" >> " + bin + "/opened\n");
			Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			// ':' is the PATH separator here; the old value is restored in finally.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try {
				Guid id = Store(Multi), nested = Store(Nested), latin = Guid.NewGuid();
				// an unencoded part in another charset than the message's first one (Latin-2 "Łódź")
				File.WriteAllText(AppCommon.GetSrcMessagePath(latin, true), Crlf(Head + PartText.Replace("us-ascii", "iso-8859-1") +
					"--b1\nContent-Type: text/plain; charset=iso-8859-2; name=\"pl.txt\"\nContent-Transfer-Encoding: 8bit\n\n\u00a3\u00f3d\u00bc\n--b1--\n"), Encoding.GetEncoding("iso-8859-1"));
				// None of the four opens may show a message box.
				Assert.Empty(Boxes(() => {
					AppCommon.OpenAttachment(id, true, Tag(id, Guid.NewGuid(), "a.bin"));
					AppCommon.OpenAttachment(id, true, Tag(id, Guid.NewGuid(), "q.txt"));
					AppCommon.OpenAttachment(nested, true, Tag(nested, Guid.NewGuid(), "1-HTML.htm"));
					AppCommon.OpenAttachment(latin, true, Tag(latin, Guid.NewGuid(), "pl.txt"));
				}));
				// Each open decodes its part into the workspace under the part's file name; base64
				// gives the raw bytes.
				Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(AppCommon.AppWorkSpacePath + @"\a.bin"));
				// The quoted-printable part becomes its UTF-8 bytes.
				Assert.Equal("caf\u00e9 = ok", File.ReadAllText(AppCommon.AppWorkSpacePath + @"\q.txt", Encoding.UTF8));
				Assert.Equal("<p>HTML part</p>", File.ReadAllText(AppCommon.AppWorkSpacePath + @"\1-HTML.htm"));
				// The 8bit part's bytes are written unchanged, not converted through the message's
				// first charset.
				Assert.Equal(new byte[] { 0xa3, 0xf3, 0x64, 0xbc }, File.ReadAllBytes(AppCommon.AppWorkSpacePath + @"\pl.txt"));
				string[] expected = new[] { "a.bin", "q.txt", "1-HTML.htm", "pl.txt" }.Select(n => Path.GetFullPath(AppCommon.AppWorkSpacePath + @"\" + n)).ToArray();
				// The opener runs as a separate process, so its record is polled every 100 ms, up
				// to 10 seconds, until four lines are there.
				for (int i = 0; i < 100 && !(File.Exists(bin + "/opened") && File.ReadAllLines(bin + "/opened").Length == 4); i++)
					System.Threading.Thread.Sleep(100);
				Assert.Equal(expected, File.ReadAllLines(bin + "/opened"));
			} finally {
				Environment.SetEnvironmentVariable("PATH", path);
				Directory.Delete(bin, true);
			}
		}

		[Fact]
		public void SaveAttachment_MovesTheFileWhereTheSaveDialogSays()
		{
			Guid id = Store(Multi);
			string target = Path.Combine(Path.GetTempPath(), "saved-" + Guid.NewGuid().ToString("N") + ".bin");
			// The callback puts the target path in the dialog's editable file-name combo box and
			// presses Save.
			using (Replies replies = new Replies(f => {
				f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = target;
				f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
			})) {
				AppCommon.SaveAttachment(id, true, Tag(id, Guid.NewGuid(), "a.bin"));
				// Exactly one modal form, the save dialog, was shown.
				Assert.Equal(new[] { "DialogForm" }, replies.Seen);
			}
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(target));
			// The decoded file is moved to the chosen path, not copied, so the workspace copy is
			// gone.
			Assert.False(File.Exists(AppCommon.AppWorkSpacePath + @"\a.bin"));
			File.Delete(target);
		}

		[Fact]
		public void OpenAttachment_PartThatCannotBeDecodedGivesMessageBox()
		{
			Guid id = Store(Single.Replace("s.bin", "bad.bin") + "@@ not base64 @@\n");
			// Invalid base64 gives one message box and leaves no workspace file.
			Assert.Equal(new[] { "Element Mail" }, Boxes(() => AppCommon.OpenAttachment(id, true, Tag(id, Guid.NewGuid(), "bad.bin"))));
			Assert.False(File.Exists(AppCommon.AppWorkSpacePath + @"\bad.bin"));
		}

		/// <summary>
		/// A single-part message has no part list, so its cache id is on the top header; otherwise
		/// the part is found by Filename.
		/// </summary>
		static string CacheIdOf(Guid id, string fileName)
		{
			AwMessageRead m = Cache(id);
			if (m.Body.PartMessages == null) return m.Header.GetFieldValue("X-SolvoZa-PartCacheId");
			return m.Body.PartMessages.Select(p => p.Header).First(h => h.Filename == fileName).GetFieldValue("X-SolvoZa-PartCacheId");
		}

		[Fact]
		public void DeleteSrcMessageAttachment_TakesOutOneAttachmentKeepingTheRest()
		{
			Guid id = Store(Multi);
			string path = AppCommon.GetSrcMessagePath(id, true);
			DateTime written = new DateTime(2025, 7, 3, 12, 34, 56);
			File.SetLastWriteTime(path, written);
			string cacheId = CacheIdOf(id, "a.bin");
			// A cache id that does not match leaves the source unchanged: the file name and the
			// cache id must both match.
			AppCommon.DeleteSrcMessageAttachment(id, true, Enc(id), "a.bin", "0000");
			Assert.Equal(Crlf(Multi), Src(id));
			AppCommon.DeleteSrcMessageAttachment(id, true, Enc(id), "a.bin", cacheId);
			// The matching part goes together with its boundary line; everything else is
			// unchanged.
			Assert.Equal(Crlf(Multi.Replace(PartA, "")), Src(id));
			// The source keeps its last write time, which md1_date3 is taken from.
			Assert.Equal(written, File.GetLastWriteTime(path));
		}

		[Fact]
		public void DeleteSrcMessageAttachment_SinglePartAndOnePartLeft()
		{
			// the whole body was the attachment: an empty text/plain message is left
			Guid id = Store(Single + "AAECAw==\n");
			AppCommon.DeleteSrcMessageAttachment(id, true, Enc(id), "s.bin", CacheIdOf(id, "s.bin"));
			// The transfer-encoding and disposition fields go with the body, Content-Type becomes
			// "text/plain;", and the other fields stay in order.
			Assert.Equal(Crlf("From: alice@example.com\nSubject: Single\nContent-Type: text/plain;\n\n"), Src(id));

			// one part left: the multipart wrapper goes, the top header takes that part's fields
			id = Store(Head + PartText + PartA + "--b1--\n");
			AppCommon.DeleteSrcMessageAttachment(id, true, Enc(id), "a.bin", CacheIdOf(id, "a.bin"));
			// The preamble goes too, and the text is left without a final line break.
			Assert.Equal(Crlf(Head.Replace("multipart/mixed; boundary=\"b1\"", "text/plain; charset=us-ascii").Replace("preamble\n", "") + "See attached."), Src(id));
		}

		[Fact]
		public void ReplaceSrcMessageHeaderFieldValue_ReplacesAFoldedField()
		{
			Guid id = Store("From: alice@example.com\nSubject: a long\n folded\n\tsubject\nTo: bob@example.com\n\nSubject: in the body\n");
			// The whole folded Subject, its space and tab continuation lines included, becomes one
			// line; the "Subject:" line in the body is not touched.
			AppCommon.ReplaceSrcMessageHeaderFieldValue(id, true, Encoding.ASCII, "Subject", "New");
			Assert.Equal(Crlf("From: alice@example.com\nSubject: New\nTo: bob@example.com\n\nSubject: in the body\n"), Src(id));
			AppCommon.ReplaceSrcMessageHeaderFieldValue(id, true, Encoding.ASCII, "To", "carol@example.com");
			Assert.Equal(Crlf("From: alice@example.com\nSubject: New\nTo: carol@example.com\n\nSubject: in the body\n"), Src(id));
		}

		[Fact]
		public void SetupEncodings_FollowTheirIndexes()
		{
			// LanguageIndex 1 with utf-8 gives code page 65001, and transfer-encoding index 3
			// gives quoted-printable.
			AppCommon.LanguageIndex = 1; AppCommon.Charset = "utf-8"; AppCommon.ContentTransferEncodingIndex = 3;
			AppCommon.SetupCurrentEncoding();
			Assert.Equal(65001, AppCommon.CharsetEnc.CodePage);
			Assert.Equal(AwContentTransferEncodingType.Quoted_Printable, AppCommon.ContentTransferEncodingType);
			// An unknown charset name falls back to ASCII; index 1 gives 8bit.
			AppCommon.Charset = "x-none"; AppCommon.ContentTransferEncodingIndex = 1;
			AppCommon.SetupCurrentEncoding();
			Assert.Equal(Encoding.ASCII, AppCommon.CharsetEnc);
			Assert.Equal(AwContentTransferEncodingType.EightBit, AppCommon.ContentTransferEncodingType);
			// With LanguageIndex 0 the transfer encoding is 7bit although the index still says
			// 8bit.
			AppCommon.LanguageIndex = 0;
			AppCommon.SetupCurrentEncoding();
			Assert.Equal(AwContentTransferEncodingType.SevenBit, AppCommon.ContentTransferEncodingType);

			// Field index 2 gives Q and 1 gives B; parameter index 1 gives B and 3 RFC 2231;
			// attachment index 2 gives quoted-printable and 0 base64.
			AppCommon.FieldEncodingIndex = 2; AppCommon.SetupFieldEncoding();
			Assert.Equal(AwHeaderEncodingType.Q, AppCommon.FieldEncodingType);
			AppCommon.FieldEncodingIndex = 1; AppCommon.SetupFieldEncoding();
			Assert.Equal(AwHeaderEncodingType.B, AppCommon.FieldEncodingType);
			AppCommon.ParameterEncodingIndex = 1; AppCommon.SetupParameterEncoding();
			Assert.Equal(AwHeaderEncodingType.B, AppCommon.ParameterEncodingType);
			AppCommon.ParameterEncodingIndex = 3; AppCommon.SetupParameterEncoding();
			Assert.Equal(AwHeaderEncodingType.RFC2231, AppCommon.ParameterEncodingType);
			AppCommon.AttachmentEncodingIndex = 2; AppCommon.SetupAttachmentEncoding();
			Assert.Equal(AwContentTransferEncodingType.Quoted_Printable, AppCommon.AttachmentEncodingType);
			AppCommon.AttachmentEncodingIndex = 0; AppCommon.SetupAttachmentEncoding();
			Assert.Equal(AwContentTransferEncodingType.Base64, AppCommon.AttachmentEncodingType);
			// AppCommon's settings are static and outlive the test, so the charset and
			// transfer-encoding index are put back.
			AppCommon.Charset = "us-ascii"; AppCommon.ContentTransferEncodingIndex = 0;
		}

		[Theory]
		[InlineData("Tue, 1 Jul 2025 10:00:00 +0900", 1, 0)]
		[InlineData("Tue, 1 Jul 2025 10:00:00 -0500", 15, 0)]
		[InlineData("1 Jul 25 10:00 +0530 (IST)", 4, 30)]
		public void GetLocalDateTime_ConvertsTheZoneToLocalTime(string date, int utcHour, int utcMinute)
		{
			// The zone offset is taken out to reach UTC, then the local offset added: 10:00 at
			// +0900 is 01:00 UTC, at -0500 15:00. The third row, with a two-digit year, no seconds
			// and a trailing comment, gives 10:00 at +0530 as 04:30.
			Assert.Equal(new DateTime(2025, 7, 1, utcHour, utcMinute, 0) + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), AppCommon.GetLocalDateTime(date));
		}

		[Theory]
		[InlineData("text/plain; charset=us-ascii", 2, "2-text-plain.txt")]
		[InlineData("text/html; charset=utf-8", 1, "1-HTML.htm")]
		[InlineData("", 3, "3-file.txt")]
		public void GetFileNameFromContentType_NamesAnUnnamedPart(string contentType, int number, string expected)
		{
			// The number leads the name; text/html gives "HTML.htm", another type its type and
			// subtype joined by '-' with ".txt", and an empty type "file.txt".
			Assert.Equal(expected, AppCommon.GetFileNameFromContentType(contentType, number));
		}
	}
}

/*
 * Checks Telsano's helpers only by what they return or leave behind. Text and byte conversions are
 * compared with known values. File calls run in a scratch folder that the constructor creates and
 * Dispose removes. The WinForms helpers show real forms and drive them. Dialog-based calls run
 * with Replies answering the dialog, and fileName fills it in and presses its buttons like a user.
 * Failure cases sit next to the success cases, so each call's way of reporting failure (false,
 * null, an empty string or an exception) is pinned.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Telsano.ComponentExtension;
using Telsano.ExEncoding;
using Telsano.IO;
using Telsano.Text;
using Telsano.Utility;
using Xunit;

namespace Tests
{
	// Telsano's self-contained calls: AwBase64, AwFileDialog, AwFileProcessing and the small utilities.
	public class LibraryTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without hyphens, so every test instance gets its own
		/// folder.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));

		public LibraryTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Theory]
		[InlineData("a", "YQ==")]
		[InlineData("ab", "YWI=")]
		[InlineData("abc", "YWJj")]
		[InlineData("héllo wörld", "aMOpbGxvIHfDtnJsZA==")]
		public void Base64RoundTrip(string text, string encoded)
		{
			// "a", "ab" and "abc" are 1, 2 and 3 bytes, giving two "=", one "=" and no padding;
			// the accented case shows the encoding argument is used, since é and ö are two bytes
			// each in UTF-8.
			var b64 = new AwBase64();
			bool error;
			Assert.Equal(encoded, b64.EncodeFromString(text, Encoding.UTF8));
			Assert.Equal(text, b64.DecodeToSting(encoded, Encoding.UTF8, out error));
			Assert.False(error);

			// Every byte value, in lines as a body carries them.
			byte[] all = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
			// 256 bytes make 86 groups of four characters, 344 in all, with "==" at the end
			// because 256 is 85 × 3 + 1.
			string body = b64.EncodeFromBytes(all);
			Assert.Equal(Convert.ToBase64String(all), body);
			// The body is split after character 76 and each line ends in CR LF, so decoding must
			// skip line breaks and still give back all 256 bytes.
			Assert.Equal(all, b64.DecodeToBytes(body.Substring(0, 76) + "\r\n" + body.Substring(76) + "\r\n", out error));
			Assert.False(error);
		}

		/// <summary>
		/// In each case error is set, while the quads that can be read still decode, so a caller
		/// gets partial data together with the flag.
		/// </summary>
		[Theory]
		[InlineData("SGV*bG8=", "lo")]		// a character outside the alphabet drops its quad
		[InlineData("SGVsbG8", "Hel")]		// length not a multiple of 4
		[InlineData("SG=s", "")]			// padding before data
		public void Base64FlagsBadInput(string src, string decoded)
		{
			bool error;
			Assert.Equal(decoded, Encoding.ASCII.GetString(new AwBase64().DecodeToBytes(src, out error)));
			Assert.True(error);
		}

		/// <summary>
		/// Width is 10. Word wrap breaks after the last space that fits, so "hello " stays on the
		/// first line; without it the break falls at exactly 10 characters, and a word longer than
		/// the width is cut there too. deleteNewLine joins existing lines before wrapping, so "one"
		/// runs into "li". Lines that already fit, like "abcdefghij\nxyz\n", are left unchanged.
		/// </summary>
		[Theory]
		[InlineData("hello world foo", true, false, "hello \r\nworld foo")]
		[InlineData("hello world foo", false, false, "hello worl\r\nd foo")]
		[InlineData("abcdefghijklmnopqrstuvwxyz", true, false, "abcdefghij\r\nklmnopqrst\r\nuvwxyz")]
		[InlineData("line one\nline two", false, false, "line one\nline two")]
		[InlineData("line one\nline two", false, true, "line oneli\r\nne two")]
		[InlineData("line one\r\nline two", false, true, "line oneli\r\nne two")]
		[InlineData("line one\nline two", true, true, "line one\r\nline two")]
		[InlineData("abcdefghij\nxyz\n", true, false, "abcdefghij\nxyz\n")]
		[InlineData("abc d", true, false, "abc d")]
		public void TextAdjust(string src, bool wordWrap, bool deleteNewLine, string expected)
		{
			Assert.Equal(expected, new AwTextAdjust().GetAdjustedText(src, 10, wordWrap, deleteNewLine));
		}

		[Fact]
		public void TextAdjustNewLineCharAndWordMaxLength()
		{
			var adjust = new AwTextAdjust();
			adjust.NewLineChar = NewLineCharType.LF;
			adjust.WordMaxLength = 3;
			// "bbbbbbb" is longer than a word may be, so it is split at the line's end.
			Assert.Equal("aaaa b\nbbbbbb\n cc", adjust.GetAdjustedText("aaaa bbbbbbb cc", 6, true, false));

			// Widths count bytes in the default encoding.
			adjust.NewLineChar = NewLineCharType.CR;
			// The width equals three of these characters, so each line holds three; for example
			// the width is 9 where each character takes 3 bytes.
			int width = 3 * Encoding.Default.GetByteCount("あ");
			Assert.Equal("あいう\rえおか\rき", adjust.GetAdjustedText("あいうえおかき", width, true, false));
		}

		[Fact]
		public void FileProcessing()
		{
			string a = Path.Combine(_dir, "a.txt"), b = Path.Combine(_dir, "b.bin"), c = Path.Combine(_dir, "c.txt");
			string missing = Path.Combine(_dir, "none"), noDir = Path.Combine(_dir, "nodir", "x");

			// Each disallowed character, tab included, becomes "_"; the leading space becomes "_"
			// as well, while the trailing space is dropped.
			Assert.Equal("_.a_b_c_d_e_f_g_h_i_j_k_l_m", AwFileProcessing.ConvertToAllowedFileName(" .a\\b/c:d,e;f*g?h\"i<j>k|l\tm "));

			Assert.True(AwFileProcessing.WriteText(a, Encoding.UTF8, "héllo"));
			Assert.Equal("héllo", AwFileProcessing.ReadText(a, Encoding.UTF8));
			// "héllo" is 6 bytes in UTF-8, because é takes two.
			Assert.Equal(6 + 3, AwFileProcessing.GetSize(a));	// with the UTF-8 preamble
			Assert.Equal(File.GetLastWriteTime(a), AwFileProcessing.GetLastWriteTime(a));
			Assert.True(AwFileProcessing.WriteBytes(b, new byte[] { 1, 2, 3 }));
			Assert.Equal(new byte[] { 1, 2, 3 }, AwFileProcessing.ReadBytes(b));

			// A taken name gets the first free "(n)".
			File.WriteAllText(Path.Combine(_dir, "a(1).txt"), "");
			// Here a.txt and a(1).txt are both taken, so the path becomes a(2).txt.
			Assert.True(AwFileProcessing.WriteText(AwFileProcessing.ConvertToUniquePath(a), Encoding.ASCII, "2"));
			Assert.Equal("2", File.ReadAllText(Path.Combine(_dir, "a(2).txt")));
			// c.txt does not exist yet, so the path comes back unchanged.
			Assert.True(AwFileProcessing.WriteText(AwFileProcessing.ConvertToUniquePath(c), Encoding.ASCII, "c"));
			Assert.Equal("c", File.ReadAllText(c));

			Assert.True(AwFileProcessing.Copy(a, c));	// overwrites
			Assert.Equal("héllo", File.ReadAllText(c));
			// Move will not overwrite, so it returns false and leaves c in place.
			Assert.False(AwFileProcessing.Move(c, b));	// the target exists
			Assert.True(File.Exists(c));
			Assert.True(AwFileProcessing.Move(c, Path.Combine(_dir, "d.txt")));
			Assert.False(File.Exists(c));
			Assert.True(AwFileProcessing.Delete(b));
			Assert.False(File.Exists(b));

			// Failures
			Assert.False(AwFileProcessing.Copy(missing, c));
			Assert.False(AwFileProcessing.Copy(a, noDir));
			Assert.False(AwFileProcessing.Move(missing, c));
			Assert.False(AwFileProcessing.Delete(missing));
			// Reads that fail return an empty string or null rather than throwing.
			Assert.Equal("", AwFileProcessing.ReadText(missing, Encoding.UTF8));
			Assert.Null(AwFileProcessing.ReadBytes(missing));
			Assert.False(AwFileProcessing.WriteBytes(noDir, new byte[] { 1 }));
			// WriteText and GetSize let the exception out, unlike WriteBytes, which returns false.
			Assert.Throws<DirectoryNotFoundException>(() => AwFileProcessing.WriteText(noDir, Encoding.UTF8, "x"));
			Assert.Throws<FileNotFoundException>(() => AwFileProcessing.GetSize(missing));
		}

		[Fact]
		public void HashOfFileBytesAndText()
		{
			string path = Path.Combine(_dir, "h.txt");
			File.WriteAllText(path, "abc");
			// The SHA-1 in lowercase hex, all 40 digits: the part cache files carry these names.
			const string abc = "a9993e364706816aba3e25717850c26c9cd0d89d";
			Assert.Equal(abc, AwHash.GetHashString("abc", Encoding.ASCII));
			Assert.Equal(abc, AwHash.GetHashString(Encoding.ASCII.GetBytes("abc")));
			Assert.Equal(abc, AwHash.GetFileHashString(path));
			Assert.NotEqual(abc, AwHash.GetHashString("abd", Encoding.ASCII));
			// A missing file and a null input both give an empty string rather than an exception.
			Assert.Equal("", AwHash.GetFileHashString(Path.Combine(_dir, "none")));
			Assert.Equal("", AwHash.GetHashString(null));
			Assert.Equal("", AwHash.GetHashString(null, Encoding.ASCII));
		}

		[Fact]
		public void CryptogramRoundTrip()
		{
			byte[] key = Encoding.ASCII.GetBytes("k3y-8byt");
			byte[] plain = Encoding.UTF8.GetBytes("password ひみつ");
			byte[] cipher = AwCryptogram.Encrypt(plain, key);
			// Only the first plain.Length bytes are compared, because the cipher can be longer
			// than the plain text.
			Assert.NotEqual(plain, cipher.Take(plain.Length).ToArray());
			// The cipher length is always a whole number of 8-byte blocks, while the plain text
			// here is 18 bytes.
			Assert.Equal(0, cipher.Length % 8);
			Assert.Equal(plain, AwCryptogram.Decrypt(cipher, key));
		}

		[Fact]
		public void ArrayConvertGrowsAndCuts()
		{
			// Growing pads with the element type's default value, cutting keeps the leading
			// elements, and a null source gives an array of defaults of the requested length.
			Assert.Equal(new[] { 1, 2, 0 }, AwArrayConvert.ConvertArrayLength(new[] { 1, 2 }, 3));
			Assert.Equal(new[] { 1 }, AwArrayConvert.ConvertArrayLength(new[] { 1, 2 }, 1));
			Assert.Equal(new string[] { "a", null }, AwArrayConvert.ConvertArrayLength(new[] { "a" }, 2));
			Assert.Equal(new object[] { "x" }, AwArrayConvert.ConvertArrayLength(new object[] { "x", 2 }, 1));
			Assert.Equal(new string[2], AwArrayConvert.ConvertArrayLength((string[])null, 2));
		}

		[Fact]
		public void BoolCount()
		{
			var count = new AwBoolCount();
			count.AddValue(true);
			count.AddValue(false);
			count.AddValue(true);
			Assert.Equal(2, count.TrueCount);
			Assert.Equal(1, count.FalseCount);
			count.Reset();
			Assert.Equal(0, count.TrueCount + count.FalseCount);
		}

		[Fact]
		public void FormUtility()
		{
			using (var main = new Form { IsMdiContainer = true })
			using (var owner = new Form())
			{
				main.Show();
				var edit1 = new Form { Name = "Edit", Tag = 1, MdiParent = main };
				var edit2 = new Form { Name = "Edit", Tag = 2, MdiParent = main };
				var view = new Form { Name = "View", MdiParent = main };
				edit1.Show(); edit2.Show(); view.Show();
				// Children are matched by Name; the optional third argument must also match Tag,
				// so 2 picks only edit2.
				Assert.Equal(2, AwFormUtility.GetTargetMdiChildrenCount(main, "Edit"));
				Assert.Equal(new[] { edit1, edit2 }, AwFormUtility.GetTargetMdiChildren(main, "Edit").OrderBy(f => f.Tag));
				Assert.Equal(1, AwFormUtility.GetTargetMdiChildrenCount(main, "Edit", 2));
				Assert.Same(edit2, AwFormUtility.GetTargetMdiChildren(main, "Edit", 2).Single());
				// No match gives null, not an empty array.
				Assert.Null(AwFormUtility.GetTargetMdiChildren(main, "None"));

				// A child that refuses to close makes the result false.
				bool refuse = true;
				view.FormClosing += (s, e) => e.Cancel = refuse;
				// The call returns false and the refusing child stays open; edit1 and edit2 did
				// close, because view is the only child left.
				Assert.False(AwFormUtility.CloseMdiChildren(main));
				Assert.Same(view, main.MdiChildren.Single());
				refuse = false;
				Assert.True(AwFormUtility.CloseMdiChildren(main));

				owner.Show();
				var addr1 = new Form { Name = "Addr", Tag = "x" };
				var addr2 = new Form { Name = "Addr" };
				// Show(owner) makes both of them owned forms of owner, which is where these calls
				// search.
				addr1.Show(owner); addr2.Show(owner);
				Assert.Equal(2, AwFormUtility.GetTargetOwnedFormsCount(owner, "Addr"));
				Assert.Equal(2, AwFormUtility.GetTargetOwnedForms(owner, "Addr").Length);
				Assert.Equal(1, AwFormUtility.GetTargetOwnedFormsCount(owner, "Addr", "x"));
				Assert.Same(addr1, AwFormUtility.GetTargetOwnedForms(owner, "Addr", "x").Single());
				// No form has Tag "y", so the result is null.
				Assert.Null(AwFormUtility.GetTargetOwnedForms(owner, "Addr", "y"));
				Assert.True(AwFormUtility.CloseOwnedForms(owner));
				Assert.Empty(owner.OwnedForms);

				// Xvfb has no window manager to minimize a shown window.
				using (var minimized = new Form { WindowState = FormWindowState.Minimized })
				{
					// The form is never shown; the call changes its WindowState from Minimized to
					// Normal.
					AwFormUtility.ActivateWithStateNormal(minimized);
					Assert.Equal(FormWindowState.Normal, minimized.WindowState);
				}
			}
		}

		[Fact]
		public void SplashShowsAtLeastOneSecond()
		{
			var form = new Form { Text = "Splash" };
			var splash = new AwSplash();
			DateTime start = DateTime.Now;
			splash.BeginSplash(form);
			// The splash is shown and later disposed while this thread pumps no messages, so both
			// steps are polled with a 5-second limit.
			Assert.True(SpinWait.SpinUntil(() => form.Visible, 5000));
			splash.EndSplash();
			Assert.True(SpinWait.SpinUntil(() => form.IsDisposed, 5000));
			// EndSplash came right after the form appeared, yet at least one second passed before
			// it was disposed.
			Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(1));
		}

		private static ListView sortList()
		{
			var list = new ListView { View = View.Details };
			list.Columns.Add("Name");
			list.Columns.Add("Number");
			list.Columns.Add("Date");
			list.Items.Add(new ListViewItem(new[] { "b", "100", "2024/1/3" }));
			list.Items.Add(new ListViewItem(new[] { "A", "9", "2024/1/10" }));
			list.Items.Add(new ListViewItem(new[] { "c", "10", "2023/12/31" }));
			var form = new Form();
			form.Controls.Add(list);
			form.Show();
			return list;
		}

		private static string order(ListView list)
		{
			return string.Join(" ", list.Items.Cast<ListViewItem>().Select(i => i.Text));
		}

		[Theory]
		[InlineData(AwListViewColumnType.Object, 0, "A b c")]
		[InlineData(AwListViewColumnType.String, 0, "A b c")]
		[InlineData(AwListViewColumnType.Numeric, 1, "A c b")]		// as text: c b A
		[InlineData(AwListViewColumnType.DateTime, 2, "c b A")]	// as text: c A b
		public void ListViewSortToggles(AwListViewColumnType type, int column, string ascending)
		{
			ListView list = sortList();
			var sort = new AwListViewSort(list, AwListViewSortType.Toggle);
			sort.Sort(column, type);
			Assert.Equal(ascending, order(list));
			Assert.Equal(SortOrder.Ascending, sort.SortOrder);
			sort.Sort(column, type);
			Assert.Equal(string.Join(" ", ascending.Split(' ').Reverse()), order(list));
			Assert.Equal(SortOrder.Descending, sort.SortOrder);
			sort.Sort(column, type);
			Assert.Equal(ascending, order(list));
		}

		[Fact]
		public void ListViewSortFixedOrdersAndNewColumn()
		{
			ListView list = sortList();
			var sort = new AwListViewSort(list, AwListViewSortType.Descending);
			// With a fixed Descending or Ascending type, repeated sorts on the same column keep
			// the same order instead of flipping.
			sort.Sort(1, AwListViewColumnType.Numeric);
			sort.Sort(1, AwListViewColumnType.Numeric);
			Assert.Equal("b c A", order(list));
			sort.SortType = AwListViewSortType.Ascending;
			sort.Sort(1, AwListViewColumnType.Numeric);
			sort.Sort(1, AwListViewColumnType.Numeric);
			Assert.Equal("A c b", order(list));

			// Toggling starts a newly clicked column ascending.
			sort.SortType = AwListViewSortType.Toggle;
			sort.Sort(0);
			Assert.Equal("A b c", order(list));
			Assert.Equal(0, sort.ColumnIndex);
		}

		// Answers Mono's file dialog as its user would: types the name ("": the offered one;
		// null: Cancel) and presses the accept button.
		private static Action<Form> fileName(string name)
		{
			return dialog =>
			{
				if (name == null)
				{
					((Button)dialog.CancelButton).PerformClick();
					return;
				}
				// The file name box is taken to be the only ComboBox whose style is DropDown;
				// Single throws if there is none or more than one.
				if (name != "")
					dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = name;
				((Button)dialog.AcceptButton).PerformClick();
			};
		}

		[Fact]
		public void FileDialogsChosenAndCancelled()
		{
			File.WriteAllText(Path.Combine(_dir, "a.vcf"), "");
			File.WriteAllText(Path.Combine(_dir, "b.vcf"), "");

			// Each call runs with its dialog answered; the dialog carries the caller's title.
			T answered<T>(string title, string name, Func<T> call)
			{
				using (Replies replies = new Replies(fileName(name)))
				{
					T result = call();
					// Exactly one dialog came up, and it carried the given title.
					Assert.Equal(new[] { title }, replies.Captions);
					return result;
				}
			}

			Assert.Equal(Path.Combine(_dir, "a.vcf"), answered("Open", "a.vcf", () => AwFileDialog.GetOpenFileName("Open", _dir, "")));
			// Cancel gives an empty string from the single-file call, but null from the multi-file
			// call.
			Assert.Equal("", answered("Open", null, () => AwFileDialog.GetOpenFileName("Open", _dir, "")));

			// The names are typed quoted and separated by a space; full paths come back, so they
			// are compared by file name.
			Assert.Equal(new[] { "a.vcf", "b.vcf" }, answered("Import", "\"a.vcf\" \"b.vcf\"", () => AwFileDialog.GetOpenFileNames("Import", _dir, "vCard files (*.vcf)|*.vcf")).Select(Path.GetFileName).OrderBy(n => n));
			Assert.Null(answered("Import", null, () => AwFileDialog.GetOpenFileNames("Import", _dir, "vCard files (*.vcf)|*.vcf")));

			// The name given by the caller is offered as is.
			Assert.Equal(Path.Combine(_dir, "new.txt"), answered("Save", "", () => AwFileDialog.GetSaveFileName("Save", "", Path.Combine(_dir, "new.txt"), "")));
			// A cancelled save also gives an empty string.
			Assert.Equal("", answered("Save", null, () => AwFileDialog.GetSaveFileName("Save", _dir, "new.txt", "")));
		}
	}
}

/*
 * Sends real mail with AwSmtp and reads it back with AwPop from local test servers; ports, user
 * and password come from environment variables or the defaults in Env. SendAndReceive empties the
 * mailbox, builds a message with a Japanese subject and a binary attachment, and sends it with one
 * authentication mechanism. It then polls until the message arrives, checks that it decodes
 * unchanged, and shows that a deletion is kept only after a proper close. The failure tests use
 * wrong passwords, an empty server name and Peer, a scripted one-connection server, to pin how
 * each call reports an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Telsano.Mail;

namespace Tests
{
	// AwSmtp and AwPop against the Postfix and Dovecot that tests/run.sh starts on loopback (tests/servers/).
	public class MailServerTests
	{
		/// <summary>
		/// The default is used only when the variable is unset; a variable set to an empty string
		/// is returned as is.
		/// </summary>
		static string Env(string name, string value) { return Environment.GetEnvironmentVariable(name) ?? value; }
		static readonly string User = Env("TEST_MAIL_USER", "tester"), Pass = Env("TEST_MAIL_PASS", "secret");
		const string Address = "tester@solvoza.test";

		static AwSmtp Smtp(bool ssl, string password)
		{
			// int.Parse throws if a port variable is not a number.
			return new AwSmtp { Server = "localhost", Port = int.Parse(ssl ? Env("TEST_SMTPS_PORT", "10465") : Env("TEST_SMTP_PORT", "10025")),
				SmtpOverSsl = ssl, Auth = true, UserId = User, Password = password, Timeout = 10000 };
		}

		static AwPop Pop(bool ssl, bool apop, string password)
		{
			return new AwPop { Server = "localhost", Port = int.Parse(ssl ? Env("TEST_POP3S_PORT", "10995") : Env("TEST_POP3_PORT", "10110")),
				PopOverSsl = ssl, Apop = apop, UserId = User, Password = password, Timeout = 10000 };
		}

		// A peer on loopback that sends replies[0], then reads a line before each next reply, and
		// closes after the last one (an empty one closes without an answer).
		static int Peer(params string[] replies)
		{
			// Port 0 lets the system pick a free port; LocalEndpoint, read after Start, gives the
			// port actually bound.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() => {
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					for (int i = 0; i < replies.Length; i++)
					{
						// The first reply is a greeting sent before the client says anything; each
						// later reply waits for one line from the client.
						if (0 < i)
							reader.ReadLine();
						byte[] reply = Encoding.ASCII.GetBytes(replies[i]);
						stream.Write(reply, 0, reply.Length);
					}
				}
				// Only one client is accepted, then listening stops.
				listener.Stop();
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		// A new session for each look: a POP3 session sees the box as it was at login.
		static AwPop Login(bool ssl, bool apop)
		{
			var pop = Pop(ssl, apop, Pass);
			Assert.True(pop.Connect());
			return pop;
		}

		[Theory]
		[InlineData("HELO", false, false, false)]
		[InlineData("PLAIN", false, false, false)]
		[InlineData("LOGIN", false, true, false)]
		[InlineData("CRAM-MD5", false, false, true)]
		[InlineData("LOGIN", true, true, true)]
		public void SendAndReceive(string mechanism, bool smtpSsl, bool apop, bool popSsl)
		{
			var pop = Login(popSsl, apop);
			// Messages left by earlier runs are deleted, highest number first, so the count below
			// sees only this message.
			for (int i = pop.GetMessageCount(); 0 < i; i--)
				pop.DeleteMessage(i);
			Assert.True(pop.Close());

			string file = Path.Combine(Path.GetTempPath(), "attached.bin");
			var data = new byte[300];
			for (int i = 0; i < data.Length; i++)
				data[i] = (byte)i;
			File.WriteAllBytes(file, data);
			var w = new AwMessageWrite(Encoding.UTF8, AwHeaderEncodingType.B, AwHeaderEncodingType.RFC2231, AwContentTransferEncodingType.Base64);
			w.Header.From = "Tester <" + Address + ">";
			w.Header.To = Address;
			w.Header.Subject = "テスト " + mechanism;
			w.Body.DisplayText = "本文\r\n2行目";
			w.Body.AddPartMessage(file, AwContentTransferEncodingType.Base64);
			File.Delete(file);

			var smtp = Smtp(smtpSsl, Pass);
			// The HELO case turns authentication off; every other case sets exactly one mechanism
			// flag.
			smtp.Auth = mechanism != "HELO";
			smtp.AuthPlain = mechanism == "PLAIN";
			smtp.AuthLogin = mechanism == "LOGIN";
			smtp.AuthCramMd5 = mechanism == "CRAM-MD5";
			Assert.True(smtp.Connect());
			Assert.True(smtp.SendMessage(w.GetMessage()));
			Assert.True(smtp.Close());

			// Delivery runs on its own after the server took the message.
			for (int i = 0; (pop = Login(popSsl, apop)).GetMessageCount() == 0 && i < 50; i++)
			{
				pop.Close();
				Thread.Sleep(200);
			}
			Assert.Equal(1, pop.GetMessageCount());
			Assert.StartsWith("1 ", pop.GetMessageList()[0]);
			Assert.Single(pop.GetMessageUniqueIdList());
			Assert.Contains("Subject: ", pop.ReceiveMessageHeader(1));
			string text = pop.ReceiveMessage(1);
			// The raw bytes equal the ASCII encoding of the text, so the encoded message is plain
			// ASCII even with a Japanese subject and body.
			Assert.Equal(Encoding.ASCII.GetBytes(text), pop.ReceiveMessageBytes(1));

			var r = new AwMessageRead(text);
			Assert.Equal("テスト " + mechanism, r.Header.Subject);
			Assert.Contains(Address, r.Header.From);
			Assert.Equal("本文\r\n2行目", r.Body.DisplayText);
			// The attachment is the second part, carrying its file name and the original 300
			// bytes.
			Assert.Equal("attached.bin", r.Body.PartMessages[1].Header.Filename);
			Assert.Equal(data, r.Body.PartMessages[1].Body.BinaryValue);

			// Without QUIT the deletion is not kept; with it, it is.
			pop.DeleteMessage(1);
			pop.ForciblyClose();
			pop = Login(popSsl, apop);
			Assert.Equal(1, pop.GetMessageCount());
			pop.DeleteMessage(1);
			Assert.True(pop.Close());
			pop = Login(popSsl, apop);
			Assert.Equal(0, pop.GetMessageCount());
			pop.Close();
		}

		[Fact]
		public void WrongPasswordOrNoServerFailsConnect()
		{
			var smtp = Smtp(false, "wrong");
			smtp.AuthPlain = true;
			Assert.False(smtp.Connect());
			// The failed session is closed before the same object is reused with an empty server
			// name.
			smtp.ForciblyClose();
			smtp.Server = "";
			Assert.False(smtp.Connect());

			foreach (bool apop in new[] { false, true })
			{
				var pop = Pop(false, apop, "wrong");
				Assert.False(pop.Connect());
				pop.ForciblyClose();
			}
			var none = Pop(false, false, Pass);
			none.Server = "";
			Assert.False(none.Connect());

			// CRAM-MD5 offered, then refused: no answer to a challenge is made up
			var refused = new AwSmtp { Server = "localhost", Port = Peer("220 peer\r\n", "250-peer\r\n250-AUTH CRAM-MD5\r\n250 OK\r\n", "504 5.5.4 Refused\r\n", "221 Bye\r\n"),
				Auth = true, AuthCramMd5 = true, UserId = User, Password = Pass, Timeout = 10000 };
			Assert.False(refused.Connect());
		}

		[Fact]
		public void PopFailsAtOnceOnErrorReplyOrClosedConnection()
		{
			// Dovecot has no message 99: its one-line error ends each read
			var pop = Login(false, false);
			var watch = Stopwatch.StartNew();
			Assert.Equal("", pop.ReceiveMessage(99));
			Assert.Null(pop.ReceiveMessageBytes(99));
			Assert.Equal("", pop.ReceiveMessageHeader(99));
			// All three reads return well within the timeout, so the error line ended each read
			// instead of a wait.
			Assert.True(watch.ElapsedMilliseconds < pop.Timeout);
			// The session still works after the errors.
			Assert.True(0 <= pop.GetMessageCount());
			Assert.True(pop.Close());

			// The server closes the connection instead of ending its reply
			var calls = new Func<AwPop, bool>[] { p => p.GetMessageCount() == -1, p => p.GetMessageList() == null,
				p => p.ReceiveMessage(1) == "", p => p.ReceiveMessageBytes(1) == null };
			// partial[i] is the last thing the peer sends before closing; the first three replies
			// are used up by Connect's greeting and login. The count gets nothing, the list gets
			// an unfinished listing, and the message reads get a header that is never ended.
			string[] partial = { "", "+OK 1 message\r\n1 120\r\n", "+OK\r\nSubject: x\r\n", "+OK\r\nSubject: x\r\n" };
			for (int i = 0; i < calls.Length; i++)
			{
				var closing = new AwPop { Server = "localhost", Port = Peer("+OK ready\r\n", "+OK\r\n", "+OK\r\n", partial[i]), UserId = User, Password = Pass, Timeout = 10000 };
				Assert.True(closing.Connect());
				Func<AwPop, bool> call = calls[i];
				// The 5-second wait is half the 10-second Timeout, so the test fails if the call
				// waits for the timeout instead of noticing the closed connection.
				Task<bool> failed = Task.Run(() => call(closing));
				Assert.True(failed.Wait(5000));
				Assert.True(failed.Result);
				closing.ForciblyClose();
			}
		}
	}
}

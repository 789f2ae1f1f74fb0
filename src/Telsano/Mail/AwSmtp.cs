/*
 * Implements a blocking SMTP client over TCP, optionally wrapped in TLS, that connects, optionally
 * authenticates and then sends one parsed mail message at a time. Connect must succeed before
 * SendMessage, since both move bytes only through the shared _stream and _tc. Every command goes
 * out through sendMessageText, and every reply is collected by receiveResponseText, which returns
 * an empty string on any failure. Callers check only the leading reply code. A failed check sets
 * the result to false but does not stop the command sequence. Close sends QUIT before closing the
 * socket, while ForciblyClose skips QUIT and discards the socket at once.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Telsano.Mail
{
    /// <summary>
    /// SMTP mailing
    /// </summary>
    public class AwSmtp
    {
        #region Field
        /// <summary>
        /// Credentials default to empty strings and are read only by the CRAM-MD5, LOGIN and PLAIN
        /// branches of Connect.
        /// </summary>
        string _password = "";
        int _port = 25;
        string _server = "";
        /// <summary>
        /// Milliseconds; it is copied into the socket's send and receive timeouts only inside
        /// Connect, so changing it later does not affect an open connection.
        /// </summary>
        int _timeout = 60000;
        string _userId = "";
        #endregion
        #region Property
        /// <summary>
        /// If is true authorization confirmed. 
        /// </summary>
        public bool Auth
        {
            get { return _auth; }
            set { _auth = value; }
        }
        /// <summary>
        /// When false, Connect greets with HELO and skips authentication. When true, it greets with
        /// EHLO and requires a 235 reply, so at least one mechanism flag must be set and its
        /// mechanism advertised, or Connect fails.
        /// </summary>
        bool _auth = false;
        /// <summary>
        /// If is true authorization confirmed and trying CRAM MD5 authentication mechanism when another. 
        /// </summary>
        public bool AuthCramMd5
        {
            get { return _authCramMd5; }
            set { _authCramMd5 = value; }
        }
        /// <summary>
        /// The mechanisms are tried in the fixed order CRAM-MD5, LOGIN, PLAIN, and only the first
        /// one that is both enabled and advertised is used.
        /// </summary>
        bool _authCramMd5 = false;
        /// <summary>
        /// If is true authorization confirmed and trying LOGIN authentication mechanism when another. 
        /// </summary>
        public bool AuthLogin
        {
            get { return _authLogin; }
            set { _authLogin = value; }
        }
        bool _authLogin = false;
        /// <summary>
        /// If is true authorization confirmed and trying PLAIN authentication mechanism when another. 
        /// </summary>
        public bool AuthPlain
        {
            get { return _authPlain; }
            set { _authPlain = value; }
        }
        bool _authPlain = false;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
        public bool SmtpOverSsl
        {
            get { return _smtpOverSsl; }
            set { _smtpOverSsl = value; }
        }
        /// <summary>
        /// When true, TLS starts right after the TCP connect through SslStream, and the server
        /// certificate is checked against the Server name.
        /// </summary>
        bool _smtpOverSsl = false;
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        #endregion

        /// <summary>
        /// Ends every command, and receiveResponseText reads until the received text ends with it.
        /// </summary>
        const string CRLF = "\r\n";

        /// <summary>
        /// Holds either the raw network stream or the SslStream wrapping it. When it is null,
        /// sending returns false and receiving returns an empty string.
        /// </summary>
        Stream _stream = null;
        TcpClient _tc = null;

        /// <summary>
        /// Builds the CRAM-MD5 answer as an HMAC-MD5 of the decoded challenge, keyed with the ASCII
        /// password, then Base64-encodes the user id, a space and the lowercase hex digest.
        /// </summary>
        private string getCramMd5Response(string challenge)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] b_challenge = Convert.FromBase64String(challenge);
            string challengeString = Encoding.ASCII.GetString(b_challenge);

            byte[] b_password = Encoding.ASCII.GetBytes(_password);
            byte[] k_ipad = new byte[64];
            byte[] k_opad = new byte[64];

            for (int i = 0; i < 64; i++)
            {
                k_ipad[i] = 0x36;
                k_opad[i] = 0x5c;
            }

            // Password bytes are XORed into the start of both 64-byte pads, so positions past the
            // password's length keep the plain pad value.
            for (int i = 0; i < b_password.Length; i++)
            {
                k_ipad[i] = (byte)(k_ipad[i] ^ b_password[i]);
                k_opad[i] = (byte)(k_opad[i] ^ b_password[i]);
            }

            byte[] temp1 = new byte[k_ipad.Length + b_challenge.Length];
            Array.Copy(k_ipad, 0, temp1, 0, k_ipad.Length);
            Array.Copy(b_challenge, 0, temp1, k_ipad.Length, b_challenge.Length);

            // The inner hash covers the inner pad followed by the raw challenge bytes.
            byte[] hash1 = md5.ComputeHash(temp1);

            byte[] temp2 = new byte[k_opad.Length + hash1.Length];
            Array.Copy(k_opad, 0, temp2, 0, k_opad.Length);
            Array.Copy(hash1, 0, temp2, k_opad.Length, hash1.Length);

            // The outer hash covers the outer pad followed by the 16-byte inner hash, which gives
            // the final 16-byte digest.
            byte[] hash2 = md5.ComputeHash(temp2);

            string hash = "";
            string tempstring;

            for (int i = 0; i < hash2.Length; i++)
            {
                // Each byte becomes two lowercase hex digits; for example 0x0A gives "A", is
                // padded to "0A" and ends as "0a", so the digest is 32 characters long.
                tempstring = hash2[i].ToString("X").PadLeft(2, '0').ToLower();
                hash += tempstring;
            }

            string challengeResponse = _userId + " " + hash;

            return Convert.ToBase64String(Encoding.ASCII.GetBytes(challengeResponse));
        }

        /// <summary>
        /// Reads one complete SMTP reply, single-line or multi-line, as ASCII text. It returns an
        /// empty string when the peer closes the connection, on a read timeout, or on any other
        /// exception, and callers then fail their reply-code check.
        /// </summary>
        private string receiveResponseText()
        {
            if (_stream == null)
            {
                return "";
            }

            string responseString = "";
            Byte[] data = new Byte[1024];

            Encoding encode = Encoding.ASCII;

            try
            {
                int bytes = 0;

                do
                {
                    // Lets a Windows Forms message loop keep running while this thread waits on
                    // the blocking read.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);

                    // Blocks for up to the receive timeout set in Connect; a timeout throws, and
                    // the catch block below turns it into an empty result.
                    bytes = _stream.Read(data, 0, data.Length);
                    if (bytes == 0)
                    {
                        return "";
                    }
                    responseString = responseString + encode.GetString(data, 0, bytes);

                } while (!responseString.EndsWith(CRLF));

                string responseCode = responseString.Substring(0, 3);

                // A space after the three-digit code marks the last line of a reply, while a '-'
                // means more lines follow.
                if (responseString.Substring(3, 1) != "-")
                {
                    return responseString;
                }

                // Multi-line response: read until CRLF + code + space
                while (responseString.IndexOf(CRLF + responseCode + " ", 0) == -1)
                {
                    // Reads further lines until one begins with the code and a space; for example,
                    // with "250-host" received, the loop continues until "\r\n250 " appears.
                    do
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);

                        bytes = _stream.Read(data, 0, data.Length);
                        if (bytes == 0)
                        {
                            return "";
                        }

                        responseString = responseString + encode.GetString(data, 0, bytes);

                    } while (!responseString.EndsWith(CRLF));
                }
            }
            catch
            {
                // Also covers a reply shorter than four characters, where Substring throws.
                responseString = "";
            }

            return responseString;
        }
        /// <summary>
        /// Disconnect the connection SMTP to. 
        /// </summary>
        public bool Close()
        {
            // Returns false when closing the socket throws, for example when _tc is null because
            // Connect never ran. The QUIT reply is never read.
            bool result = true;
            //COMMAND 
            //接続を終了する。(QUIT)
            sendCommandText("QUIT" + CRLF);

            try
            {
                _tc.Close();
            }
            catch
            {
                result = false;
            }
            finally
            {
                _stream = null;
                _tc = null;
            }
            // Forces a collection so the released socket and stream are finalized before the
            // method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return result;
        }
        /// <summary>
        /// Make a connection with SMTP server. 
        /// </summary>
        public bool Connect()
        {
            // Opens the connection, checks the 220 greeting, sends HELO or EHLO and, when Auth is
            // set, authenticates. Any failure closes the connection, so a false result leaves no
            // open socket.
            bool result = true;

            // With no server name, no socket is created and nothing needs closing.
            if (_server == "")
            {
                return false;
            }

            _tc = new TcpClient();
            _tc.ReceiveTimeout = _timeout;
            _tc.SendTimeout = _timeout;
            // One MiB, the same size as the chunks written by sendMessageText.
            _tc.SendBufferSize = 1048576;

            try
            {
                if (_smtpOverSsl)
                {
                    _tc.Connect(_server, _port);
                    SslStream sslStream = new SslStream(_tc.GetStream());
                    // Throws if the TLS handshake or certificate check fails, which the catch
                    // below turns into a false result.
                    sslStream.AuthenticateAsClient(_server);
                    _stream = sslStream;
                }
                else
                {
                    _tc.Connect(_server, _port);
                    _stream = _tc.GetStream();
                }
            }
            catch
            {
                // Close also tries to send QUIT; if _stream was never set, that send simply
                // returns false.
                Close();
                return false;
            }

            //RESPONSE CHECK 
            if (!receiveResponseText().StartsWith("220"))
            {
                // A wrong greeting still lets HELO or EHLO go out; only the final result reflects
                // the failure.
                result = false;
            }

            if (!_auth)
            {
                //COMMAND
                //SMTP接続の確立を開始する。（HELO）
                sendCommandText("HELO " + _server + CRLF);
                
                if (!receiveResponseText().StartsWith("250"))
                {
                    result = false;
                }
            }
            else
            {
                //COMMAND 
                //SMTP接続の確立を開始する。拡張SMTPの場合(EHLO)
                sendCommandText("EHLO " + _server + CRLF);

                // An EHLO reply is normally multi-line, and receiveResponseText returns all of its
                // lines together in one string.
                string response = receiveResponseText();

                if (!response.StartsWith("250"))
                {
                    result = false;
                }
                //応答文にAUTHに関する記述が含まれる場合
                // The AUTH line may also be the last one, "250 AUTH ...".
                string authString = "(?i)250[- ]AUTH\\s.+?\\r\\n";
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(authString);
                // Keeps only the first AUTH line up to its CRLF. When no such line exists, temp is
                // empty and every mechanism lookup below fails.
                string temp = reg.Match(response).ToString();
                bool comp = false;

                if (!comp)
                {
                    if (_authCramMd5)
                    {
                        // The match is case-sensitive on the extracted line, even though the regex
                        // itself ignores case.
                        if (0 <= temp.IndexOf("CRAM-MD5"))
                        {
                            //COMMAND 
                            //メールボックスへのログインを開始する。(AUTH CRAM-MD5) 
                            sendCommandText("AUTH CRAM-MD5" + CRLF);

                            //RESPONSE CHECK 
                            response = receiveResponseText();

                            // Only a 334 reply carries a challenge to answer.
                            if (!response.StartsWith("334"))
                            {
                                result = false;
                            }
                            else
                            {
                                // The text after "334 " is passed on as the Base64 challenge.
                                sendCommandText(getCramMd5Response(response.Substring(4)) + CRLF);
                            }

                            // Set even when the 334 check failed, so neither LOGIN nor PLAIN is
                            // tried as a fallback.
                            comp = true;
                        }
                    }

                    if (!comp && _authLogin)
                    {
                        if (0 <= temp.IndexOf("LOGIN"))
                        {
                            sendCommandText("AUTH LOGIN" + CRLF);

                            if (!receiveResponseText().StartsWith("334"))
                            {
                                result = false;
                            }

                            // The user id is sent even if the previous reply was not 334.
                            sendCommandText(System.Convert.ToBase64String(Encoding.ASCII.GetBytes(_userId)) + CRLF);

                            if (!receiveResponseText().StartsWith("334"))
                            {
                                result = false;
                            }
                            // The reply to the password is read by the 235 check after this block.
                            sendCommandText(System.Convert.ToBase64String(Encoding.ASCII.GetBytes(_password)) + CRLF);

                            comp = true;
                        }
                    }

                    if (!comp && _authPlain)
                    {
                        if (0 <= temp.IndexOf("PLAIN"))
                        {

                            byte[] userIdBytes = Encoding.ASCII.GetBytes(_userId);
                            byte[] passwordBytes = Encoding.ASCII.GetBytes(_password);

                            // The buffer holds a zero byte, the user id, another zero byte and the
                            // password; for example, user "ab" and password "xyz" give 7 bytes:
                            // 0,'a','b',0,'x','y','z'.
                            byte[] sendBuffer = new byte[userIdBytes.Length + passwordBytes.Length + 2];

                            sendBuffer[0] = 0;

                            Array.Copy(userIdBytes, 0, sendBuffer, 1, userIdBytes.Length);

                            sendBuffer[userIdBytes.Length + 1] = 0;

                            Array.Copy(passwordBytes, 0, sendBuffer, userIdBytes.Length + 2, passwordBytes.Length);
                            // PLAIN sends its credentials inside the AUTH command itself, and the
                            // server's reply is read by the 235 check below.
                            sendCommandText("AUTH PLAIN " + System.Convert.ToBase64String(sendBuffer) + CRLF);

                            comp = true;
                        }
                    }
                }

                // No 235 is awaited after a failure, or when no mechanism was tried and nothing
                // was sent.
                if (!result || !comp || !receiveResponseText().StartsWith("235"))
                {
                    result = false;
                }
            }

            // Closing on any failure means callers never need to clean up after a false return.
            if (!result)
            {
                // Sends QUIT and closes the connection.
                Close();
            }

            return result;
        }
        /// <summary>
        /// The connection is stopped compulsorily. 
        /// </summary>
        public void ForciblyClose()
        {
            // Unlike Close, this sends no QUIT and silently ignores failures, including a null
            // _tc.
            try
            {
                _tc.Close();
            }
            catch
            {
            }
            finally
            {
                _stream = null;
                _tc = null;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        private bool sendCommandText(string command)
        {
            // Commands are always encoded as ASCII, whatever encoding is used for the message
            // body.
            return sendMessageText(command, System.Text.Encoding.ASCII);
        }
        /// <overloads>
        /// Sends mail message to SMTP server. 
        /// </overloads>
        /// <summary>
        /// Sends mail message to SMTP server. note that 
        /// This method uses System.Text.Encoding.ASCII to be used when converting mail message to bytes . 
        /// </summary>
        /// <param name="message">
        /// Mail message to be sent 
        /// </param>
        public bool SendMessage(string message)
        {
            // Non-ASCII characters in the message are replaced during ASCII encoding, so pass an
            // encoding to the other overload when they matter.
            return SendMessage(message, System.Text.Encoding.ASCII);
        }
        /// <summary>
        /// Sends mail message to SMTP server. 
        /// </summary>
        /// <param name="message">
        /// Mail message to be sent 
        /// </param>
        /// <param name="enc">
        /// A System.Text.Encoding used by sending the mail message 
        /// </param>
        public bool SendMessage(string message, System.Text.Encoding enc)
        {
            //A Check whether a message is empty is done. 
            if (message == "")
            {
                // Returns false before any command is sent, so the session stays usable.
                return false;
            }
            bool result = true;

            // Header fields and body are taken from AwMessageRead, which parses the message using
            // enc.
            AwMessageRead mifm = new AwMessageRead(message, enc);

            //It takes the mailing address. 
            string from = mifm.Header.From;
            string toAll = mifm.Header.To;
            string ccAll = mifm.Header.Cc;
            string bccAll = mifm.Header.Bcc;

            //His e-mail address is taken out. 
            string mailAddressString = @"[\w.-]+@([\w.-]+\.)+\w+";
            // Picks out bare addresses from header values, so display names and angle brackets are
            // dropped; a header listing three addresses yields three matches.
            System.Text.RegularExpressions.Regex mailAddressRegex
                = new System.Text.RegularExpressions.Regex(mailAddressString);

            // Only the first From address is used. If none matches, Value is empty and the command
            // becomes "MAIL FROM:<>".
            System.Text.RegularExpressions.Match fromAdr
                = mailAddressRegex.Match(from);
            System.Text.RegularExpressions.MatchCollection toAdr
                = mailAddressRegex.Matches(toAll);
            System.Text.RegularExpressions.MatchCollection ccAdr
                = mailAddressRegex.Matches(ccAll);
            System.Text.RegularExpressions.MatchCollection bccAdr
                = mailAddressRegex.Matches(bccAll);

            //The dispatch message is generated. 
            string[] headerStrs = mifm.Header.Fields;
            // Returns before MAIL FROM, so nothing has been sent to the server.
            if (headerStrs == null)
            {
                return false;
            }
            string headerMessage = "";
            for (int i = 0; i < headerStrs.Length; i++)
            {
                // Bcc header lines are left out of the transmitted headers, but their addresses
                // still receive RCPT TO commands below.
                if (!headerStrs[i].ToLower().StartsWith("bcc:"))
                {
                    headerMessage = headerMessage + headerStrs[i] + CRLF;
                }
            }

            string bodyMessage = mifm.Body.BodyText;

            // The body is cut at the first line that holds only a dot, because such a line would
            // end DATA early; for example "Hi\r\n.\r\nrest" becomes "Hi".
            int posStart = bodyMessage.IndexOf("\r\n.\r\n");
            if (0 <= posStart)
            {
                bodyMessage = bodyMessage.Substring(0, posStart);
            }
            else if (bodyMessage.EndsWith("\r\n."))
            {
                // A body ending in "\r\n." loses all trailing dots, then trailing LF and CR
                // characters, so "Hi\r\n." becomes "Hi" before the terminator is appended.
                bodyMessage = bodyMessage.TrimEnd('.').TrimEnd('\n').TrimEnd('\r');
            }

            // The empty line produced by the extra CRLF separates the headers from the body.
            string sendMessage = headerMessage + CRLF + bodyMessage;

            try
            {
                //Fundamental command MAIL FROM 
                sendCommandText("MAIL FROM:<" + fromAdr.Value + ">" + CRLF);

                //Response check 
                if (!receiveResponseText().StartsWith("250"))
                {
                    // One rejected step does not stop the sequence; recipients, DATA and the
                    // message are still sent and only the result records the failure.
                    result = false;
                }

                //Fundamental command RCPT TO 
                for (int i = 0; i < toAdr.Count; i++)
                {
                    // Recipients are sent in To, Cc, Bcc order, one RCPT TO per address, and each
                    // must be answered with 250.
                    sendCommandText("RCPT TO:<" + toAdr[i].Value + ">" + CRLF);

                    if (!receiveResponseText().StartsWith("250"))
                    {
                        result = false;
                    }
                }

                for (int i = 0; i < ccAdr.Count; i++)
                {
                    sendCommandText("RCPT TO:<" + ccAdr[i].Value + ">" + CRLF);

                    if (!receiveResponseText().StartsWith("250"))
                    {
                        result = false;
                    }
                }

                for (int i = 0; i < bccAdr.Count; i++)
                {
                    sendCommandText("RCPT TO:<" + bccAdr[i].Value + ">" + CRLF);

                    if (!receiveResponseText().StartsWith("250"))
                    {
                        result = false;
                    }
                }

                //Fundamental command DATA 
                sendCommandText("DATA" + CRLF);

                //Response check 
                if (!receiveResponseText().StartsWith("354"))
                {
                    // The message text is sent even when DATA was not answered with 354.
                    result = false;
                }
                //Message sending 
                sendMessageText(sendMessage + CRLF + "." + CRLF, enc);

                //Response check 
                if (!receiveResponseText().StartsWith("250"))
                {
                    // The 250 here is the server's acceptance of the whole message after the final
                    // "." line.
                    result = false;
                }

            }
            catch
            {
                // Exceptions from regex use or string handling inside the sequence end it with
                // false, without closing the connection.
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Writes text in pieces of up to 1,048,576 characters, each encoded separately with enc.
        /// It returns false if there is no stream or if any write throws.
        /// </summary>
        private bool sendMessageText(string text, System.Text.Encoding enc)
        {
            bool result = true;

            if (_stream == null)
            {
                return false;
            }

            //Bytes are sent of one block to the server. 
            int writeUnitLen = 1048576;

            try
            {
                // For example, 2,500,000 characters go out as pieces of 1,048,576, 1,048,576 and
                // 402,848 characters; an empty string writes nothing and returns true.
                for (int i = 0; i < text.Length; i += writeUnitLen)
                {
                    //Buffer length
                    int length = writeUnitLen;
                    if (text.Length - i < writeUnitLen)
                    {
                        length = text.Length - i;
                    }
                    // The split is by characters, not bytes, so with a multi-byte encoding a
                    // single piece can encode to more than 1,048,576 bytes.
                    byte[] sendBytes = enc.GetBytes(text.Substring(i, length));

                    _stream.Write(sendBytes, 0, sendBytes.Length);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}

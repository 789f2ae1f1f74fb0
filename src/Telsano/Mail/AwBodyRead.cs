/*
 * Decodes one MIME body from its raw text and header values into either a list of parsed
 * sub-messages or decoded bytes and readable text. The constructors pull charset, filename and
 * boundary out of the header values, choose a text encoding, and then run analyze. All the work
 * happens at construction time; the properties only expose the results. A body with a boundary is
 * split into parts that are each parsed as an AwMessageRead, and the first part without a filename
 * supplies the display text. Otherwise the transfer encoding is undone, and the text is kept for
 * display unless the body is an attachment.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Telsano.ExEncoding;
using Telsano.Utility;

namespace Telsano.Mail {
    /// <summary>
    /// Class for message body reader
    /// </summary>
    public class AwBodyRead {
        /// <summary>
        /// CRLF
        /// </summary>
        private const string CRLF = "\r\n";

        /// <summary>
        /// Binary value of target
        /// </summary>
        byte[] _binaryValue = null;

        /// <summary>
        /// Body text of target
        /// </summary>
        string _bodyText = "";

        /// <summary>
        /// Boundary
        /// </summary>
        string _boundary = "";

        /// <summary>
        /// Character encoding of target
        /// </summary>
        Encoding _charsetEnc = Encoding.ASCII;

        /// <summary>
        /// Content transfer encoding
        /// </summary>
        string _content_Transfer_Encoding = "";

        /// <summary>
        /// Content type
        /// </summary>
        string _content_Type = "";

        /// <summary>
        /// Default character encoding of target
        /// </summary>
        Encoding _defaultCharsetEnc = Encoding.ASCII;

        /// <summary>
        /// Display text of target
        /// </summary>
        string _displayText = "";

        /// <summary>
        /// File name of target
        /// </summary>
        string _filename = "";

        /// <summary>
        /// Part massages
        /// </summary>
        AwMessageRead[] _partMessages = null;

        /// <summary>
        /// Part massages' text
        /// </summary>
        string[] _partMessagesText = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bodyText">Body text of target</param>
        /// <param name="content_Type">Content type</param>
        /// <param name="content_Transfer_Encoding">Content transfer encoding</param>
        /// <param name="content_Disposition">Content disposition</param>
        public AwBodyRead(string bodyText, string content_Type, string content_Transfer_Encoding, string content_Disposition) {
            _bodyText = bodyText;
            _content_Type = content_Type;
            _content_Transfer_Encoding = content_Transfer_Encoding;
            // This overload always falls back to ASCII when the charset is absent or unknown.
            _defaultCharsetEnc = Encoding.ASCII;

            string charset = AwMessageProcessing.GetParameterValue(_content_Type, "charset");
            _filename = AwMessageProcessing.GetParameterValue(content_Disposition, "filename");
            _boundary = AwMessageProcessing.GetParameterValue(_content_Type, "boundary");

            // An empty charset value means none was given. Encoding.GetEncoding throws for a name
            // it does not know, and the catch then falls back to the default.
            if (charset != "") {
                try {
                    _charsetEnc = Encoding.GetEncoding(charset);
                } catch {
                    _charsetEnc = _defaultCharsetEnc;
                }
            } else {
                _charsetEnc = _defaultCharsetEnc;
            }

            // All parsing happens here, so the fields are final once the constructor returns.
            analyze();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bodyText">Body text of target</param>
        /// <param name="content_Type">Content type</param>
        /// <param name="content_Transfer_Encoding">Content transfer encoding</param>
        /// <param name="content_Disposition">Content disposition</param>
        /// <param name="defaultCharsetEnc">Default character encoding</param>
        public AwBodyRead(string bodyText, string content_Type, string content_Transfer_Encoding, string content_Disposition, Encoding defaultCharsetEnc) {
            _bodyText = bodyText;
            _content_Type = content_Type;
            _content_Transfer_Encoding = content_Transfer_Encoding;
            // The caller's default is used as the fallback for this body and, in multipart bodies,
            // for every nested part.
            _defaultCharsetEnc = defaultCharsetEnc;

            string charset = AwMessageProcessing.GetParameterValue(_content_Type, "charset");
            _filename = AwMessageProcessing.GetParameterValue(content_Disposition, "filename");
            _boundary = AwMessageProcessing.GetParameterValue(_content_Type, "boundary");

            if (charset != "") {
                try {
                    _charsetEnc = Encoding.GetEncoding(charset);
                } catch {
                    _charsetEnc = defaultCharsetEnc;
                }
            } else {
                _charsetEnc = defaultCharsetEnc;
            }

            analyze();
        }

        /// <summary>
        /// Analyze
        /// </summary>
        private void analyze() {
            // An empty body leaves every result at its initial value: no bytes, empty display text
            // and null part arrays.
            if (_bodyText == "") {
                return;
            }

            string srcText = _bodyText;
            // With no boundary parameter the text is exactly "--", which selects the single-part
            // branch below.
            string boundaryText = "--" + _boundary;

            // Multi part content
            if (boundaryText != @"--") {
                // Create boundary string
                string escapedBoundaryText = AwRegex.ConvertToEscapedRegexText(boundaryText);

                // Boundary string's regular expression
                Regex regex = new Regex(CRLF + escapedBoundaryText + CRLF);

                // Parts start just after the first delimiter line and its CRLF. They end before
                // the CRLF of the closing delimiter, which is the boundary followed by "--".
                int startOffset = srcText.IndexOf(boundaryText) + boundaryText.Length + CRLF.Length;
                int offsetLength = srcText.IndexOf(CRLF + boundaryText + "--") - startOffset;

                // Parts are parsed only when the closing delimiter lies after the start; otherwise
                // the body gets no parts and no display text. For the body --b CRLF A CRLF --b
                // CRLF B CRLF --b--, startOffset is 5 and the closing delimiter is at 14. The 9
                // characters between them split into "A" and "B".
                if (0 <= startOffset && 0 < offsetLength) {
                    string targetText = srcText.Substring(startOffset, offsetLength);
                    // The split pattern needs a CRLF on both sides of the delimiter, so a
                    // delimiter line followed by other text on the same line does not split.
                    _partMessagesText = regex.Split(targetText);

                    int recordLength = _partMessagesText.Length;
                    bool firstPlainTextDetected = false;

                    _partMessages = new AwMessageRead[recordLength];

                    for (int i = 0; i < recordLength; i++) {
                        // Each part is parsed with the default encoding given to this body, not
                        // with this body's charset.
                        _partMessages[i] = new AwMessageRead(_partMessagesText[i], _defaultCharsetEnc);

                        // Substitute the part message display text for this header display text, if first plain text detected
                        if ((!firstPlainTextDetected) && (_partMessages[i].Header.Filename == "")) {
                            // Only the first part without a filename sets the display text, so
                            // later text parts are parsed but not shown. If every part has a
                            // filename, the display text stays empty.
                            _displayText = _partMessages[i].Body.DisplayText;
                            firstPlainTextDetected = true;
                        }
                    }
                }
            } else {
                // A line holding only a period marks the end of the text, and everything from the
                // CRLF before it is dropped.
                int foundCRLFPeriodCRLFLocation = srcText.IndexOf("\r\n.\r\n");

                if (0 <= foundCRLFPeriodCRLFLocation) {
                    srcText = srcText.Substring(0, foundCRLFPeriodCRLFLocation);
                } else if (srcText.EndsWith("\r\n.")) {
                    // When the text ends in CRLF and a period with no CRLF after it, the trailing
                    // periods, LFs and CRs are trimmed. TrimEnd removes every repeat of each
                    // character, not just one.
                    srcText = srcText.TrimEnd('.').TrimEnd('\n').TrimEnd('\r');
                }

                // Convert to single dot start if not base64
                if (_content_Transfer_Encoding.ToLower() != "base64") {
                    // Dot handling is skipped for base64, whose alphabet has no period.
                    srcText = AwMessageProcessing.ConvertToSingleDotStart(srcText);
                }

                // Attachment part
                if (_filename != "") {
                    try {
                        // The transfer encoding is compared in lower case, so the header value
                        // matches regardless of case. Any other value, including empty, keeps the
                        // text as it is and only converts it to bytes with the charset.
                        switch (_content_Transfer_Encoding.ToLower()) {
                            case "base64":
                                // Convert.FromBase64String ignores whitespace, so the line breaks
                                // inside the text need no removal. Malformed input throws and is
                                // caught below.
                                _binaryValue = Convert.FromBase64String(srcText);
                                // Attachments keep bytes only and have no display text.
                                _displayText = "";
                                break;
                            case "quoted-printable":
                                _binaryValue = new AwQuotedPrintable().DecodeToBytes(srcText);
                                _displayText = "";
                                break;
                            default:
                                _binaryValue = _charsetEnc.GetBytes(srcText);
                                _displayText = "";
                                break;
                        }
                    } catch {
                        // A decoding failure in an attachment leaves no bytes at all.
                        _binaryValue = null;
                        _displayText = "";
                    }
                // Plain text part
                } else {
                    try {
                        switch (_content_Transfer_Encoding.ToLower()) {
                            case "base64":
                                _binaryValue = Convert.FromBase64String(srcText);
                                // Text parts decode the bytes into display text with the chosen
                                // charset.
                                _displayText = _charsetEnc.GetString(_binaryValue);
                                break;
                            case "quoted-printable":
                                _binaryValue = new AwQuotedPrintable().DecodeToBytes(srcText);
                                _displayText = _charsetEnc.GetString(_binaryValue);
                                break;
                            default:
                                _binaryValue = _charsetEnc.GetBytes(srcText);
                                _displayText = _charsetEnc.GetString(_binaryValue);
                                break;
                        }
                    } catch {
                        _binaryValue = null;
                        // On failure the display text falls back to the undecoded text, while
                        // BinaryValue is null.
                        _displayText = srcText;
                    }

                    // Convert HTML to normal text
                    if (_content_Type.ToLower().StartsWith("text/html")) {
                        // HTML conversion runs after decoding and also on the fallback text. The
                        // check looks only at the start of the content type, so any parameters
                        // after it do not matter.
                        _displayText = AwMessageProcessing.ConvertHtmlToNormalText(_displayText);
                    }
                }

                // Single-part bodies expose no part texts, and PartMessages also stays null on
                // this path.
                _partMessagesText = null;
            }
        }

        /// <summary>
        /// Binary value of target
        /// </summary>
        public byte[] BinaryValue {
            get {
                return _binaryValue;
            }
        }

        /// <summary>
        /// Body text of target
        /// </summary>
        public string BodyText {
            get {
                return _bodyText;
            }
        }

        /// <summary>
        /// Display text of target
        /// </summary>
        public string DisplayText {
            get {
                return _displayText;
            }
        }

        /// <summary>
        /// Part massages
        /// </summary>
        public AwMessageRead[] PartMessages {
            get {
                // Null for single-part bodies and for multipart bodies whose closing delimiter was
                // not found after the first.
                return _partMessages;
            }
        }

        /// <summary>
        /// Part massages' text
        /// </summary>
        public string[] PartMessagesText {
            get {
                // Holds the raw text of each part in the same order as PartMessages.
                return _partMessagesText;
            }
        }
    }
}

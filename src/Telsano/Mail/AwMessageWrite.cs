/*
 * Builds a complete mail message as one string from a header object and a body object, which the
 * caller fills through the Header and Body properties before calling GetMessage. The constructor
 * fixes the charset, the header and parameter encoding types and the transfer encoding, and passes
 * the same settings to the body writer. GetMessage writes each header field that is not empty,
 * then picks a single text/plain layout or a multipart/mixed layout depending on whether the body
 * has part messages. It then appends the body, which is either the delimited parts or the display
 * text converted to the charset. A blank line separates the header from the body.
 */
using System;
using System.Text;

namespace Telsano.Mail
{
    /// <summary>
    /// Mail message write class
    /// </summary>
    public class AwMessageWrite
    {
        /// <summary>
        /// Every header line, boundary line and part ends with this pair, and one extra pair after
        /// the header block forms the blank line that mail parsers use to find where the body
        /// starts.
        /// </summary>
        private const string CRLF = "\r\n";

        /// <summary>
        /// Created by each constructor and never replaced, so the Header property always returns
        /// this same instance.
        /// </summary>
        private AwHeaderWrite _header;
        /// <summary>
        /// Built with the same charset and encoding types as the message, so anything it produces
        /// matches the Content-Type written by GetMessage.
        /// </summary>
        private AwBodyWrite _body;

        private System.Text.Encoding _charsetEnc = Encoding.ASCII;
        private AwHeaderEncodingType _fieldEncodingType = AwHeaderEncodingType.B;
        private AwHeaderEncodingType _parameterEncodingType = AwHeaderEncodingType.RFC2231;
        private AwContentTransferEncodingType _contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
        /// <summary>
        /// The header token for _contentTransferEncodingType. Only the parameterised constructor
        /// maps the enum to this string; GetMessage switches on the string, not the enum.
        /// </summary>
        private string _contentTransferEncoding = "7bit";

        // Constructor

        public AwMessageWrite()
        {
            _charsetEnc = Encoding.ASCII;
            _fieldEncodingType = AwHeaderEncodingType.B;
            _parameterEncodingType = AwHeaderEncodingType.RFC2231;
            _contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
            _contentTransferEncoding = "7bit";
            _header = new AwHeaderWrite();
            // The body writer is created last, so it receives the settings assigned above.
            _body = new AwBodyWrite(_charsetEnc, _fieldEncodingType, _parameterEncodingType, _contentTransferEncodingType);
        }

        /// <summary>
        /// Starts from the same defaults as the parameterless constructor, then overwrites every
        /// setting with the arguments given.
        /// </summary>
        public AwMessageWrite(Encoding charsetEnc, AwHeaderEncodingType fieldEncodingType, AwHeaderEncodingType parameterEncodingType, AwContentTransferEncodingType contentTransferEncodingType)
        {
            // Set default value
            _charsetEnc = Encoding.ASCII;
            _fieldEncodingType = AwHeaderEncodingType.B;
            _parameterEncodingType = AwHeaderEncodingType.RFC2231;
            _contentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
            _contentTransferEncoding = "7bit";

            _charsetEnc = charsetEnc;
            _fieldEncodingType = fieldEncodingType;
            _parameterEncodingType = parameterEncodingType;
            _contentTransferEncodingType = contentTransferEncodingType;

            // Maps the enum to its header token; for example, Base64 gives "base64". An enum value
            // with no case here leaves the "7bit" set a few lines above.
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

            _header = new AwHeaderWrite();
            // Created after the fields are assigned, so the body writer gets the caller's settings
            // rather than the defaults.
            _body = new AwBodyWrite(_charsetEnc, _fieldEncodingType, _parameterEncodingType, _contentTransferEncodingType);
        }

        // Method

        /// <summary>
        /// Get message with properties
        /// </summary>
        /// <returns></returns>
        public string GetMessage()
        {
            // Boundary
            // (The string is used when the message has some attachment files)
            string boundary = System.Guid.NewGuid().ToString();

            string tmpStr;

            // Make header string
            StringBuilder headerStrBuilder = new StringBuilder();

            // Each optional field is written only when its value is not the empty string, and the
            // order of these checks is the order of the lines in the output.
            if (_header.Date != "")
            {
                headerStrBuilder.Append("Date: " + _header.Date + CRLF);
            }
            if (_header.Subject != "")
            {
                // The field name is passed together with the value, so the folded and encoded
                // result is already a complete header line.
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedField("Subject: " + _header.Subject, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append(tmpStr + CRLF);
            }
            if (_header.From != "")
            {
                // Address fields are treated differently: only the value is encoded and folded,
                // and the field name is added in front of it.
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.From, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append("From: " + tmpStr + CRLF);
            }
            if (_header.Sender != "")
            {
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.Sender, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append("Sender: " + tmpStr + CRLF);
            }
            if (_header.To != "")
            {
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.To, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append("To: " + tmpStr + CRLF);
            }
            if (_header.Cc != "")
            {
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.Cc, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append("Cc: " + tmpStr + CRLF);
            }
            if (_header.Bcc != "")
            {
                tmpStr = AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.Bcc, _charsetEnc, _fieldEncodingType);
                headerStrBuilder.Append("Bcc: " + tmpStr + CRLF);
            }
            if (_header.Reply_To != "")
            {
                headerStrBuilder.Append("Reply-To: " + AwMessageProcessing.ConvertToFoldedEncodedAddressFieldValue(_header.Reply_To, _charsetEnc, _fieldEncodingType) + CRLF);
            }
            if (_header.Message_Id != "")
            {
                // Message-Id, In-Reply-To and References are written exactly as given, with no
                // encoding or folding.
                headerStrBuilder.Append("Message-Id: " + _header.Message_Id + CRLF);
            }
            if (_header.In_Reply_To != "")
            {
                headerStrBuilder.Append("In-Reply-To: " + _header.In_Reply_To + CRLF);
            }
            if (_header.References != "")
            {
                headerStrBuilder.Append("References: " + _header.References + CRLF);
            }
            headerStrBuilder.Append("MIME-Version: 1.0\r\n");
            // A null part list means a single text part; for example, with the default ASCII
            // encoding the header reads charset="us-ascii" and Content-Transfer-Encoding: 7bit.
            // Otherwise only a multipart Content-Type line is written, and each part carries its
            // own headers.
            if (_body.PartMessages == null)
            {
                // Output when no content  exists
                headerStrBuilder.Append("Content-Type: text/plain; charset=\"" + _charsetEnc.WebName + "\"\r\n");
                headerStrBuilder.Append("Content-Transfer-Encoding: " + _contentTransferEncoding + CRLF);
            }
            else
            {
                // Output when content exists
                headerStrBuilder.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n");
            }
            // Extra fields are written verbatim after the built-in ones, one per line.
            if (_header.AdditionalFields != null)
            {
                string field;
                string value;
                for (int i = 0; i < _header.AdditionalFields.Length; i++)
                {
                    field = _header.AdditionalFields[i];
                    headerStrBuilder.Append(field + CRLF);
                    // The field name is compared in lower case. A Content-Type extra field with a
                    // boundary parameter replaces the GUID for the delimiter lines built below,
                    // but not in the Content-Type line already written above.
                    if (AwMessageProcessing.GetFieldName(field).ToLower() == "content-type")
                    {
                        value = AwMessageProcessing.GetParameterValue(field, "boundary");
                        // An empty result means no boundary parameter was found, so the GUID
                        // stays.
                        if (value != "")
                        {
                            boundary = value;
                        }
                    }
                }
            }

            // Make body string
            StringBuilder bodyStrBuilder = new StringBuilder();

            // When message has attachement file.
            if (_body.PartMessages != null)
            {
                // For boundary "b" and two parts, the body is the preamble, "--b", part one,
                // "--b", part two, then the closing "--b--".
                bodyStrBuilder.Append("This is a multi-part message in MIME format.\r\n\r\n");
                for (int i = 0; i < _body.PartMessages.Length; i++)
                {
                    bodyStrBuilder.Append("--" + boundary + CRLF);
                    bodyStrBuilder.Append(_body.PartMessages[i] + CRLF);
                }
                bodyStrBuilder.Append("--" + boundary + "--\r\n");
            }
            else
            {
                // Make part message from body text
                // (It is unicode string, so we have to convert it)

                System.Text.Encoding srcEnc;
                System.Text.Encoding dstEnc;

                // The body text is turned into UTF-16 bytes, which hold every character, and then
                // converted to the target charset.
                srcEnc = System.Text.Encoding.Unicode;
                // Encoding.Convert applies this encoding's fallback to any character it cannot
                // represent.
                dstEnc = _charsetEnc;

                // Get byte type of body
                byte[] srcBytes = srcEnc.GetBytes(_body.DisplayText);

                // Convert encoding type
                byte[] dstBytes = Encoding.Convert(srcEnc, dstEnc, srcBytes);

                string tmpStr2;

                // Only "quoted-printable" and "base64" re-encode the bytes; "7bit", "8bit" and
                // "binary" fall to the default case, which decodes the bytes back into text with
                // the target charset.
                switch (_contentTransferEncoding)
                {
                    case "quoted-printable":
                        // The converted bytes are decoded to text again, and the charset is passed
                        // so the encoder produces bytes in that charset before escaping them.
                        tmpStr2 = new ExEncoding.AwQuotedPrintable().EncodeFromString(dstEnc.GetString(dstBytes), dstEnc);
                        break;
                    case "base64":
                        // Works directly on the converted bytes, so no second decode is needed.
                        tmpStr2 = AwMessageProcessing.ConvertBinaryToFoldedBase64Text(dstBytes);
                        break;
                    default:
                        tmpStr2 = dstEnc.GetString(dstBytes);
                        break;
                }
                // Prevent mixing with other boundary when '.' is contained at first offset of line.
                tmpStr2 = AwMessageProcessing.ConvertToDoubleDotStart(tmpStr2);

                // Add to mail body
                bodyStrBuilder.Append(tmpStr2);
            }

            // Concat mail header and body and return it.
            return headerStrBuilder.ToString() + CRLF + bodyStrBuilder.ToString();
        }

        // Property
        public AwHeaderWrite Header
        {
            // Callers set the header fields through this instance before calling GetMessage.
            get
            {
                return _header;
            }
        }

        public AwBodyWrite Body
        {
            // Returns the writer built in the constructor. Its PartMessages decides the message
            // layout, and its DisplayText is used only when PartMessages is null.
            get
            {
                return _body;
            }
        }

    }
}

using System;
using System.IO;
using System.Text;

namespace Telsano.ExEncoding {
    /// <summary>
    /// Class for quoted-printable (RFC 2045)
    /// </summary>
    public class AwQuotedPrintable {
        /// <summary>
        /// Encoded line length limit (with the '=' of a soft line break)
        /// </summary>
        private const int LINE_MAX = 76;

        /// <summary>
        /// Decoding to byte array
        /// </summary>
        /// <param name="text">Source text</param>
        /// <returns>Decoded target</returns>
        public byte[] DecodeToBytes(string text) {
            MemoryStream ms = new MemoryStream();

            for (int i = 0; i < text.Length; i++) {
                char c = text[i];

                if (c == '=') {
                    // Soft line break
                    if (i + 2 < text.Length && text[i + 1] == '\r' && text[i + 2] == '\n') {
                        i += 2;
                        continue;
                    }
                    if (i + 1 < text.Length && text[i + 1] == '\n') {
                        i += 1;
                        continue;
                    }
                    // Encoded octet
                    int value;
                    if (i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out value)) {
                        ms.WriteByte((byte)value);
                        i += 2;
                        continue;
                    }
                }
                ms.WriteByte((byte)c);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Encoding from string
        /// </summary>
        /// <param name="text">Source text</param>
        /// <param name="enc">Encoding of the bytes to be encoded</param>
        /// <returns>Encoded target</returns>
        public string EncodeFromString(string text, Encoding enc) {
            return EncodeFromBytes(enc.GetBytes(text));
        }

        /// <summary>
        /// Encoding from byte array. A CR LF pair is a line break of the text; a lone CR or LF is
        /// encoded, so that the bytes come back the same.
        /// </summary>
        /// <param name="bytes">Source bytes</param>
        /// <returns>Encoded target</returns>
        internal string EncodeFromBytes(byte[] bytes) {
            StringBuilder sb = new StringBuilder();
            int lineLength = 0;

            for (int i = 0; i < bytes.Length; i++) {
                byte b = bytes[i];

                // Hard line break
                if (b == '\r' && i + 1 < bytes.Length && bytes[i + 1] == '\n') {
                    sb.Append("\r\n");
                    lineLength = 0;
                    i++;
                    continue;
                }

                // Spaces are encoded at a line end, where transports may drop them.
                bool lineEnd = (i + 1 == bytes.Length) || (bytes[i + 1] == '\r' && i + 2 < bytes.Length && bytes[i + 2] == '\n');
                string token = getToken(b, lineLength, lineEnd);

                // Soft line break
                if (LINE_MAX - 1 < lineLength + token.Length) {
                    sb.Append("=\r\n");
                    lineLength = 0;
                    token = getToken(b, lineLength, lineEnd);
                }
                sb.Append(token);
                lineLength += token.Length;
            }
            return sb.ToString();
        }

        /// <summary>
        /// One byte as it is written. A '.' at a line start is encoded, so SMTP's dot
        /// handling never touches it.
        /// </summary>
        private string getToken(byte b, int lineLength, bool lineEnd) {
            if ((33 <= b && b <= 126 && b != '=' && !(b == '.' && lineLength == 0)) || ((b == ' ' || b == '\t') && !lineEnd)) {
                return ((char)b).ToString();
            }
            return "=" + b.ToString("X2");
        }
    }
}

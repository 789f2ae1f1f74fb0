/*
 * Converts between bytes and base64 text using the standard alphabet and '=' padding, with two
 * lookup tables that the constructor builds. _encChar maps each 6-bit value to its character, and
 * _decByte maps every byte value back to a 6-bit value, to PADDING or to NONE. Encoding packs each
 * 3 input bytes into 24 bits and emits four characters, padding the last group. Decoding strips
 * line breaks, reads the text four characters at a time, reverses the packing and checks every
 * character against the table. The string methods only convert between text and bytes with a
 * caller-supplied Encoding around the byte methods.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace Telsano.ExEncoding {
    /// <summary>
    /// Class for base64
    /// </summary>
    public class AwBase64 {
        /// <summary>
        /// No data
        /// </summary>
        private const byte NONE = 255;

        /// <summary>
        /// Padding
        /// </summary>
        private const byte PADDING = 254;

        /// <summary>
        /// Offset data for decoding
        /// </summary>
        private byte[] _decByte = new byte[256];

        /// <summary>
        /// Character data for encoding
        /// </summary>
        private char[] _encChar = new char[64];

        /// <summary>
        /// Constructor
        /// </summary>
        public AwBase64() {
            // Set -up data for encoding
            setupDataForEncode();

            // Set -up data for decoding
            setupDataForDecode();
        }

        /// <summary>
        /// Decoding to byte array
        /// </summary>
        /// <param name="srcText">Source text</param>
        /// <returns>Decoded target</returns>
        public byte[] DecodeToBytes(string srcText) {
            // This overload drops the error flag, so malformed input quietly yields whatever bytes
            // could be decoded.
            bool detectedError;
            return DecodeToBytes(srcText, out detectedError);
        }

        /// <summary>
        /// Decoding to byte array
        /// </summary>
        /// <param name="srcText">Source text</param>
        /// <param name="detectedError">If error detected then true</param>
        /// <returns>Decoded target</returns>
        public byte[] DecodeToBytes(string srcText, out bool detectedError) {
            // The flag starts false and is only ever set to true. Decoding carries on after an
            // error instead of stopping.
            detectedError = false;

            // Remove CRLF
            string workString = srcText;
            // Only CR and LF are removed from inside the text. Trim drops whitespace at the ends,
            // but spaces or tabs in the middle stay and make their group count as an error.
            workString = workString.Replace("\r", "").Replace("\n", "").Trim();

            // Convert to byte array with ASCII encoding
            byte[] srcBytes = Encoding.ASCII.GetBytes(workString);

            // offset walks the input in groups of four. The loop below stops while four or fewer
            // characters remain, so the final group, the only one allowed padding, is always left
            // for the tail branch. For 8 characters the loop decodes offset 0 only and leaves
            // offset 4.
            int offset = 0;
            // Decoded bytes collect in a memory stream, and its contents are returned at the end.
            MemoryStream ms = new MemoryStream();

            // In case of not remain
            for (; offset < srcBytes.Length - 4; offset += 4) {
                // Acquisition of encoded data
                int by = _decByte[srcBytes[offset]];
                int bb = _decByte[srcBytes[offset + 1]];
                int bc = _decByte[srcBytes[offset + 2]];
                int bd = _decByte[srcBytes[offset + 3]];

                // Error check
                if ((by < 64) && (bb < 64) && (bc < 64) && (bd < 64)) {
                    // Decode
                    int i = 0;
                    // Each of the four 6-bit values fills its slot of a 24-bit number: the first
                    // at bits 18 to 23, then 12, 6 and 0.
                    i += by << 18;
                    i += bb << 12;
                    i += bc << 6;
                    i += bd;

                    // Splitting the 24 bits into three bytes reverses the encoder. For "TWFu" the
                    // values 19, 22, 5 and 46 give 5071214, which splits into 77, 97 and 110.
                    int ia = (i >> 16) & 0xff;
                    int ib = (i >> 8) & 0xff;
                    int ic = i & 0xff;

                    // Add to strings
                    ms.WriteByte((byte)ia);
                    ms.WriteByte((byte)ib);
                    ms.WriteByte((byte)ic);
                } else {
                    // An invalid group writes nothing and only sets the flag, including a group
                    // that holds padding before the last group. Later groups still decode, so the
                    // output is shorter than the input implies.
                    detectedError = true;
                }
            }

            // In case of remain
            if (srcBytes.Length - offset == 4) {
                // Check padding
                if ((_decByte[srcBytes[offset + 2]] != PADDING) && (_decByte[srcBytes[offset + 3]] != PADDING)) {
                    // Acquisition of encoded data
                    int by = _decByte[srcBytes[offset]];
                    // With no padding in the last group, it decodes as a full group of three
                    // bytes.
                    int bb = _decByte[srcBytes[offset + 1]];
                    int bc = _decByte[srcBytes[offset + 2]];
                    int bd = _decByte[srcBytes[offset + 3]];

                    // Error check
                    if ((by < 64) && (bb < 64) && (bc < 64) && (bd < 64)) {
                        // Decode
                        int i = 0;
                        i += by << 18;
                        i += bb << 12;
                        i += bc << 6;
                        i += bd;

                        int ia = (i >> 16) & 0xff;
                        int ib = (i >> 8) & 0xff;
                        int ic = i & 0xff;

                        // Add to strings
                        ms.WriteByte((byte)ia);
                        ms.WriteByte((byte)ib);
                        ms.WriteByte((byte)ic);
                    } else {
                        // Reached when none of the four is padding but at least one is not a
                        // base64 character.
                        detectedError = true;
                    }
                } else if ((_decByte[srcBytes[offset + 2]] != PADDING) && (_decByte[srcBytes[offset + 3]] == PADDING)) {
                    // Acquisition of encoded data
                    int by = _decByte[srcBytes[offset]];
                    // With one '=' at the end, the three remaining characters carry 18 bits. The
                    // top 16 bits form two bytes and the low 2 bits are dropped.
                    int bb = _decByte[srcBytes[offset + 1]];
                    int bc = _decByte[srcBytes[offset + 2]];

                    // Error check
                    if ((by < 64) && (bb < 64) && (bc < 64)) {
                        // Decode
                        int i = 0;
                        i += by << 18;
                        i += bb << 12;
                        i += bc << 6;

                        // For "TWE=" the values 19, 22 and 4 give 5071104, which yields 77 and 97.
                        int ia = (i >> 16) & 0xff;
                        int ib = (i >> 8) & 0xff;

                        // Add to strings
                        ms.WriteByte((byte)ia);
                        ms.WriteByte((byte)ib);
                    } else {
                        detectedError = true;
                    }
                } else if ((_decByte[srcBytes[offset + 2]] == PADDING) && (_decByte[srcBytes[offset + 3]] == PADDING)) {
                    // Acquisition of encoded data
                    int by = _decByte[srcBytes[offset]];
                    // With two '=' at the end, the first two characters carry 12 bits, and their
                    // top 8 bits form one byte. For "TQ==" the values 19 and 16 give the byte 77.
                    int bb = _decByte[srcBytes[offset + 1]];

                    // Error check
                    if ((by < 64) && (bb < 64)) {
                        // Decode
                        int i = 0;
                        i += by << 18;
                        i += bb << 12;

                        int ia = (i >> 16) & 0xff;

                        // Add to strings
                        ms.WriteByte((byte)ia);
                    } else {
                        // Padding in either of the first two positions of the last group lands
                        // here, because PADDING is not below 64.
                        detectedError = true;
                    }
                } else {
                    // Reached when only the third character is padding and the fourth is not, a
                    // layout base64 does not allow.
                    detectedError = true;
                }
            } else if (srcBytes.Length != 0) {
                // A final group shorter than four characters sets the flag, and its characters are
                // not decoded; 6 characters in total, for example, leave 2. Empty input leaves the
                // flag false and returns an empty array.
                detectedError = true;
            }

            // The array holds every valid group even when detectedError is true.
            return ms.ToArray();
        }

        /// <summary>
        /// Decoding to string
        /// </summary>
        /// <param name="srcText">Source text</param>
        /// <param name="dstEncoding">Encoding of destination</param>
        /// <returns>Decoded target</returns>
        public string DecodeToSting(string srcText, Encoding dstEncoding) {
            // Drops the error flag, as the byte overload does.
            bool detectedError;
            return DecodeToSting(srcText, dstEncoding, out detectedError);
        }

        /// <summary>
        /// Decoding to string
        /// </summary>
        /// <param name="srcText">Source text</param>
        /// <param name="dstEncoding">Encoding of destination</param>
        /// <param name="detectedError">If error detected then true</param>
        /// <returns>Decoded target</returns>
        public string DecodeToSting(string srcText, Encoding dstEncoding, out bool detectedError) {
            // Decode target
            byte[] binaryValue = DecodeToBytes(srcText, out detectedError);

            // Convert to string by destination encoding
            return dstEncoding.GetString(binaryValue);
        }

        /// <summary>
        /// Encoding from byte array
        /// </summary>
        /// <param name="srcBytes">Source bytes</param>
        /// <returns>Encoded target</returns>
        public string EncodeFromBytes(byte[] srcBytes) {
            // The output is always four characters for each started group of three bytes, so 5
            // bytes give 8 characters.
            StringBuilder sbw = new StringBuilder();

            // offset advances in steps of three. The loop runs while three or more bytes remain,
            // leaving 0, 1 or 2 bytes for the tail.
            int offset = 0;

            // Encode by 3-bytes
            for (; offset <= srcBytes.Length - 3; offset += 3) {
                int ba = srcBytes[offset];
                int bb = srcBytes[offset + 1];
                int bc = srcBytes[offset + 2];

                int i = 0;
                // Three bytes form a 24-bit number with the first byte highest.
                i += ba << 16;
                i += bb << 8;
                i += bc;

                // Four 6-bit slices, highest first, index the character table. For "Man" (77, 97,
                // 110) the number is 5071214, the slices are 19, 22, 5 and 46, and the output is
                // "TWFu".
                int ia = (i >> 18) & 0x3f;
                int ib = (i >> 12) & 0x3f;
                int ic = (i >> 6) & 0x3f;
                int id = i & 0x3f;

                // Encode
                sbw.Append(_encChar[ia]);
                sbw.Append(_encChar[ib]);
                sbw.Append(_encChar[ic]);
                sbw.Append(_encChar[id]);
            }

            // Remain is 2-bytes
            if (srcBytes.Length - offset == 2) {
                // Two leftover bytes fill the top 16 of the 24 bits, with zeros below. Three
                // characters carry them, and one '=' makes the group four characters long.
                int ba = srcBytes[offset];
                int bb = srcBytes[offset + 1];

                int i = 0;
                i += ba << 16;
                i += bb << 8;

                int ia = (i >> 18) & 0x3f;
                int ib = (i >> 12) & 0x3f;
                // The third slice takes the last 4 bits of the second byte plus two zero bits, so
                // 77 and 97 give 19, 22, 4 and the output "TWE=".
                int ic = (i >> 6) & 0x3f;

                // Encode
                sbw.Append(_encChar[ia]);
                sbw.Append(_encChar[ib]);
                sbw.Append(_encChar[ic]);
                sbw.Append('=');
            // Remain is 1-byte
            } else if (srcBytes.Length - offset == 1) {
                // One leftover byte fills the top 8 bits. Two characters carry it, the second
                // ending in four zero bits, and two '=' follow.
                int ba = srcBytes[offset];

                int i = 0;
                i += ba << 16;

                int ia = (i >> 18) & 0x3f;
                int ib = (i >> 12) & 0x3f;

                //encode
                sbw.Append(_encChar[ia]);
                sbw.Append(_encChar[ib]);
                sbw.Append('=');
                sbw.Append('=');
            }

            // Empty input skips the loop and both tails and returns an empty string.
            return sbw.ToString();
        }

        /// <summary>
        /// Encoding from string
        /// </summary>
        /// <param name="srcText">Source text</param>
        /// <param name="srcEncoding">Encoding of source</param>
        /// <returns>Encoded target</returns>
        public string EncodeFromString(string srcText, Encoding srcEncoding) {
            // Convert to bytes from string
            byte[] srcBytes = srcEncoding.GetBytes(srcText);

            // Encodinmg from bytes
            return EncodeFromBytes(srcBytes);
        }

        /// <summary>
        /// Set-up data for decoding
        /// </summary>
        private void setupDataForDecode() {
            // Every entry starts as NONE, so any byte not set below, including line breaks and the
            // replacement byte ASCII gives non-ASCII characters, fails the range check in
            // decoding.
            for (int i = 0; i < 256; i++) {
                _decByte[i] = NONE;
            }

            // The entries below are the inverse of _encChar. Each character code the encoder can
            // emit maps back to its 6-bit index, and the padding character maps to PADDING.
            _decByte[61] = PADDING;
            _decByte[43] = 62;
            _decByte[47] = 63;
            _decByte[48] = 52;
            _decByte[49] = 53;
            _decByte[50] = 54;
            _decByte[51] = 55;
            _decByte[52] = 56;
            _decByte[53] = 57;
            _decByte[54] = 58;
            _decByte[55] = 59;
            _decByte[56] = 60;
            _decByte[57] = 61;
            _decByte[65] = 0;
            _decByte[66] = 1;
            _decByte[67] = 2;
            _decByte[68] = 3;
            _decByte[69] = 4;
            _decByte[70] = 5;
            _decByte[71] = 6;
            _decByte[72] = 7;
            _decByte[73] = 8;
            _decByte[74] = 9;
            _decByte[75] = 10;
            _decByte[76] = 11;
            _decByte[77] = 12;
            _decByte[78] = 13;
            _decByte[79] = 14;
            _decByte[80] = 15;
            _decByte[81] = 16;
            _decByte[82] = 17;
            _decByte[83] = 18;
            _decByte[84] = 19;
            _decByte[85] = 20;
            _decByte[86] = 21;
            _decByte[87] = 22;
            _decByte[88] = 23;
            _decByte[89] = 24;
            _decByte[90] = 25;
            _decByte[97] = 26;
            _decByte[98] = 27;
            _decByte[99] = 28;
            _decByte[100] = 29;
            _decByte[101] = 30;
            _decByte[102] = 31;
            _decByte[103] = 32;
            _decByte[104] = 33;
            _decByte[105] = 34;
            _decByte[106] = 35;
            _decByte[107] = 36;
            _decByte[108] = 37;
            _decByte[109] = 38;
            _decByte[110] = 39;
            _decByte[111] = 40;
            _decByte[112] = 41;
            _decByte[113] = 42;
            _decByte[114] = 43;
            _decByte[115] = 44;
            _decByte[116] = 45;
            _decByte[117] = 46;
            _decByte[118] = 47;
            _decByte[119] = 48;
            _decByte[120] = 49;
            _decByte[121] = 50;
            _decByte[122] = 51;
        }

        /// <summary>
        /// Set-up data for encoding
        /// </summary>
        private void setupDataForEncode() {
            // The index is the 6-bit value. The order of these 64 characters defines the alphabet
            // and must stay the inverse of the decode table.
            _encChar[0] = 'A';
            _encChar[1] = 'B';
            _encChar[2] = 'C';
            _encChar[3] = 'D';
            _encChar[4] = 'E';
            _encChar[5] = 'F';
            _encChar[6] = 'G';
            _encChar[7] = 'H';
            _encChar[8] = 'I';
            _encChar[9] = 'J';
            _encChar[10] = 'K';
            _encChar[11] = 'L';
            _encChar[12] = 'M';
            _encChar[13] = 'N';
            _encChar[14] = 'O';
            _encChar[15] = 'P';
            _encChar[16] = 'Q';
            _encChar[17] = 'R';
            _encChar[18] = 'S';
            _encChar[19] = 'T';
            _encChar[20] = 'U';
            _encChar[21] = 'V';
            _encChar[22] = 'W';
            _encChar[23] = 'X';
            _encChar[24] = 'Y';
            _encChar[25] = 'Z';
            _encChar[26] = 'a';
            _encChar[27] = 'b';
            _encChar[28] = 'c';
            _encChar[29] = 'd';
            _encChar[30] = 'e';
            _encChar[31] = 'f';
            _encChar[32] = 'g';
            _encChar[33] = 'h';
            _encChar[34] = 'i';
            _encChar[35] = 'j';
            _encChar[36] = 'k';
            _encChar[37] = 'l';
            _encChar[38] = 'm';
            _encChar[39] = 'n';
            _encChar[40] = 'o';
            _encChar[41] = 'p';
            _encChar[42] = 'q';
            _encChar[43] = 'r';
            _encChar[44] = 's';
            _encChar[45] = 't';
            _encChar[46] = 'u';
            _encChar[47] = 'v';
            _encChar[48] = 'w';
            _encChar[49] = 'x';
            _encChar[50] = 'y';
            _encChar[51] = 'z';
            _encChar[52] = '0';
            _encChar[53] = '1';
            _encChar[54] = '2';
            _encChar[55] = '3';
            _encChar[56] = '4';
            _encChar[57] = '5';
            _encChar[58] = '6';
            _encChar[59] = '7';
            _encChar[60] = '8';
            _encChar[61] = '9';
            _encChar[62] = '+';
            _encChar[63] = '/';
        }
    }
}

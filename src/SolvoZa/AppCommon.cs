/*
 * Keeps the program's mail settings, folder paths and shared data views in static fields, and
 * works on raw message files stored in a source folder under a Guid name with an .eml or .tmp
 * extension. CreateCacheMessage walks a source message's MIME structure, recursing into nested
 * multiparts. It writes each named or HTML part body, and each unnamed part after the first
 * display text, to its own file in the cache folder, named by a hash of its text. It then writes a
 * cached copy of the message tagged with X-SolvoZa-PartCacheId and X-SolvoZa-NestLevel fields.
 * SetupMdbDataFromSrcMessage reads that cached copy to fill the md1 and md2 rows, and
 * OpenOrSaveAttachment rebuilds the cache when needed, then decodes one part file by its cache id
 * into the work space folder. DeleteSrcMessageAttachment rewrites the source message without the
 * part matching a file name and the same hash, and the Setup encoding methods turn stored index
 * settings into encoding types.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Telsano;
using Telsano.Data;
using Telsano.ExEncoding;
using Telsano.IO;
using Telsano.Mail;
using Telsano.Utility;
using Microsoft.Win32;

namespace SolvoZa {
    /// <summary>
    /// Holds only static fields and static methods; the empty public constructor gives instances no
    /// state of their own, so every caller shares the same settings, folders and data views.
    /// </summary>
    public class AppCommon {
        //Fields
        public const int ADJUST_DEFAULT_LEN = 70;
        public const string MAILER_NAME = "SolvoZa";
        /// <summary>
        /// No method in this class reads the account, connection and receive settings from FromName
        /// to LeaveMessage; here they are shared state with a start value only.
        /// </summary>
        public static string FromName = "";
        public static string FromAddress = "";
        public static bool SmtpAuth = false;
        public static bool SmtpAuthPlain = false;
        public static bool SmtpAuthLogin = false;
        public static bool SmtpAuthCramMd5 = false;
        public static bool SmtpOverSsl = false;
        public static string SmtpServer = "";
        public static bool SmtpUser = false;
        public static string SmtpUserId = "";
        public static string SmtpPassword = "";
        public static string PopServer = "";
        public static string PopUserId = "";
        public static string PopPassword = "";
        public static bool Apop = false;
        public static bool PopOverSsl = false;
        public static bool AutoReceive = false;
        public static int AutoReceiveInterval = 10;
        public static bool AutoReceiveSound = false;
        public static bool AutoReceiveDialog = false;
        public static bool ConnectDialup = false;
        public static string ConnectEntryName = "";
        public static bool PopBeforSmtp = false;
        public static bool LeaveMessage = false;
        /// <summary>
        /// The three folders sit under the program's startup folder; source files, cached copies,
        /// part files and work space files are all named by appending a backslash and a file name
        /// to these strings, as each path helper below does.
        /// </summary>
        public static string AppSrcMessagePath = System.Windows.Forms.Application.StartupPath + @"\SrcMessage";
        public static string AppCachePath = System.Windows.Forms.Application.StartupPath + @"\Cache";
        public static string AppWorkSpacePath = System.Windows.Forms.Application.StartupPath + @"\WorkSpace";
        public static int CacheKeepDays = 1;
        public static int LanguageIndex = 0;
        /// <summary>
        /// Setting indexes read by the Setup encoding methods below, which turn each one into the
        /// matching encoding type field.
        /// </summary>
        public static int ContentTransferEncodingIndex = 0;
        public static int FieldEncodingIndex = 0;
		public static int ParameterEncodingIndex = 0;
		public static int AttachmentEncodingIndex = 0;
        public static int AdjustLen = ADJUST_DEFAULT_LEN;
		public static bool NeedControlsUpdate = false;
        /// <summary>
        /// CharsetEnc is the fallback wherever a source message gives no usable charset, as in
        /// GetSrcMessageCacheExists and OpenOrSaveAttachment; SetupCurrentEncoding rebuilds it from
        /// Charset, or sets ASCII when LanguageIndex is 0.
        /// </summary>
        public static string Charset = "us-ascii";
        public static Encoding CharsetEnc = Encoding.GetEncoding("us-ascii");
        public static byte[] CryptogramKey = Encoding.ASCII.GetBytes("CHANGEME"); 
        /// <summary>
        /// These start values are the ones the Setup methods choose for index 0 of each setting.
        /// </summary>
        public static AwContentTransferEncodingType ContentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
        public static AwHeaderEncodingType FieldEncodingType = AwHeaderEncodingType.B;
		public static AwHeaderEncodingType ParameterEncodingType = AwHeaderEncodingType.RFC2231;
		public static AwContentTransferEncodingType AttachmentEncodingType = AwContentTransferEncodingType.Base64;
        public static string DataFileName = System.Windows.Forms.Application.StartupPath + @"\ElementMailDatabase.mdb";
        /// <summary>
        /// Views on the md1, md2 and sgn tables with their data adapters;
        /// SetupMdbDataFromSrcMessage uses DvMd1, DvMd2, DbExDataMd1 and DbExDataMd2 without a null
        /// check, so they must be assigned before it is called.
        /// </summary>
        public static DataView DvMd1 = null;
        public static DataView DvMd2 = null;
		public static DataView DvSgn = null;
        public static AwDbExData DbExDataMd1 = null;
        public static AwDbExData DbExDataMd2 = null;
        public static AwDbExData DbExDataSgn = null;
        public static FormMain MainForm = null;
        public static FormAddressBook AddressBookForm = null;
        /// <summary>
        /// MaxDate is written into md1_date2 and md1_date3 when a received date is missing or
        /// unreadable.
        /// </summary>
        public static DateTime MinDate = new DateTime(100, 1, 1);
        public static DateTime MaxDate = DateTime.MaxValue;
        public static int SgnIndex = 0;

        //Constructor
        public AppCommon() {
        }

        //Methods
        public static void CreateCacheMessage(Guid id, bool eml, System.Text.Encoding enc) {
            // The header, with its blank separator line, goes into cachedLine first; what follows
            // depends on whether the header names a multipart boundary. The result is written to
            // the cache folder under the same file name as the source.
            string srcLine = "";
            StringBuilder cachedLine = new StringBuilder(1024);
            // Both paths share the Guid file name and the .eml or .tmp extension; only the folder
            // differs.
            string srcMessagePath = AppCommon.GetSrcMessagePath(id, eml);
            string cacheMessagePath = AppCommon.GetSrcMessageCachePath(id, eml);

            // Nothing is read or written when the source file is missing.
            if (AppCommon.GetSrcMessageExists(id, eml) == true) {
                // This encoding fixes the text that is hashed into part cache ids, so
                // DeleteSrcMessageAttachment must read with the same encoding for its hashes to
                // match.
                StreamReader sr = new StreamReader(srcMessagePath, enc);
                // The blank line that ends the header is appended too, so cachedLine ends in an
                // empty line, and the insert below at Length - 2 relies on that to add a field
                // just before it. For a header of Subject: a plus CRLF and then the blank CRLF (14
                // characters), inserting at 12 puts the new field after the Subject line and
                // before the blank line.
                while (0 <= sr.Peek()) {
                    srcLine = sr.ReadLine();
                    cachedLine.Append(srcLine + "\r\n");
                    if (srcLine == "") {
                        break;
                    }
                }
                // Parsed with the same encoding; only the content type, boundary, charset and file
                // name values are used.
                AwHeaderRead ext_header = new AwHeaderRead(cachedLine.ToString(), enc);
                string rootContentType = ext_header.Content_Type;
                string rootBoundary = ext_header.Boundary;
                string rootCharset = ext_header.Charset;
                string rootFileName = ext_header.Filename;
                // Filename falls back to Name; an empty result means the body has no name of its
                // own.
                if (rootFileName == "") {
                    rootFileName = ext_header.Name;
                }

                // No boundary means a single-part message, whose whole body is treated as one
                // part.
                if (rootBoundary == "") {
                    // An unnamed HTML body gets the placeholder name html only so it takes the
                    // part-file branch below; the placeholder is never written anywhere.
                    bool rootContentTypeHtml = rootContentType.Trim().ToLower().StartsWith("text/html");
                    if (rootFileName == "") {
                        if (rootContentTypeHtml == true) {
                            rootFileName = "html";
                        }
                    }
                    // An unnamed non-HTML body stays inline in the cached copy, with CRLF only
                    // between lines, so no line break follows the last line.
                    if (rootFileName == "") {
                        while (0 <= sr.Peek()) {
                            srcLine = sr.ReadLine();
                            cachedLine.Append(srcLine);
                            if (0 <= sr.Peek()) {
                                cachedLine.Append("\r\n");
                            }
                        }
                    } else {
                        // The body is built the same way, with CRLF only between lines, because
                        // this exact text is hashed into the cache id; DeleteSrcMessageAttachment
                        // rebuilds it identically for single-part messages.
                        StringBuilder subMessageBuffer = new StringBuilder(1024);
                        while (0 <= sr.Peek()) {
                            srcLine = sr.ReadLine();
                            subMessageBuffer.Append(srcLine);
                            if (0 <= sr.Peek()) {
                                subMessageBuffer.Append("\r\n");
                            }
                        }
                        // The cache id becomes the last header field, placed before the blank
                        // line, and the body itself is left out of the cached copy.
                        cachedLine.Insert(cachedLine.Length - 2, "X-SolvoZa-PartCacheId: " + AppCommon.createCacheMessage_CreateAttachment(subMessageBuffer.ToString(), enc, rootCharset) + "\r\n");
                        // HTML bodies are kept inline as well, followed by CRLF, so the cached
                        // copy still has displayable text; a named non-HTML body exists only in
                        // its part file.
                        if (rootContentTypeHtml == true) {
                            cachedLine.Append(subMessageBuffer.ToString() + "\r\n");
                        }
                    }
                } else {
                    // displayTextFound starts false, so the first unnamed non-HTML part anywhere
                    // in the message stays inline; at the top level the root and current boundary
                    // are the same.
                    bool displayTextFound = false;
                    AppCommon.createCacheMessage_ReadPartMessage(sr, cachedLine, rootBoundary, rootBoundary, enc, 0, ref displayTextFound);
                }

                // The cached copy is written while the reader on the source file is still open;
                // the two paths differ only in folder.
                AwFileProcessing.WriteText(cacheMessagePath, enc, cachedLine.ToString());
                sr.Close(); sr = null;

            }
        }
        /// <summary>
        /// Part files are named by AwHash.GetHashString of the body text, so identical bodies share
        /// one file, and the returned name doubles as the cache id. An empty hash from the message
        /// encoding is retried with Encoding.Default; DeleteSrcMessageAttachment repeats exactly
        /// this two-step hash, and both must stay in step.
        /// </summary>
        private static string createCacheMessage_CreateAttachment(string bodyText, System.Text.Encoding enc, string charSet) {
          string fileName = AwHash.GetHashString(bodyText, enc);
          if (fileName == "") {
            fileName = AwHash.GetHashString(bodyText, System.Text.Encoding.Default);
          }
          // An ArgumentException from the cache-folder check would propagate out of
          // CreateCacheMessage before the cached copy is written.
          string filePath =   AppCommon.GetSrcMessagePartCachePath(fileName);
          // The text was read with the message encoding, so it is written back with it: the file
          // holds the part's own bytes, which are in its declared charset, and OpenOrSaveAttachment
          // reads them with the same encoding.
          AwFileProcessing.WriteText(filePath, enc, bodyText);
          return fileName;
        }            
        /// <summary>
        /// Copies parts delimited by currentBoundary into messageBuffer, always writing delimiters
        /// in rootBoundary form, so nested multiparts come out flattened into one level of the root
        /// multipart. Each leaf part's header gets an X-SolvoZa-NestLevel field with its depth. It
        /// is first called with the root boundary and depth 0 and recurses with depth + 1 for each
        /// multipart part; displayTextFound is shared by ref across all levels.
        /// </summary>
        private static void createCacheMessage_ReadPartMessage(System.IO.StreamReader sr, StringBuilder messageBuffer, string rootBoundary, string currentBoundary, System.Text.Encoding enc, int nestLevel, ref bool displayTextFound) {
            string readLine = "";
            StringBuilder headerBuffer = new StringBuilder(1024);
            // Skips to the first delimiter. At the top level the preamble and the delimiter are
            // copied; at a nested level both are dropped, since the enclosing level has already
            // written a root delimiter before this part.
            while (0 <= sr.Peek()) {
                readLine = sr.ReadLine();
                if (readLine == "--" + currentBoundary) {
                    if (rootBoundary == currentBoundary) {
                        headerBuffer.Append(readLine + "\r\n");
                        messageBuffer.Append(headerBuffer.ToString());
                    } 
                    headerBuffer.Length = 0;
                    break;
                } else {
                    headerBuffer.Append(readLine + "\r\n");
                }
            }
            // One part per pass: its header is read, then it is either recursed into or its body
            // is copied.
            while (0 <= sr.Peek()) {
                // Header lines are read up to the blank one, and the NestLevel field goes in as
                // the last field, for example X-SolvoZa-NestLevel: 1 for parts inside a multipart
                // that sits directly in the root.
                for (; 0 <= sr.Peek(); ) {
                    readLine = sr.ReadLine();
                    if (readLine == "") {
                        headerBuffer.Append("X-SolvoZa-NestLevel: " + nestLevel.ToString() + "\r\n");
                        headerBuffer.Append(readLine + "\r\n");
                        break;
                    } else {
                        headerBuffer.Append(readLine + "\r\n");
                    }
                }
                AwHeaderRead ext_header = new AwHeaderRead(headerBuffer.ToString(), enc);
                string htmlContentType = ext_header.Content_Type;
                string htmlCharset = ext_header.Charset;
                string htmlFileName = ext_header.Filename;
                // A multipart part's own header is discarded; the recursive call writes its
                // children directly under the root boundary.
                if (htmlContentType.Trim().ToLower().StartsWith("multipart")) {
                    headerBuffer.Length = 0;
                    AppCommon.createCacheMessage_ReadPartMessage(sr, messageBuffer, rootBoundary, ext_header.Boundary, enc, nestLevel + 1, ref displayTextFound);
                    // The nested call returns after its closing delimiter. Lines up to the next
                    // delimiter of this level, such as the nested epilogue, are dropped; a plain
                    // delimiter is written in root form and the loop goes on to the next part.
                    for (; 0 <= sr.Peek(); ) {
                        readLine = sr.ReadLine();
                        if (readLine == "--" + currentBoundary) {
                            messageBuffer.Append("--" + rootBoundary + "\r\n");
                            break;
                        }
                        // When the nested multipart was the last part, this level closes here.
                        if (readLine == "--" + currentBoundary + "--") {
                            if (rootBoundary == currentBoundary) {
                                messageBuffer.Append(readLine + "\r\n");
                            }
                            return;
                        }
                    }
                } else {
                    // A leaf part's header, with its NestLevel field and blank line, goes straight
                    // into the output.
                    messageBuffer.Append(headerBuffer.ToString());
                    headerBuffer.Length = 0;
                    // Name rules: Filename, then Name. An unnamed HTML part becomes html, and an
                    // unnamed part after the first inline text becomes other; these placeholders
                    // only steer the branch further down and are never stored.
                    bool htmlContentTypeFind = htmlContentType.Trim().ToLower().StartsWith("text/html");
                    if (htmlFileName == "") {
                        htmlFileName = ext_header.Name;
                    }
                    if (htmlFileName == "") {
                        if (htmlContentTypeFind == true) {
                            htmlFileName = "html";
                        } else if (displayTextFound == true) {
                            htmlFileName = "other";
                        }
                    }
                    // The body runs to the next line starting with this level's delimiter, a test
                    // the closing form also passes. Below the top level, every occurrence of the
                    // current boundary in that line is rewritten to the root boundary, so with
                    // boundaries in and out, --in-- becomes --out--.
                    for (; 0 <= sr.Peek(); ) {
                        readLine = sr.ReadLine();
                        if (readLine.StartsWith("--" + currentBoundary)) {
                            if (rootBoundary != currentBoundary) {
                                readLine = readLine.Replace(currentBoundary, rootBoundary);
                            }
                            break;
                        } else {
                            headerBuffer.Append(readLine + "\r\n");
                        }
                    }
                    // The first unnamed non-HTML part stays inline as the display text, and
                    // displayTextFound then sends every later unnamed part, at any level, to a
                    // part file.
                    if (htmlFileName == "") {
                        messageBuffer.Append(headerBuffer.ToString());
                        headerBuffer.Length = 0;
                        displayTextFound = true;
                    } else {
                        // The part body is stored without its trailing line break: trimming
                        // newline and then carriage return characters turns abc plus CRLF into
                        // abc, and DeleteSrcMessageAttachment trims the same way before hashing.
                        // The cache id is inserted before the blank line of the part header, and
                        // one empty line stands in for the body.
                        messageBuffer.Insert(messageBuffer.Length - 2, "X-SolvoZa-PartCacheId: " + createCacheMessage_CreateAttachment(headerBuffer.ToString().TrimEnd('\n').TrimEnd('\r'), enc, htmlCharset) + "\r\n");
                        messageBuffer.Append("\r\n");
                        // HTML bodies are also kept inline after that empty line, using the
                        // untrimmed text.
                        if (htmlContentTypeFind == true) {
                            messageBuffer.Append(headerBuffer.ToString() + "\r\n");
                        }
                        headerBuffer.Length = 0;
                    }
                    // readLine now holds the delimiter in root form. The closing delimiter ends
                    // this level: at the top level it is written, and below it is dropped while
                    // the caller looks for its own next delimiter. Any other delimiter is written
                    // and the next part follows.
                    if (readLine == "--" + rootBoundary + "--") {
                        if (rootBoundary == currentBoundary) {
                            messageBuffer.Append(readLine + "\r\n");
                        }
                        return;
                    } else {
                        messageBuffer.Append(readLine + "\r\n");
                    }
                }
            }
        }
        /// <summary>
        /// Removes the attachment whose file name equals filename and whose body hash equals
        /// cacheId, then rewrites the source file. The file is written only when a match was found
        /// (attachmentDeleted), and its last write time is kept unchanged.
        /// </summary>
        public static void DeleteSrcMessageAttachment(Guid id, bool eml, System.Text.Encoding enc, string filename, string cacheId) {
            // headerBuffer holds the top header, attachmentHeaderBuffer and subMessageBuffer the
            // current part's header and body, and messageBuffer the new body; lastPartHeader and
            // lastPartBody hold the most recent part copied back.
            StringBuilder headerBuffer = new StringBuilder(1024);
            StringBuilder attachmentHeaderBuffer = new StringBuilder(1024);
            StringBuilder subMessageBuffer = new StringBuilder(1024);
            StringBuilder messageBuffer = new StringBuilder(1024);
            StringBuilder newMessageBuffer = new StringBuilder(1024);
            string lastPartHeader = "";
            string lastPartBody = "";
            string srcMessagePath = AppCommon.GetSrcMessagePath(id, eml);
            bool attachmentDeleted = false;
            // Counts parts written back; the count decides below whether the multipart wrapper is
            // kept.
            int keptPartCount = 0;
            if (GetSrcMessageExists(id, eml) == true) {
                // Read with enc, which must match the encoding CreateCacheMessage used, or the
                // hashes compared with cacheId will differ.
                StreamReader sr = new StreamReader(srcMessagePath, enc);
                string readLine ;
                // The blank separator is not kept here; it is added back when the new message is
                // put together.
                while (0 <= sr.Peek()) {
                    readLine = sr.ReadLine();
                    if (readLine == "")  break;
                    headerBuffer.Append(readLine + "\r\n");
                }
                AwHeaderRead ext_header = new AwHeaderRead(headerBuffer.ToString(), enc);
                string rootBoundary = ext_header.Boundary;
                string rootFileName = ext_header.Filename;
                if (rootFileName == "") {
                    // The fallback name is the name parameter of Content-Type.
                    string tempRootFileName = AwMessageProcessing.GetParameterValue(ext_header.Content_Type, "name");
                    if (tempRootFileName != "") {
                        rootFileName = tempRootFileName;
                    }
                }
                ext_header = null;
                string paramFileName;
                // A single-part message is only touched when its own name equals filename.
                if (rootBoundary == "") {
                    if (rootFileName == filename) {
                        // The body is rebuilt with CRLF only between lines, the same text
                        // CreateCacheMessage hashed for a single-part message, so equal content
                        // gives the same cache id.
                        for (; 0 <= sr.Peek();) {
                            readLine = sr.ReadLine();
                            if (0 <= sr.Peek()) {
                                messageBuffer.Append(readLine + "\r\n");
                            } else {
                                messageBuffer.Append(readLine);
                            }
                        }
                        string theBody = messageBuffer.ToString();
                        string hash = AwHash.GetHashString(theBody, enc);
                        if (hash == "") {
                            hash = AwHash.GetHashString(theBody, System.Text.Encoding.Default );
                        }
                        // On a match the body is emptied and the header turned into plain text:
                        // Content-Type becomes text/plain, Content-Transfer-Encoding,
                        // Content-Disposition and empty entries are dropped, and other fields keep
                        // their order.
                        if (hash == cacheId) {
                            string[] fldArr = AwMessageProcessing.ConvertToFieldArray(headerBuffer.ToString());
                            headerBuffer.Length = 0;
                            messageBuffer.Length = 0;
                            for (int i = 0; i < fldArr.Length; i++) {
                                if (fldArr[i].StartsWith("Content-Type")) {
                                    headerBuffer.Append("Content-Type: text/plain;" + "\r\n");
                                } else if ((fldArr[i].StartsWith("Content-Transfer-Encoding") == true) || 
                                    (fldArr[i].StartsWith("Content-Disposition") == true) ||
                                    (fldArr[i] == "")) {
                                } else {
                                    headerBuffer.Append(fldArr[i] + "\r\n");
                                }
                            }
                            attachmentDeleted = true;
                        }
                    }
                } else {
                    // The preamble is copied up to the first root delimiter; that delimiter itself
                    // is not copied, since each kept part writes its own.
                    string boundary = "";
                    for (; 0 <= sr.Peek();) {
                        readLine = sr.ReadLine();
                        if (readLine == "--" + rootBoundary) {
                            break;
                        } else {
                            messageBuffer.Append(readLine + "\r\n");
                        }
                    }
                    // One part per pass. Only root delimiters are looked for, so a nested
                    // multipart is handled as one part whose body holds its inner delimiters.
                    for (; 0 <= sr.Peek();) {
                        attachmentHeaderBuffer.Length = 0;
                        subMessageBuffer.Length = 0;
                        // The part header is read without its blank line, which is written back
                        // separately.
                        for (; 0 <= sr.Peek();) {
                            readLine = sr.ReadLine();
                            if (readLine == "") break;
                            attachmentHeaderBuffer.Append(readLine + "\r\n");
                        }
                        AwHeaderRead temp_header = new AwHeaderRead(attachmentHeaderBuffer.ToString(), enc);
                        paramFileName = temp_header.Filename;
                        if (paramFileName == "") {
                            string tempFileName = AwMessageProcessing.GetParameterValue(temp_header.Content_Type, "name");
                            if (tempFileName != "") {
                                paramFileName = tempFileName;
                            }
                        }
                        temp_header = null;

                        // Only the first part that matches both name and hash is removed; after
                        // that, attachmentDeleted sends every later part through the copy branch.
                        if (paramFileName == filename && attachmentDeleted == false) {
                            // boundary keeps the delimiter line that ended the body, so the
                            // closing form can be recognised once the part is handled.
                            for (; 0 <= sr.Peek();) {
                                readLine = sr.ReadLine();
                                if (readLine.StartsWith("--" + rootBoundary)) {
                                    boundary = readLine;
                                    break;
                                } else {
                                    subMessageBuffer.Append(readLine + "\r\n");
                                }
                            }
                            // Trimmed as in createCacheMessage_ReadPartMessage before hashing, so
                            // abc plus CRLF gives abc; kept parts are written back with this
                            // trimmed text and one CRLF.
                            string partBody = subMessageBuffer.ToString().TrimEnd('\n').TrimEnd('\r');
                            string hash = AwHash.GetHashString(partBody, enc);
                            if (hash == "") {
                                hash = AwHash.GetHashString(partBody, System.Text.Encoding.Default );
                            }
                            // A hash match drops the part: nothing of it is appended.
                            if (hash == cacheId) {
                                attachmentDeleted = true;
                            } else {
                                messageBuffer.Append("--" + rootBoundary + "\r\n");
                                messageBuffer.Append(attachmentHeaderBuffer.ToString());
                                messageBuffer.Append("\r\n");
                                messageBuffer.Append(partBody + "\r\n");
                                lastPartHeader = attachmentHeaderBuffer.ToString();
                                lastPartBody = partBody;
                                keptPartCount++;
                            }
                            // The closing delimiter is written here only when at least one part was
                            // kept before it.
                            if (0 < keptPartCount && boundary == "--" + rootBoundary + "--") {
                                messageBuffer.Append(boundary + "\r\n");
                                break;
                            }
                        } else {
                            // Parts with another name, and every part after the removed one, are
                            // copied back with the body trimmed and one CRLF added.
                            for (; 0 <= sr.Peek();) {
                                readLine = sr.ReadLine();
                                if (readLine.StartsWith("--" + rootBoundary)) {
                                    boundary = readLine;
                                    break;
                                } else {
                                    subMessageBuffer.Append(readLine + "\r\n");
                                }
                            }
                            string partBody = subMessageBuffer.ToString().TrimEnd('\n').TrimEnd('\r');
                            messageBuffer.Append("--" + rootBoundary + "\r\n");
                            messageBuffer.Append(attachmentHeaderBuffer.ToString());
                            messageBuffer.Append("\r\n");
                            messageBuffer.Append(partBody + "\r\n");
                            lastPartHeader = attachmentHeaderBuffer.ToString();
                            lastPartBody = partBody;
                            keptPartCount++;
                            if (boundary == "--" + rootBoundary + "--") {
                                messageBuffer.Append(boundary + "\r\n");
                                break;
                            }
                        }
                    }
                    // When one part or none remains, the multipart wrapper is dropped. The top
                    // header takes that part's header fields in place of Content-Type, and the
                    // body becomes that part's content. This relies on lastPartHeader and
                    // lastPartBody holding the last kept part.
                    if (keptPartCount <= 1) {
                        // For example, with a text part and one attachment, removing the
                        // attachment leaves keptPartCount at 1, and the message becomes
                        // single-part with the text part's header and body. The same collapse
                        // happens when nothing matched, but then attachmentDeleted is false and
                        // the file is not rewritten.
                        string[] fldArr = AwMessageProcessing.ConvertToFieldArray(headerBuffer.ToString());
                        headerBuffer.Length = 0;
                        messageBuffer.Length = 0;
                        for (int i = 0; i < fldArr.Length; i++) {
                            if (fldArr[i].StartsWith("Content-Type")) {
                                // lastPartHeader already ends each line in CRLF and brings the
                                // part's own Content-Type and transfer encoding fields, while the
                                // top header's transfer encoding and disposition are dropped so
                                // they are not doubled. If no part was kept, both last-part
                                // strings are empty and the message ends with no Content-Type and
                                // no body.
                                headerBuffer.Append(lastPartHeader);
                            } else if ((fldArr[i].StartsWith("Content-Transfer-Encoding") == true) || 
                                (fldArr[i].StartsWith("Content-Disposition") == true) ||
                                (fldArr[i] == "")) {
                            } else {
                                headerBuffer.Append(fldArr[i] + "\r\n");
                            }
                        }
                        messageBuffer.Append(lastPartBody);
                    }
                }
                
                // The new message is the header, a blank line, then the body.
                newMessageBuffer.Append(headerBuffer.ToString());
                newMessageBuffer.Append("\r\n");
                newMessageBuffer.Append(messageBuffer.ToString());
                // The reader is closed before the same path is opened for writing below.
                sr.Close(); sr = null;
                GC.Collect(); GC.WaitForPendingFinalizers();
                
                // SetupMdbDataFromSrcMessage stores the source file's last write time as md1_date3
                // for received messages, which is why it is read before the write and restored
                // after.
                if (attachmentDeleted == true) {
                    DateTime ct = System.IO.File.GetLastWriteTime(srcMessagePath);
                    StreamWriter sw = new StreamWriter(srcMessagePath, false, enc);
                    sw.Write(newMessageBuffer.ToString());
                    sw.Close(); sw = null;
                    GC.Collect(); GC.WaitForPendingFinalizers();
                    System.IO.File.SetLastWriteTime(srcMessagePath, ct);
                }
            }
        }
        /// <summary>
        /// Builds a name for an unnamed part from its media type and a running number. Any value
        /// containing text/html, matched case-sensitively, gives a name such as 1-HTML.htm.
        /// Otherwise the first word before any semicolon has slashes turned into hyphens, so
        /// text/plain; charset=x with number 2 gives 2-text-plain.txt, and an empty value gives
        /// 2-file.txt.
        /// </summary>
        public static string GetFileNameFromContentType(string contentTypeValue, int fileNum) {
            if (contentTypeValue.IndexOf("text/html") >= 0) {
                return fileNum.ToString() + "-HTML.htm";
            }
            string[] parts = contentTypeValue.Trim().Split(new char[] { ' ' });
            string fileName = parts[0].Split(new char[] { ';' })[0];
            fileName = fileName.Replace("/", "-");
            if (fileName == "") {
                fileName = "file";
            }
            return fileNum.ToString() + "-" + fileName + ".txt";
        }
        /// <summary>
        /// Converts a mail date to local time: the day, month, year and time are cut out with a
        /// regex and parsed, the zone offset is subtracted to reach UTC, then the local offset is
        /// added. For a time of 10:00:00 +0900 the offset 9 becomes -9, giving 01:00 UTC, and with
        /// a local offset of +2 the result is 03:00.
        /// </summary>
        public static DateTime GetLocalDateTime(string srcDateText) {
            try {
                string pattern = @"(?i)\d{1,2}\s+(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s+(\d{4}|\d{2})\s+\d{2}:\d{2}(:\d{2})?";
                Regex reg1 = new Regex(pattern);
                // When no date matches, Match.Value is empty and DateTime.Parse throws
                // FormatException, which the catch below rethrows; SetupMdbDataFromSrcMessage
                // catches it and falls back.
                DateTime targetDateTime = DateTime.Parse(reg1.Match(srcDateText).Value);
                // The first +hh, -hh, +hhmm or -hhmm anywhere in the text is taken as the zone.
                // Minutes count only when they are 30, adding half an hour before the sign is
                // applied: -0330 gives +3.5 hours, +0530 gives -5.5, and +0545 is read as 5 hours.
                pattern = @"(\+|-)(\d{4}|\d{2})";
                reg1 = new Regex(pattern);
                string tm = reg1.Match(srcDateText).Value;
                double timeDiffer = 0;
                if (tm != "") {
                    string opeString = tm.Substring(0, 1);
                    timeDiffer = int.Parse(tm.Substring(1, 2));
                    if (tm.Length == 5) {
                        if (tm.Substring(3, 2) == "30") {
                            timeDiffer += 0.5;
                        }
                    }
                    if (opeString == "+") {
                        timeDiffer = timeDiffer * -1;
                    }
                }
                DateTime baseDateTime = targetDateTime.AddHours(timeDiffer);
                // The local offset is the one in force now, not the one at the message's date.
                TimeSpan tsOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                DateTime localDateTime = baseDateTime.Add(tsOffset);
                return localDateTime;
            } catch {
                throw;
            }
        }
        /// <summary>
        /// The cache counts as present only when the cached copy exists and every
        /// X-SolvoZa-PartCacheId on its parts names an existing file in the cache folder; an id
        /// that fails the folder check counts as missing. A single-part cached copy has no
        /// PartMessages, so its own id is not checked. OpenOrSaveAttachment rebuilds the cache when
        /// this returns false.
        /// </summary>
        public static bool GetSrcMessageCacheExists(Guid id, bool eml) {
            string path = AppCommon.GetSrcMessageCachePath(id, eml);
            if (System.IO.File.Exists(path) == false) {
                return false;
            }
            // Read with the source charset, or CharsetEnc when none is found, the same choice
            // OpenOrSaveAttachment makes when building the cache.
            System.Text.Encoding enc = AppCommon.GetSrcMessageEncoding(id, eml);
            if (enc == null) {
                enc = AppCommon.CharsetEnc;
            }
            string messageString = AwFileProcessing.ReadText(path, enc);
            AwMessageRead extMessageRead = new AwMessageRead(messageString, enc);
            if (extMessageRead.Body.PartMessages != null) {
                for (int mi = 0; mi < extMessageRead.Body.PartMessages.Length; mi++) {
                    string partCacheId = extMessageRead.Body.PartMessages[mi].Header.GetFieldValue("X-SolvoZa-PartCacheId");
                    if (partCacheId != "") {
                        string partCachePath;
                        try {
                            partCachePath = AppCommon.GetSrcMessagePartCachePath(partCacheId);
                        } catch {
                            return false;
                        }
                        if (System.IO.File.Exists(partCachePath) == false) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same file name as the source message, placed in the cache folder.
        /// </summary>
        public static string GetSrcMessageCachePath(Guid id, bool eml) {
            if (eml == true) {
                return AppCommon.AppCachePath + @"\" + id.ToString() + ".eml";
            } else {
                return  AppCommon.AppCachePath + @"\" + id.ToString() + ".tmp";
            }
        }
        /// <summary>
        /// Returns the charset named in the top header or, failing that, the first charset found in
        /// a part delimited by the root boundary. Lines are decoded as ASCII, so bytes above 127
        /// read as question marks. It returns null when the file is missing, no charset is found,
        /// or Encoding.GetEncoding rejects the name; callers then use CharsetEnc.
        /// </summary>
        public static System.Text.Encoding GetSrcMessageEncoding(Guid id, bool eml) {
            System.Text.Encoding retEnc = null;
            string srcMessagePath = AppCommon.GetSrcMessagePath(id, eml);
            StringBuilder tempBuffer = new StringBuilder(1024);
            if (AppCommon.GetSrcMessageExists(id, eml) == false) {
                return null;
            }
            using System.IO.StreamReader sr0 = new System.IO.StreamReader(srcMessagePath, System.Text.Encoding.ASCII);
            string readLine;
            for (; 0 <= sr0.Peek();) {
                readLine = sr0.ReadLine();
                if (readLine == "") break;
                tempBuffer.Append(readLine + "\r\n");
            }
            AwHeaderRead ext_header = new AwHeaderRead(tempBuffer.ToString(), System.Text.Encoding.ASCII);
            if (ext_header.Charset != "") {
                try {
                    return  System.Text.Encoding.GetEncoding(ext_header.Charset);
                } catch {
                    return null;
                }
            } else {
                // Each pass skips to the next line starting with the root delimiter, the closing
                // form included, then reads the header that follows. Parts inside a nested
                // multipart begin with their own boundary and are skipped over.
                if (ext_header.Boundary != "") {
                    while (0 <= sr0.Peek()) {
                        for (; 0 <= sr0.Peek(); ) {
                            if (sr0.ReadLine().StartsWith("--" + ext_header.Boundary)) {
                                break;
                            }
                        }
                        tempBuffer = new StringBuilder(1024);
                        for (; 0 <= sr0.Peek(); ) {
                            readLine = sr0.ReadLine();
                            if (readLine == "") break;
                            tempBuffer.Append(readLine + "\r\n");
                        }
                        AwHeaderRead ext_header2 = new AwHeaderRead(tempBuffer.ToString(), System.Text.Encoding.ASCII);
                        if (ext_header2.Charset != "") {
                            try {
                                return  System.Text.Encoding.GetEncoding(ext_header2.Charset);
                            } catch {
                                return null;
                            }
                        }
                    }
                    // retEnc is still null here.
                    return retEnc;
                } else {
                    return null;
                }
            }
        }
        public static bool GetSrcMessageExists(Guid id, bool eml) {
            return System.IO.File.Exists(AppCommon.GetSrcMessagePath(id, eml));
        }
        /// <summary>
        /// Rejects ids whose resolved path leaves the cache folder, such as ..\x, by checking that
        /// the full path starts with the cache folder plus a separator, ignoring case. The trailing
        /// separator keeps a sibling folder such as Cache2 from passing. OpenOrSaveAttachment and
        /// GetSrcMessageCacheExists catch the ArgumentException.
        /// </summary>
        public static string GetSrcMessagePartCachePath(string partCacheId) {
            string path = AppCommon.AppCachePath + @"\" + partCacheId;
            string basePath = System.IO.Path.GetFullPath(AppCommon.AppCachePath + @"\");
            if (System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase) == false) {
                throw new ArgumentException("The part cache id does not name a file in the cache folder.", "partCacheId");
            }
            return path;
        }
        public static string GetSrcMessagePath(Guid id, bool eml) {
            if (eml == true) {
                return AppCommon.AppSrcMessagePath + @"\" + id.ToString() + ".eml";
            } else {
                return AppCommon.AppSrcMessagePath + @"\" + id.ToString() + ".tmp";
            }
        }
        /// <summary>
        /// Opens the part in the work space with the system opener.
        /// </summary>
        public static void OpenAttachment(Guid id, bool eml, AppPartMessageListViewItemTag lviTag) {
            AppCommon.OpenOrSaveAttachment(id, eml, lviTag, true);
        }
        /// <summary>
        /// Writes one decoded part to the work space folder, then either opens it or moves it to a
        /// path the user picks. lviTag supplies the part's cache id, transfer encoding and file
        /// name.
        /// </summary>
        private static void OpenOrSaveAttachment(Guid id, bool eml, AppPartMessageListViewItemTag lviTag, bool isOpenMode) {
            Cursor.Current = Cursors.WaitCursor;
            if (AppCommon.GetSrcMessageExists(id, eml) == false) {
                string message = "The source message is not found.    ";
                MessageBox.Show(message, "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // The cache is built with the same encoding that is used to read part files below, so
            // the text round-trips.
            System.Text.Encoding srcEnc = AppCommon.GetSrcMessageEncoding(id, eml);
            if (srcEnc == null) {
                srcEnc = AppCommon.CharsetEnc;
            }
            byte[] byteData = null;
            // A missing cached copy or any missing part file rebuilds the whole cache from the
            // source.
            if (AppCommon.GetSrcMessageCacheExists(id, eml) == false) {
                AppCommon.CreateCacheMessage(id, eml, srcEnc);
            }
            string path;
            try {
                path = AppCommon.GetSrcMessagePartCachePath(lviTag.CacheId);
                // The transfer encoding picks the decoding. Base64 and quoted-printable part files
                // are read as ASCII and decoded, and Convert.FromBase64String skips the line
                // breaks. Any other value, such as 7bit, 8bit or empty, re-encodes the text with
                // srcEnc, the encoding it was written with.
                switch (lviTag.Encoding.ToLower()) {
                    case "base64":
                        byteData = Convert.FromBase64String(AwFileProcessing.ReadText(path, System.Text.Encoding.ASCII));
                        break;
                    case "quoted-printable":
                        byteData = new AwQuotedPrintable().DecodeToBytes(AwFileProcessing.ReadText(path, System.Text.Encoding.ASCII));
                        break;
                    default:
                        byteData = srcEnc.GetBytes(AwFileProcessing.ReadText(path, srcEnc));
                        break;
                }
            } catch {
                string message = "Cannot decode a message.    ";
                MessageBox.Show(message, "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Cursor.Current = Cursors.Default;
                return;
            }
            // The file name is first made allowed. If that write fails, a fresh Guid name with the
            // same extension is tried, and if GetExtension throws, .txt is used.
            string replacedFileName = AwFileProcessing.ConvertToAllowedFileName(lviTag.FileName);
            string destinationFilePath = AppCommon.AppWorkSpacePath + @"\" + replacedFileName;
            if (AwFileProcessing.WriteBytes(destinationFilePath, byteData) == false) {
                string fileExt = "";
                try {
                    fileExt = System.IO.Path.GetExtension(destinationFilePath);
                } catch {
                    fileExt = ".txt";
                }
                destinationFilePath = AppCommon.AppWorkSpacePath + @"\" + Guid.NewGuid().ToString() + fileExt;
                AwFileProcessing.WriteBytes(destinationFilePath, byteData);
            }
            if (isOpenMode == true) {
                try {
                    // Mono's shell execute never reaches the opener, so xdg-open gets the full path.
                    Process.Start("xdg-open", "\"" + System.IO.Path.GetFullPath(destinationFilePath) + "\"");
                } catch {
                    string message = "Cannot open a file.    ";
                    MessageBox.Show(message, "Element Mail", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            } else {
                // When no path comes back, the file stays in the work space.
                string saveFilePath = AwFileDialog.GetSaveFileName("Save", "", destinationFilePath, "");
                if (saveFilePath != "") {
                    AwFileProcessing.Move(destinationFilePath, saveFilePath);
                }
            }
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Rewrites the source file with the first header field whose line starts with targetField
        /// replaced by targetField: newValue. The match is a case-sensitive prefix test, so Subject
        /// also matches a line beginning Subject-X. Continuation lines starting with a space or tab
        /// are dropped along with it. If no field matches, the file is rewritten with the same
        /// header and body. Unlike DeleteSrcMessageAttachment, this does not restore the last write
        /// time.
        /// </summary>
        public static void ReplaceSrcMessageHeaderFieldValue(Guid id, bool eml, System.Text.Encoding enc, string targetField, string newValue) {
            StringBuilder messageBuffer = new StringBuilder(1024);
            string orgPath = AppCommon.GetSrcMessagePath(id, eml);
            if (AppCommon.GetSrcMessageExists(id, eml) == true) {
                StreamReader sr = new StreamReader(orgPath, enc);
                string readLine;
                for (; 0 <= sr.Peek();) {
                    readLine = sr.ReadLine();
                    if (readLine.StartsWith(targetField)) {
                        messageBuffer.Append(targetField + ": " + newValue + "\r\n");
                        for (; 0 <= sr.Peek();) {
                            readLine = sr.ReadLine();
                            if (readLine.StartsWith(" ") || readLine.StartsWith("\t")) {
                            } else {
                                messageBuffer.Append(readLine + "\r\n");
                                // ReadToEnd copies the rest of the header and the body without
                                // further scanning, so only the first match is replaced.
                                messageBuffer.Append(sr.ReadToEnd());
                                break;
                            }
                        }
                    } else if (readLine == "") {
                        messageBuffer.Append("\r\n");
                        messageBuffer.Append(sr.ReadToEnd());
                        break;
                    } else {
                        messageBuffer.Append(readLine + "\r\n");
                    }
                }
                sr.Close(); sr = null;
                GC.Collect(); GC.WaitForPendingFinalizers();

                StreamWriter sw = new StreamWriter(orgPath, false, enc);
                sw.Write(messageBuffer.ToString());
                sw.Close(); sw = null;
                GC.Collect(); GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// Same steps as OpenAttachment, but the file is offered in a save dialog and moved.
        /// </summary>
        public static void SaveAttachment(Guid id, bool eml, AppPartMessageListViewItemTag lviTag) {
            AppCommon.OpenOrSaveAttachment(id, eml, lviTag, false);
        }
        /// <summary>
        /// Indexes 0 and 1 both give Base64 and 2 gives quoted-printable; any other index leaves
        /// AttachmentEncodingType as it was.
        /// </summary>
        public static void SetupAttachmentEncoding() {
            switch (AppCommon.AttachmentEncodingIndex) {
                case 0:
                case 1:
                    AttachmentEncodingType = AwContentTransferEncodingType.Base64;
                    break;
                case 2:
                    AttachmentEncodingType = AwContentTransferEncodingType.Quoted_Printable;
                    break;
            }
        }
        /// <summary>
        /// LanguageIndex 0 forces ASCII and 7bit, whatever ContentTransferEncodingIndex holds.
        /// Otherwise CharsetEnc comes from the Charset name, falling back to ASCII when
        /// Encoding.GetEncoding rejects it, and indexes 0 to 3 map to 7bit, 8bit, Base64 and
        /// quoted-printable, with any other value giving 7bit.
        /// </summary>
        public static void SetupCurrentEncoding() {
            if (AppCommon.LanguageIndex == 0) { //ASCII
                AppCommon.CharsetEnc = System.Text.Encoding.ASCII;
                AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
            } else {
                try {
                    AppCommon.CharsetEnc = System.Text.Encoding.GetEncoding(AppCommon.Charset);
                } catch {
                    AppCommon.CharsetEnc = System.Text.Encoding.ASCII;
                }
                switch (AppCommon.ContentTransferEncodingIndex) {
                    case 0:
                        AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
                        break;
                    case 1:
                        AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.EightBit;
                        break;
                    case 2:
                        AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.Base64;
                        break;
                    case 3:
                        AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.Quoted_Printable;
                        break;
                    default:
                        AppCommon.ContentTransferEncodingType = AwContentTransferEncodingType.SevenBit;
                        break;
                }
            }
        }
        /// <summary>
        /// Indexes 0 and 1 give B and 2 gives Q; other values keep the current type.
        /// </summary>
        public static void SetupFieldEncoding() {
            switch (AppCommon.FieldEncodingIndex) {
                case 0:  //Base64
                    AppCommon.FieldEncodingType = AwHeaderEncodingType.B;
                    break;
                case 1:
                    AppCommon.FieldEncodingType = AwHeaderEncodingType.B;
                    break;
                case 2:
                    AppCommon.FieldEncodingType = AwHeaderEncodingType.Q;
                    break;
            }
        }
        /// <summary>
        /// Fills the md2 and md1 rows for message id from the cached copy written by
        /// CreateCacheMessage, not from the source file, and saves each table. md2 gets the display
        /// text and four tab-joined lists with one entry per listed part, so the n-th entry of each
        /// list belongs to the same part. md1 gets header fields, dates, size, the attachment flag
        /// and nodeId.
        /// </summary>
        public static void SetupMdbDataFromSrcMessage(Guid id, bool eml, System.Text.Encoding enc, Guid nodeId) {
            StringBuilder md2_type = new StringBuilder();
            StringBuilder md2_filename = new StringBuilder();
            StringBuilder md2_encoding = new StringBuilder();
            StringBuilder md2_cacheId = new StringBuilder();
            string md2_typeString = "";
            string md2_filenameString = "";
            string md2_encodingString = "";
            string md2_cacheIdString = "";
            string md2_htmlContentType = "";
            string md2_htmlFileName = "";
            string md2_htmlTransferEncode = "";
            string md2_htmlCacheId = "";
            string md1_time_date1;
            string md1_time_date2;
            string md1_time_date3;
            int attachmentCount = 0;
            string srcMessagePath = AppCommon.GetSrcMessagePath(id, eml);
            // The cached copy must exist, since it carries the X-SolvoZa-PartCacheId fields that
            // decide which parts are listed.
            AwMessageRead ext_read = new AwMessageRead(AwFileProcessing.ReadText(GetSrcMessageCachePath(id, eml), enc), enc);
            if (ext_read.Body.PartMessages == null) {
                string md2_htmlContentTypeX = ext_read.Header.GetFieldValue("Content-Type");
                // Only the media type is kept, lower-cased: Text/HTML; charset=x becomes
                // text/html.
                md2_htmlContentType = md2_htmlContentTypeX.Split(new char[] { ';' })[0].Trim().ToLower();
                md2_htmlFileName = ext_read.Header.Filename;
                if (md2_htmlFileName == "") {
                    md2_htmlFileName = ext_read.Header.Name;
                }
                // An unnamed HTML body is listed as 1-HTML.htm.
                if (md2_htmlFileName == "" && md2_htmlContentType == "text/html") {
                    md2_htmlFileName = AppCommon.GetFileNameFromContentType(md2_htmlContentType, 1);
                }
                md2_htmlTransferEncode = ext_read.Header.GetFieldValue("Content-Transfer-Encoding");
                md2_htmlCacheId = ext_read.Header.GetFieldValue("X-SolvoZa-PartCacheId");
                // A part is listed only when it has both a name and a cache id; an inline plain
                // body has no cache id and is left out.
                if (md2_htmlFileName != "" && md2_htmlCacheId != "") {
                    md2_type.Append(md2_htmlContentType + "\t");
                    md2_filename.Append(md2_htmlFileName + "\t");
                    md2_encoding.Append(md2_htmlTransferEncode + "\t");
                    md2_cacheId.Append(md2_htmlCacheId + "\t");
                }
                // Generated names do not count here; only a real Filename or Name marks an
                // attachment.
                if (ext_read.Header.Filename != "" || ext_read.Header.Name != "") {
                    attachmentCount++;
                }
            } else {
                // isUnknownTextPart turns true at the first part left unlisted, such as the inline
                // display text, and from then on unnamed parts get generated names, in step with
                // createCacheMessage_ReadPartMessage, which sends those parts to part files.
                // htmlFileCount numbers both kinds together, so an unnamed HTML part followed by
                // an unnamed plain text part gives 1-HTML.htm and 2-text-plain.txt.
                bool isUnknownTextPart = false;
                int htmlFileCount = 0;
                for (int mi = 0; mi < ext_read.Body.PartMessages.Length; mi++) {
                    string md2_htmlContentTypeX = ext_read.Body.PartMessages[mi].Header.GetFieldValue("Content-Type");
                    md2_htmlContentType = md2_htmlContentTypeX.Split(new char[] { ';' })[0].Trim().ToLower();
                    md2_htmlFileName = ext_read.Body.PartMessages[mi].Header.Filename;
                    if (md2_htmlFileName == "") {
                        md2_htmlFileName = ext_read.Body.PartMessages[mi].Header.Name;
                    }
                    if (md2_htmlFileName == "" && md2_htmlContentType == "text/html") {
                        htmlFileCount++;
                        md2_htmlFileName = AppCommon.GetFileNameFromContentType(md2_htmlContentType, htmlFileCount);
                    }
                    if (md2_htmlFileName == "") {
                        if (isUnknownTextPart == true) {
                            htmlFileCount++;
                            md2_htmlFileName = AppCommon.GetFileNameFromContentType(md2_htmlContentType, htmlFileCount);
                        }
                    }
                    md2_htmlTransferEncode = ext_read.Body.PartMessages[mi].Header.GetFieldValue("Content-Transfer-Encoding");
                    md2_htmlCacheId = ext_read.Body.PartMessages[mi].Header.GetFieldValue("X-SolvoZa-PartCacheId");
                    if (md2_htmlFileName != "" && md2_htmlCacheId != "") {
                        md2_type.Append(md2_htmlContentType + "\t");
                        md2_filename.Append(md2_htmlFileName + "\t");
                        md2_encoding.Append(md2_htmlTransferEncode + "\t");
                        md2_cacheId.Append(md2_htmlCacheId + "\t");
                    } else {
                        isUnknownTextPart = true;
                    }
                    if (ext_read.Body.PartMessages[mi].Header.Filename != "" || ext_read.Body.PartMessages[mi].Header.Name != "") {
                        attachmentCount++;
                    }
                }
            }
            // The trailing tab is cut, so text/html, tab, image/png, tab becomes text/html, tab,
            // image/png; empty lists stay empty strings.
            if (0 < md2_type.Length) md2_typeString = md2_type.ToString(0, md2_type.Length - 1);
            if (0 < md2_filename.Length) md2_filenameString = md2_filename.ToString(0, md2_filename.Length - 1);
            if (0 < md2_encoding.Length) md2_encodingString = md2_encoding.ToString(0, md2_encoding.Length - 1);
            if (0 < md2_cacheId.Length) md2_cacheIdString = md2_cacheId.ToString(0, md2_cacheId.Length - 1);
            // Rows.Find searches the table's primary key, so the md2 table needs one keyed by the
            // message id; a missing row is added and an existing one updated.
            DataRow view_row2 = AppCommon.DvMd2.Table.Rows.Find(id);
            if (view_row2 == null) {
                view_row2 = AppCommon.DvMd2.Table.NewRow();
                view_row2.BeginEdit();
                    view_row2["md2_id"] = id;
                    view_row2["md2_text"] = ext_read.Body.DisplayText;
                    view_row2["md2_type"] = md2_typeString;
                    view_row2["md2_filename"] = md2_filenameString;
                    view_row2["md2_encoding"] = md2_encodingString;
                    view_row2["md2_cacheid"] = md2_cacheIdString;
                view_row2.EndEdit();
                AppCommon.DvMd2.Table.Rows.Add(view_row2);
            } else {
                view_row2.BeginEdit();
                    view_row2["md2_text"] = ext_read.Body.DisplayText;
                    view_row2["md2_type"] = md2_typeString;
                    view_row2["md2_filename"] = md2_filenameString;
                    view_row2["md2_encoding"] = md2_encodingString;
                    view_row2["md2_cacheid"] = md2_cacheIdString;
                view_row2.EndEdit();
            }
            // md2 is saved before md1 is touched.
            AppCommon.DbExDataMd2.Update();
            string md1_from = ext_read.Header.From;
            string md1_sender = ext_read.Header.Sender;
            string md1_replyTo = ext_read.Header.Reply_To;
            string md1_to = ext_read.Header.To;
            string md1_cc = ext_read.Header.Cc;
            string md1_bcc = ext_read.Header.Bcc;
            string md1_subject = ext_read.Header.Subject;
            // md1_date1 is the Date header in local time, and a missing or unparsable date falls
            // back to the current time. Dates are stored through DateTime.ToString, so their
            // format follows the current culture.
            if (ext_read.Header.Date != "") {
                try {
                    DateTime ctm = AppCommon.GetLocalDateTime(ext_read.Header.Date);
                    md1_time_date1 = ctm.ToString();

                } catch{
                    DateTime ctm = DateTime.Now;
                    md1_time_date1 = ctm.ToString();
                }
            } else {
                DateTime ctm = DateTime.Now;
                md1_time_date1 = ctm.ToString();
            }
            // A last received date marks a received message: md1_date2 is that date in local time,
            // or MaxDate when it cannot be parsed, and md1_date3 is the source file's last write
            // time. Without a received date both are MaxDate.
            bool hasReceivedInfo = false;
            if (ext_read.Header.LastReceivedDate != "") {
                try {
                    DateTime ctm = AppCommon.GetLocalDateTime(ext_read.Header.LastReceivedDate);
                    md1_time_date2 = ctm.ToString();
                } catch {
                    md1_time_date2 = AppCommon.MaxDate.ToString();
                }            
                md1_time_date3 = AwFileProcessing.GetLastWriteTime(srcMessagePath).ToString();
                hasReceivedInfo = true;
            } else {
                md1_time_date2 = AppCommon.MaxDate.ToString();
                md1_time_date3 = AppCommon.MaxDate.ToString();
            }
            bool md1_attachment = false;
            if (0 < attachmentCount) {
                md1_attachment = true;
            }

            // Same lookup-or-add by primary key as for md2.
            DataRow view_row1 = AppCommon.DvMd1.Table.Rows.Find(id);
            if (view_row1 == null) {
                view_row1 = AppCommon.DvMd1.Table.NewRow();
                view_row1.BeginEdit();
                    view_row1["md1_id"] = id;
                    view_row1["md1_from"] = md1_from;
                    view_row1["md1_sender"] = md1_sender;
                    view_row1["md1_replyto"] = md1_replyTo;
                    view_row1["md1_to"] = md1_to;
                    view_row1["md1_cc"] = md1_cc;
                    view_row1["md1_bcc"] = md1_bcc;
                    view_row1["md1_subject"] = md1_subject;
                    view_row1["md1_messageid"] = ext_read.Header.Message_Id;
                    view_row1["md1_inreplyto"] = ext_read.Header.In_Reply_To;
                    view_row1["md1_references"] = ext_read.Header.References;
                    view_row1["md1_date1"] = md1_time_date1;
                    view_row1["md1_date2"] = md1_time_date2;
                    view_row1["md1_date3"] = md1_time_date3;
                    view_row1["md1_size"] = AwFileProcessing.GetSize(srcMessagePath);
                    view_row1["md1_attachment"] = md1_attachment;
                    // These flags are set only on new rows, so an update keeps whatever values
                    // they hold. A received message starts unopened and neither editable nor
                    // sendable; any other starts opened and editable, and sendable only under the
                    // Send node. Outside that node md1_permitsend is not assigned here.
                    if (hasReceivedInfo == true) {
                        view_row1["md1_opened"] = false;
                        view_row1["md1_permitedit"] = false;
                        view_row1["md1_permitsend"] = false;
                    } else {
                        view_row1["md1_opened"] = true;
                        view_row1["md1_permitedit"] = true;
                        if (nodeId == AppSystemNodeId.Send) {
                            view_row1["md1_permitsend"] = true;
                        }
                    }
                    view_row1["md1_nodeid"] = nodeId;
                view_row1.EndEdit();
                AppCommon.DvMd1.Table.Rows.Add(view_row1);
            } else {
                view_row1.BeginEdit();
                    view_row1["md1_from"] = md1_from;
                    view_row1["md1_sender"] = md1_sender;
                    view_row1["md1_replyto"] = md1_replyTo;
                    view_row1["md1_to"] = md1_to;
                    view_row1["md1_cc"] = md1_cc;
                    view_row1["md1_bcc"] = md1_bcc;
                    view_row1["md1_subject"] = md1_subject;
                    view_row1["md1_messageid"] = ext_read.Header.Message_Id;
                    view_row1["md1_inreplyto"] = ext_read.Header.In_Reply_To;
                    view_row1["md1_references"] = ext_read.Header.References;
                    view_row1["md1_date1"] = md1_time_date1;
                    view_row1["md1_date2"] = md1_time_date2;
                    view_row1["md1_date3"] = md1_time_date3;
                    view_row1["md1_size"] = AwFileProcessing.GetSize(srcMessagePath);
                    view_row1["md1_attachment"] = md1_attachment;
                    // nodeId is written on update as well, so the row takes the node passed in
                    // this call.
                    view_row1["md1_nodeid"] = nodeId;
                view_row1.EndEdit();
            }
            AppCommon.DbExDataMd1.Update();
        }
        /// <summary>
        /// Indexes 0 and 3 both give RFC2231, 1 gives B and 2 gives Q; other values keep the
        /// current type.
        /// </summary>
        public static void SetupParameterEncoding() {
            switch (AppCommon.ParameterEncodingIndex) {
                case 0:  //RFC2231
                    AppCommon.ParameterEncodingType = AwHeaderEncodingType.RFC2231;
                    break;
                case 1: //Base64
                    AppCommon.ParameterEncodingType = AwHeaderEncodingType.B;
                    break;
                case 2: //Quoted Printable
                    AppCommon.ParameterEncodingType = AwHeaderEncodingType.Q;
                    break;
                case 3:
                    AppCommon.ParameterEncodingType = AwHeaderEncodingType.RFC2231;
                    break;
            }
        }
    }
}

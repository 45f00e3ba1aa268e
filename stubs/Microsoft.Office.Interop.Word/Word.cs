// Stand-in for Word's primary interop assembly (Microsoft.Office.Interop.Word), which only an
// installed Word provides. It holds the members and enum values the Outlook add-in (002) calls.
// A document is its text: Documents.Open reads .docx (Open XML SDK), Word 97-2003 .doc (the piece
// table, OpenMcdf), RTF and plain text, and opens Office's password-encrypted documents (agile
// encryption) with the right password; a wrong one fails with German Word's message "Falsches
// Kennwort". Save writes the document back without its password, ExportAsFixedFormat writes a real
// PDF of the text (PdfPig).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using OpenMcdf;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using OpenXml = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17 }

    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }

    public enum WdExportRange { wdExportAllDocument = 0 }

    public enum WdExportItem { wdExportDocumentContent = 0 }

    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }

    public class Application
    {
        public Documents Documents { get; } = new Documents();

        /// <summary>
        /// Word's Quit saves or discards each open document according to SaveChanges before it
        /// exits; this stub only closes them, and Close ignores the argument, so nothing is saved
        /// here.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (var document in Documents.Open_.ToList())
            {
                document.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
            }
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Documents
    {
        internal readonly List<Document> Open_ = new List<Document>();

        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            var path = (string)FileName;
            if (!File.Exists(path)) throw new COMException("Die Datei wurde nicht gefunden. (" + path + ")");

            // Of the arguments, only FileName and PasswordDocument are used; ReadOnly, Format,
            // Visible, OpenAndRepair and the rest are ignored, where Word honours them.
            var document = new Document(path, File.ReadAllBytes(path), PasswordDocument as string);
            document.Documents = this;
            Open_.Add(document);
            return document;
        }
    }

    public class Document
    {
        private static readonly byte[] ZipSignature = { 0x50, 0x4B, 0x03, 0x04 };
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0 };

        private readonly string _path;
        private readonly byte[] _content;
        private readonly Format _format;
        private bool _changed;

        private enum Format { Docx, Doc, Rtf, Text }

        /// <summary>A new blank document.</summary>
        public Document()
        {
            _format = Format.Docx;
            Text = string.Empty;
        }

        internal Document(string path, byte[] content, string password)
        {
            _path = path;
            if (StartsWith(content, CompoundFileSignature))
            {
                using (var root = RootStorage.Open(new MemoryStream(content), StorageModeFlags.None))
                {
                    if (root.ContainsEntry("EncryptedPackage"))
                    {
                        content = AgileDecryption.Decrypt(root, password);
                    }
                    else if (root.ContainsEntry("WordDocument"))
                    {
                        _format = Format.Doc;
                        Text = BinaryDocText(root);
                    }
                }
            }

            _content = content;
            if (StartsWith(content, ZipSignature))
            {
                _format = Format.Docx;
                using (var document = WordprocessingDocument.Open(new MemoryStream(content), false))
                {
                    var body = document.MainDocumentPart?.Document.Body;
                    Text = body == null ? string.Empty : string.Join("\r", body.Descendants<OpenXml.Paragraph>().Select(p => p.InnerText));
                }
            }
            else if (_format != Format.Doc)
            {
                var text = System.Text.Encoding.Default.GetString(content);
                _format = text.StartsWith("{\\rtf") ? Format.Rtf : Format.Text;
                Text = _format == Format.Rtf ? RtfText(text) : text;
            }
        }

        internal Documents Documents { get; set; }

        /// <summary>The document's text, paragraphs ended by "\r" as in Word.</summary>
        internal string Text { get; private set; }

        /// <summary>Setting null (or "") removes the password; Save then writes the document open.</summary>
        public string Password
        {
            // Word sets this as the password needed to open the document; here any value, a real
            // password as much as null or an empty string, only marks the document changed, and
            // Save never writes a password.
            set { _changed = true; }
        }

        public Range Range(object Start = null, object End = null)
        {
            return new Range(this, Start == null ? 0 : Convert.ToInt32(Start), End == null ? Text.Length : Convert.ToInt32(End));
        }

        internal void Replace(int start, int end, string text)
        {
            Text = Text.Substring(0, start) + text + Text.Substring(end);
            _changed = true;
        }

        /// <summary>
        /// Writes the document back to its file. Unchanged text keeps the file's own content (without
        /// the encryption it was opened through); changed text is written in the document's format.
        /// </summary>
        public void Save()
        {
            if (_path == null) throw new COMException("Das Dokument hat noch keinen Dateinamen.");
            // Word keeps an encrypted file encrypted when its password is left alone; here an
            // unchanged document opened through agile encryption is written from its decrypted
            // bytes, so its password is lost.
            if (!_changed || _format == Format.Docx && Text == TextOf(_content))
            {
                File.WriteAllBytes(_path, _content);
                return;
            }

            if (_format == Format.Text)
            {
                File.WriteAllText(_path, Text, System.Text.Encoding.Default);
                return;
            }

            // Word keeps a document's file format on Save; here a changed .doc or RTF document is
            // rewritten as a .docx package under its old file name, and any changed document keeps
            // only its paragraphs of plain text, without formatting, images or other parts.
            using (var document = WordprocessingDocument.Create(_path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var paragraphs = Text.Split('\r').Select(line => new OpenXml.Paragraph(new OpenXml.Run(new OpenXml.Text(line) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
                document.AddMainDocumentPart().Document = new OpenXml.Document(new OpenXml.Body(paragraphs));
            }
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // Word's Close saves, discards or asks according to SaveChanges; this stub ignores all
            // three arguments and only drops the document from the open list, so unsaved changes
            // are lost.
            Documents?.Open_.Remove(this);
        }

        /// <summary>Writes the document's text as an A4 PDF, one line of text per line.</summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport = false,
            WdExportOptimizeFor OptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange Range = WdExportRange.wdExportAllDocument,
            int From = 1, int To = 1, WdExportItem Item = WdExportItem.wdExportDocumentContent, bool IncludeDocProps = false, bool KeepIRM = true,
            WdExportCreateBookmarks CreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks, bool DocStructureTags = true,
            bool BitmapMissingFonts = true, bool UseISO19005_1 = false, object FixedFormatExtClassPtr = null)
        {
            // Word exports the laid-out document; this stub ignores every argument but
            // OutputFileName, so OpenAfterExport, page ranges and the other options have no
            // effect, and it sets only the plain text in one font, wrapped at 95 characters.
            const double fontSize = 10, lineHeight = 13, margin = 56;

            var builder = new PdfDocumentBuilder();
            var fontFile = FindFontFile();
            var font = fontFile != null ? builder.AddTrueTypeFont(File.ReadAllBytes(fontFile)) : builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            foreach (var line in Text.Replace("\r\n", "\r").Replace('\n', '\r').Split('\r').SelectMany(Wrap))
            {
                if (page == null || y < margin)
                {
                    page = builder.AddPage(PageSize.A4);
                    y = page.PageSize.Height - margin;
                }

                var printable = fontFile != null ? line : new string(line.Select(c => c < 128 ? c : '?').ToArray());
                printable = Regex.Replace(printable.Replace('\t', ' '), @"\p{C}", string.Empty);
                try
                {
                    if (printable.Trim().Length > 0) page.AddText(printable, fontSize, new PdfPoint(margin, y), font);
                }
                catch (InvalidOperationException)
                {
                    // A character the font lacks; the line is printed without what isn't plain ASCII.
                    page.AddText(new string(printable.Select(c => c < 128 ? c : '?').ToArray()), fontSize, new PdfPoint(margin, y), font);
                }
                y -= lineHeight;
            }

            if (page == null) builder.AddPage(PageSize.A4);
            File.WriteAllBytes(OutputFileName, builder.Build());
        }

        private static IEnumerable<string> Wrap(string line)
        {
            const int width = 95;
            while (line.Length > width)
            {
                var cut = line.LastIndexOf(' ', width);
                if (cut <= 0) cut = width;
                yield return line.Substring(0, cut);
                line = line.Substring(cut).TrimStart(' ');
            }

            yield return line;
        }

        /// <summary>Arial on Windows, DejaVu Sans elsewhere; null falls back to Helvetica.</summary>
        private static string FindFontFile()
        {
            var candidates = new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"
            };
            return candidates.FirstOrDefault(File.Exists);
        }

        private static bool StartsWith(byte[] content, byte[] signature)
        {
            return content.Length >= signature.Length && signature.Select((b, i) => content[i] == b).All(x => x);
        }

        private static string TextOf(byte[] docx)
        {
            using (var document = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                var body = document.MainDocumentPart?.Document.Body;
                return body == null ? string.Empty : string.Join("\r", body.Descendants<OpenXml.Paragraph>().Select(p => p.InnerText));
            }
        }

        /// <summary>Plain text of RTF: groups of fonts, colours and pictures dropped, controls removed.</summary>
        private static string RtfText(string rtf)
        {
            var text = Regex.Replace(rtf, @"\{\\(\*|fonttbl|colortbl|stylesheet|info|pict)[^{}]*(\{[^{}]*\}[^{}]*)*\}", string.Empty);
            text = Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            text = Regex.Replace(text, @"\\u(-?\d+)\??", m => ((char)(short)int.Parse(m.Groups[1].Value)).ToString());
            text = Regex.Replace(text, @"\\(par|line)\b ?", "\r");
            text = Regex.Replace(text, @"\\tab\b ?", "\t");
            text = Regex.Replace(text, @"\\[a-zA-Z]+-?\d* ?", string.Empty);
            text = Regex.Replace(text, @"\\([\\{}])", "$1").Replace("{", string.Empty).Replace("}", string.Empty);
            return text.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Trim();
        }

        /// <summary>
        /// Text of a Word 97-2003 document from its piece table (the Clx in the table stream). An
        /// encrypted one can't be read and reports a wrong password, as German Word does.
        /// </summary>
        private static string BinaryDocText(RootStorage root)
        {
            byte[] wordDocument = ReadStream(root, "WordDocument");
            var flags = BitConverter.ToUInt16(wordDocument, 0x0A);
            if ((flags & 0x0100) != 0) throw new COMException("Falsches Kennwort.");

            var table = ReadStream(root, (flags & 0x0200) != 0 ? "1Table" : "0Table");
            var fcClx = BitConverter.ToInt32(wordDocument, 0x01A2);
            var position = fcClx;
            while (table[position] == 0x01) position += 3 + BitConverter.ToInt16(table, position + 1);
            var lcb = BitConverter.ToInt32(table, position + 1);
            var plcPcd = position + 5;
            var count = (lcb - 4) / 12;

            var text = new StringBuilder();
            for (var i = 0; i < count; i++)
            {
                var cpStart = BitConverter.ToInt32(table, plcPcd + i * 4);
                var cpEnd = BitConverter.ToInt32(table, plcPcd + (i + 1) * 4);
                var fc = BitConverter.ToUInt32(table, plcPcd + (count + 1) * 4 + i * 8 + 2);
                var compressed = (fc & 0x40000000) != 0;
                var offset = (int)(fc & 0x3FFFFFFF);
                text.Append(compressed
                    ? System.Text.Encoding.GetEncoding(1252).GetString(wordDocument, offset / 2, cpEnd - cpStart)
                    : System.Text.Encoding.Unicode.GetString(wordDocument, offset, (cpEnd - cpStart) * 2));
            }

            return Regex.Replace(text.ToString(), @"[\x00-\x08\x0B\x0C\x0E-\x1F]", string.Empty);
        }

        internal static byte[] ReadStream(Storage storage, string name)
        {
            using (var stream = storage.OpenStream(name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    public class Range
    {
        private readonly Document _document;
        private readonly int _start;
        private readonly int _end;

        internal Range(Document document, int start, int end)
        {
            _document = document;
            _start = Math.Min(start, document.Text.Length);
            _end = Math.Min(Math.Max(end, _start), document.Text.Length);
        }

        public string Text
        {
            get => _document.Text.Substring(_start, _end - _start);
            set => _document.Replace(_start, _end, value ?? string.Empty);
        }

        public void InsertBefore(string Text) => _document.Replace(_start, _start, Text);
    }

    /// <summary>
    /// Office's agile encryption (MS-OFFCRYPTO 2.3.4.10 to 2.3.4.15): the password's key opens the
    /// package's secret key, which decrypts the package in 4096-byte segments.
    /// </summary>
    internal static class AgileDecryption
    {
        private static readonly byte[] VerifierInputBlockKey = { 0xFE, 0xA7, 0xD2, 0x76, 0x3B, 0x4B, 0x9E, 0x79 };
        private static readonly byte[] VerifierHashBlockKey = { 0xD7, 0xAA, 0x0F, 0x6D, 0x30, 0x61, 0x34, 0x4E };
        private static readonly byte[] SecretKeyBlockKey = { 0x14, 0x6E, 0x0B, 0xE7, 0xAB, 0xAC, 0xD0, 0xD6 };

        public static byte[] Decrypt(RootStorage root, string password)
        {
            var info = Document.ReadStream(root, "EncryptionInfo");
            if (BitConverter.ToUInt16(info, 0) != 4 || BitConverter.ToUInt16(info, 2) != 4 || password == null) throw new COMException("Falsches Kennwort.");

            var xml = XDocument.Parse(System.Text.Encoding.UTF8.GetString(info, 8, info.Length - 8));
            var keyData = xml.Root.Elements().First(e => e.Name.LocalName == "keyData");
            var encryptedKey = xml.Descendants().First(e => e.Name.LocalName == "encryptedKey");

            using (var hash = HashAlgorithm.Create((string)encryptedKey.Attribute("hashAlgorithm")))
            {
                var salt = Convert.FromBase64String((string)encryptedKey.Attribute("saltValue"));
                var keyBytes = (int)encryptedKey.Attribute("keyBits") / 8;
                var hashSize = (int)encryptedKey.Attribute("hashSize");
                var h = hash.ComputeHash(salt.Concat(System.Text.Encoding.Unicode.GetBytes(password)).ToArray());
                for (var i = 0; i < (int)encryptedKey.Attribute("spinCount"); i++)
                {
                    h = hash.ComputeHash(BitConverter.GetBytes(i).Concat(h).ToArray());
                }

                byte[] Key(byte[] blockKey) => Fit(hash.ComputeHash(h.Concat(blockKey).ToArray()), keyBytes, 0x36);

                var verifierInput = AesCbc(Key(VerifierInputBlockKey), salt, Convert.FromBase64String((string)encryptedKey.Attribute("encryptedVerifierHashInput")));
                var verifierHash = AesCbc(Key(VerifierHashBlockKey), salt, Convert.FromBase64String((string)encryptedKey.Attribute("encryptedVerifierHashValue")));
                var expected = hash.ComputeHash(Fit(verifierInput, salt.Length, 0));
                if (!expected.SequenceEqual(Fit(verifierHash, hashSize, 0))) throw new COMException("Falsches Kennwort.");

                var secretKey = Fit(AesCbc(Key(SecretKeyBlockKey), salt, Convert.FromBase64String((string)encryptedKey.Attribute("encryptedKeyValue"))), keyBytes, 0);
                var keySalt = Convert.FromBase64String((string)keyData.Attribute("saltValue"));
                var blockSize = (int)keyData.Attribute("blockSize");

                var package = Document.ReadStream(root, "EncryptedPackage");
                var size = BitConverter.ToInt64(package, 0);
                var result = new MemoryStream();
                for (int offset = 8, segment = 0; offset < package.Length; offset += 4096, segment++)
                {
                    var iv = Fit(hash.ComputeHash(keySalt.Concat(BitConverter.GetBytes(segment)).ToArray()), blockSize, 0x36);
                    var block = package.Skip(offset).Take(Math.Min(4096, package.Length - offset)).ToArray();
                    var plain = AesCbc(secretKey, iv, block);
                    result.Write(plain, 0, plain.Length);
                }

                return result.ToArray().Take((int)size).ToArray();
            }
        }

        private static byte[] Fit(byte[] bytes, int length, byte padding)
        {
            return bytes.Length >= length ? bytes.Take(length).ToArray() : bytes.Concat(Enumerable.Repeat(padding, length - bytes.Length)).ToArray();
        }

        private static byte[] AesCbc(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = Fit(iv, 16, 0x36);
                using (var decryptor = aes.CreateDecryptor())
                {
                    var length = data.Length - data.Length % 16;
                    return decryptor.TransformFinalBlock(data, 0, length);
                }
            }
        }
    }
}

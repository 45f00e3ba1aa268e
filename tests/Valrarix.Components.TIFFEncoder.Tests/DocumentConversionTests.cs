/*
 * Checks that converting a password-protected PDF with a wrong password raises
 * EncryptedFileException. PdfPig writes a one-page PDF, an external gs process re-writes it with
 * owner and user passwords, and RagGhostScriptWrapper then converts it using the gswin32c.exe
 * under racsys in the output directory. Each test works in its own temporary directory, deleted in
 * Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Valrarix.Components.GlobalTypes.Exceptions;
using Xunit;

namespace Valrarix.Components.TIFFEncoder.Tests
{
    public class DocumentConversionTests : IDisposable
    {
        private static readonly string GhostScriptExePath = Path.Combine(AppContext.BaseDirectory, "racsys", "gswin32c.exe");

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tiffenc-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ConvertPdfToTiffWithAWrongPasswordThrowsEncryptedFileException()
        {
            var pdf = Path.Combine(_dir, "locked.pdf");
            // The user password is secret, so opening with wrong must fail.
            RunGs("-q -sDEVICE=pdfwrite -sOwnerPassword=owner -sUserPassword=secret -o \"" + pdf + "\" \"" + WritePdf("open.pdf") + "\"");

            Assert.Throws<EncryptedFileException>(() => new RagGhostScriptWrapper(GhostScriptExePath).ConvertPdfToTiff(pdf, "locked.pdf", _dir, "wrong"));
        }

        private string WritePdf(string name)
        {
            var builder = new PdfDocumentBuilder();
            builder.AddPage(PageSize.A4).AddText("Seite 1", 12, new PdfPoint(72, 720), builder.AddStandard14Font(Standard14Font.Helvetica));
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>
        /// Starts gs found on the PATH with the given arguments, waits for it, and fails the test
        /// on any non-zero exit code.
        /// </summary>
        private static void RunGs(string arguments)
        {
            using (var gs = Process.Start("gs", arguments))
            {
                gs.WaitForExit();
                Assert.Equal(0, gs.ExitCode);
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Valrarix.Components.GlobalTypes.Exceptions;
using Valrarix.Components.TiffLib;
using Xunit;

namespace Valrarix.Components.TIFFEncoder.Tests
{
    public class DocumentConversionTests : IDisposable
    {
        private static readonly string GhostScriptExePath = Path.Combine(AppContext.BaseDirectory, "racsys", "gswin32c.exe");

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tiffenc-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ConvertPdfToTiffWritesOneTiffPerPage()
        {
            var pdf = WritePdf("mail.pdf", 2);

            new RagGhostScriptWrapper(GhostScriptExePath).ConvertPdfToTiff(pdf, "mail.pdf", _dir);

            Assert.Equal(new[] { "mail_TIF1.tif", "mail_TIF2.tif" }, Directory.GetFiles(_dir, "*.tif").Select(Path.GetFileName).OrderBy(n => n));
            using (var page = Image.FromFile(Path.Combine(_dir, "mail_TIF1.tif")))
            {
                Assert.Equal(ImageFormat.Tiff, page.RawFormat);
            }
        }

        [Fact]
        public void ConvertPdfToTiffWithAWrongPasswordThrowsEncryptedFileException()
        {
            var pdf = Path.Combine(_dir, "locked.pdf");
            RunGs("-q -sDEVICE=pdfwrite -sOwnerPassword=owner -sUserPassword=secret -o \"" + pdf + "\" \"" + WritePdf("open.pdf", 1) + "\"");

            Assert.Throws<EncryptedFileException>(() => new RagGhostScriptWrapper(GhostScriptExePath).ConvertPdfToTiff(pdf, "locked.pdf", _dir, "wrong"));
        }

        [Fact]
        public void ConvertPdfToTiffOfABrokenFileThrowsWithTheDisplayName()
        {
            var broken = Path.Combine(_dir, "broken.pdf");
            File.WriteAllText(broken, "no pdf");

            var e = Assert.Throws<Exception>(() => new RagGhostScriptWrapper(GhostScriptExePath).ConvertPdfToTiff(broken, "Anhang.pdf", _dir));

            Assert.Contains("'Anhang.pdf'", e.Message);
        }

        [Fact]
        public void ConvertImageToTiffWritesATiff()
        {
            var png = Path.Combine(_dir, "bild.png");
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.SetPixel(3, 4, Color.Red);
                bitmap.Save(png, ImageFormat.Png);
            }
            var tif = Path.Combine(_dir, "bild.tif");

            RagTiffEncoder.ConvertImageToTiff(png, tif);

            using (var image = (Bitmap)Image.FromFile(tif))
            {
                Assert.Equal(ImageFormat.Tiff, image.RawFormat);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(3, 4).ToArgb());
            }
        }

        [Fact]
        public void SplitWritesOneSinglePageTiffPerPage()
        {
            var tif = Path.Combine(_dir, "scan.tif");
            RunGs("-q -sDEVICE=tiffg4 -r72 -o \"" + tif + "\" \"" + WritePdf("scan.pdf", 3) + "\"");
            var target = Directory.CreateDirectory(Path.Combine(_dir, "pages")).FullName;

            new TiffFile(tif).Split(target);

            var pages = Directory.GetFiles(target);
            Assert.Equal(3, pages.Length);
            Assert.All(pages, f =>
            {
                using (var page = Image.FromFile(f))
                {
                    Assert.Equal(1, page.GetFrameCount(FrameDimension.Page));
                }
            });
            Assert.Equal(3, pages.Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).Distinct().Count());
        }

        private string WritePdf(string name, int pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            for (var i = 1; i <= pages; i++)
            {
                builder.AddPage(PageSize.A4).AddText("Seite " + i, 12, new PdfPoint(72, 720), font);
            }
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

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

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Valrarix.Components.TiffLib
{
    /// <summary>
    /// Eine (mehrseitige) TIFF-Datei.
    /// </summary>
    public class TiffFile
    {
        private readonly string _fileName;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fileName">Pfad und Name der TIFF-Datei</param>
        public TiffFile(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Schreibt jede Seite der Datei als einseitige TIFF-Datei in das Zielverzeichnis
        /// ({Name}_0001.tif, {Name}_0002.tif, ...).
        /// </summary>
        /// <param name="targetDirectory">Das Zielverzeichnis</param>
        public void Split(string targetDirectory)
        {
            var name = Path.GetFileNameWithoutExtension(_fileName);
            using (var image = new Bitmap(_fileName))
            {
                var pageCount = image.GetFrameCount(FrameDimension.Page);
                for (var page = 0; page < pageCount; page++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, page);
                    // Nur die aktive Seite kopieren; Save der ganzen Datei schreibt unter libgdiplus alle Seiten
                    using (var singlePage = image.Clone(new Rectangle(0, 0, image.Width, image.Height), image.PixelFormat))
                    {
                        singlePage.Save(Path.Combine(targetDirectory, name + "_" + (page + 1).ToString("D4") + ".tif"), ImageFormat.Tiff);
                    }
                }
            }
        }
    }
}

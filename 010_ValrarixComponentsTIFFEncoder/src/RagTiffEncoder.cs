using System;
using System.Drawing.Imaging;
using System.Linq;

namespace Valrarix.Components.TIFFEncoder
{
    /// <summary>
    /// Klasse enthält Methoden zum Konvertieren von Grafikdateien in TIFF-Dateien.
    /// </summary>
    public class RagTiffEncoder
    {
        /// <summary>
        /// Kontrolliert, ob der übergebene TiffEncoder nicht null ist.
        /// </summary>
        /// <param name="tiffEncoder">
        /// Der zu kontrollierende TiffEncoder.
        /// </param>
        private static void CheckEncoder(ImageCodecInfo tiffEncoder)
        {
            if (tiffEncoder == null)
            {
                throw new Exception("Tiff Encoder not found.");
            }
        }

        /// <summary>
        /// Conversion der angegebenen Grafik nach Tiff (LZW-Kompression)
        /// </summary>
        /// <param name="inputFilePath">Der vollständige Pfad der zu konvertierenden Datei.</param>
        /// <param name="outputFilePath">Der vollständige Pfad der Ausgabedatei.</param>
        public static void ConvertImageToTiff(string inputFilePath, string outputFilePath)
        {
            // Grafikdatei laden
            using (var source = System.Drawing.Image.FromFile(inputFilePath))
            {
                ImageCodecInfo tiffEncoder = GetEncoder(ImageFormat.Tiff);

                // Stops before saving, so no output file is created when no TIFF codec is
                // registered.
                CheckEncoder(tiffEncoder);

                EncoderParameters codecParams = new EncoderParameters(1);
                // Only one parameter is passed: LZW compression. Color depth and the other
                // settings keep the encoder's defaults.
                codecParams.Param[0] = new EncoderParameter(Encoder.Compression,
                    (long)EncoderValue.CompressionLZW);

                // Datei im Tiff Format inkl Kompression LZW sichern
                source.Save(outputFilePath, tiffEncoder, codecParams);
            }
        }

        /// <summary>
        /// Hilfsmethode für ConvertImageToTiff, holt den gewünschten ImageCodec.
        /// </summary>
        /// <param name="format">Das benötigte ImageFormat.</param>
        /// <returns>Das entsprechende ImageCodecInfo.</returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Looks in the decoder list but compares FormatID with the TIFF format GUID. Returns
            // null if nothing matches, and CheckEncoder turns that null into an exception.
            return ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == format.Guid);
        }
    }
}

/*
 * Offers three fixed TIFF conversion presets, each with a format, a resolution and total and
 * per-file size limits in MB, next to an integer Quality setting. DisplayText builds a readable
 * label for a preset.
 */
using System.Windows;
using Valrarix.Aktenfinder.Views;
using System.Windows.Controls;

namespace Valrarix.Aktenfinder.Models
{
    public sealed class FileConvert
    {
        public int Quality { get; set; } = 0;
        public FileConvertPreset High { get; } = new FileConvertPreset("tiff24nc", 300, 500, 100);
        public FileConvertPreset Mid { get; } = new FileConvertPreset("tiff12nc", 300, 350, 70);
        public FileConvertPreset Low { get; } = new FileConvertPreset("tiffgray", 300, 250, 50);

        public sealed class FileConvertPreset
        {
            public string TiffFileFormat { get; set; }
            public int ResolutionDpi { get; set; }
            public int MaxSizeTotalMb { get; set; }
            public int MaxSizeFileMb { get; set; }

            /// <summary>
            /// The arguments map in order: format, dpi, total MB, per-file MB.
            /// </summary>
            public FileConvertPreset(string tiff, int dpi, int total, int size)
            {
                TiffFileFormat = tiff;
                ResolutionDpi = dpi;
                MaxSizeTotalMb = total;
                MaxSizeFileMb = size;
            }

            /// <summary>
            /// Example: Mid.DisplayText("Mid") gives "Mid (12 bit RGB, 300 dpi, 350 MB/70 MB)". An
            /// unknown format string is shown as it is.
            /// </summary>
            public string DisplayText(string preset)
            {
                var mode = TiffFileFormat switch
                {
                    "tiff24nc" => "24 bit RGB",
                    "tiff12nc" => "12 bit RGB",
                    "tiffgray" => "8 bit gray",
                    _ => TiffFileFormat
                };
                return $"{preset} ({mode}, {ResolutionDpi} dpi, {MaxSizeTotalMb} MB/{MaxSizeFileMb} MB)";
            }
        }
    }
}

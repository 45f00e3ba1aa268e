// Stand-in for the colour and brush types of WPF's PresentationCore that the add-in's model code
// uses (ColorConstants, ThemeHelper.GetLabelColor, EncryptionInfo), so that code runs under Mono.
// Brushes only hold their colour; nothing is drawn.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Black => Color.FromRgb(0x00, 0x00, 0x00);
        public static Color Green => Color.FromRgb(0x00, 0x80, 0x00);
        public static Color MediumSpringGreen => Color.FromRgb(0x00, 0xFA, 0x9A);
        public static Color Orange => Color.FromRgb(0xFF, 0xA5, 0x00);
        public static Color Red => Color.FromRgb(0xFF, 0x00, 0x00);
        public static Color White => Color.FromRgb(0xFF, 0xFF, 0xFF);
    }

    public sealed class SolidColorBrush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString() => Color.ToString();
    }

    /// <summary>
    /// Reads "#rrggbb", "#aarrggbb" and the names of Colors into a SolidColorBrush.
    /// </summary>
    public sealed class BrushConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = ((string)value).Trim();
            if (text.StartsWith("#"))
            {
                // WPF reads the short #rgb and #argb forms by doubling each digit; here "#F00"
                // parses as one number and gives #FF000F00, not red.
                var argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                var alpha = text.Length == 9 ? (byte)(argb >> 24) : (byte)255;
                return new SolidColorBrush(Color.FromArgb(alpha, (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }

            // Only the six names in Colors here are found, unlike WPF, which knows all its named
            // colours.
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                        ?? throw new FormatException($"Token is not valid: '{text}'.");
            return new SolidColorBrush((Color)named.GetValue(null));
        }
    }
}

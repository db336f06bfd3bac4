/*
 * Converts WPF colors to and from #AARRGGBB text through a 32-bit int with alpha in the top byte.
 */
using System.Globalization;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    internal static class ColorHelper
    {
        private const string Prefix = "#";

        public static string ToXmlString(Color color)
        {
            // Opaque red (255,255,0,0) packs to 0xFFFF0000, a negative int, which prints as
            // #FFFF0000.
            return Prefix + ((uint)ToInt32(color)).ToString("X8", CultureInfo.InvariantCulture);
        }

        public static Color FromXmlString(string text)
        {
            // Text without a leading # gives Transparent. Short hex fills from blue upward, so #FF
            // gives A=0, R=0, G=0, B=255.
            if (!string.IsNullOrEmpty(text) && text.StartsWith("#", System.StringComparison.Ordinal))
            {
                return FromInt32(
                  int.Parse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
            }

            return Colors.Transparent;
        }

        public static Color FromInt32(int value)
        {
            return Color.FromArgb(
              (byte)((value & 0xFF000000) >> 0x18),
              (byte)((value & 0xFF0000) >> 0x10),
              (byte)((value & 0xFF00) >> 8),
              (byte)(value & 0xFF));
        }

        public static int ToInt32(Color color)
        {
            return (color.A << 0x18) | (color.R << 0x10) | (color.G << 8) | color.B;
        }
    }
}

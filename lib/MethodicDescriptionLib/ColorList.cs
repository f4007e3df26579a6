using System.Collections.Generic;
using System.Globalization;

namespace MethodicDescriptionLib
{
    // A colour as the package stores it. ToString gives "#AARRGGBB", the form WPF parses.
    public struct ArgbColor
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static ArgbColor FromArgb(byte a, byte r, byte g, byte b)
        {
            return new ArgbColor { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    // Hands out the background colours of the analyses of one task in turn, each with a
    // readable text colour (Key = background, Value = text).
    public class ColorList
    {
        private static readonly uint[] Backgrounds =
        {
            0xFFFFF2CC, 0xFFDDEBF7, 0xFFE2EFDA, 0xFFFCE4D6, 0xFFEDE1F5,
            0xFFD9F2F2, 0xFFFFD9E6, 0xFFE7E6E6, 0xFFC6E0B4, 0xFFBDD7EE
        };

        private int next;

        public KeyValuePair<ArgbColor, ArgbColor> GetNextBackground()
        {
            uint argb = Backgrounds[next];
            next = (next + 1) % Backgrounds.Length;
            var background = ArgbColor.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            return new KeyValuePair<ArgbColor, ArgbColor>(background, ArgbColor.FromArgb(255, 0, 0, 0));
        }
    }
}

using System;
using System.Globalization;

namespace WeltaVik.ColorReplace
{
    // Colours are plain 0xRRGGBB values and pixels are BGRA32 bytes, so this runs without WPF.
    internal static class ColorReplacer
    {
        public static int Parse(string text)
        {
            if (text.Length != 7 || text[0] != '#' || !int.TryParse(text.AsSpan(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int rgb))
                throw new FormatException($"\"{text}\" is not a colour of the form #RRGGBB.");
            return rgb;
        }

        public static void Replace(byte[] bgra, int from, int to)
        {
            // Only blue, green and red are compared and written; each pixel keeps its own alpha.
            for (int i = 0; i < bgra.Length; i += 4)
            {
                if (bgra[i] == (byte)from && bgra[i + 1] == (byte)(from >> 8) && bgra[i + 2] == (byte)(from >> 16))
                {
                    bgra[i] = (byte)to;
                    bgra[i + 1] = (byte)(to >> 8);
                    bgra[i + 2] = (byte)(to >> 16);
                }
            }
        }
    }
}

// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Colors): colours by layer, by block, by AutoCAD Color Index or by RGB.
using System;
using System.Linq;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    public struct EntityColor
    {
        public EntityColor(ColorMethod method) { ColorMethod = method; }
        public ColorMethod ColorMethod { get; }
    }

    public sealed class Color
    {
        private readonly short index;
        private readonly System.Drawing.Color rgb;

        private Color(ColorMethod method, short index, System.Drawing.Color rgb)
        {
            ColorMethod = method;
            this.index = index;
            this.rgb = rgb;
        }

        public ColorMethod ColorMethod { get; }

        // for an RGB colour, the nearest colour of the AutoCAD Color Index
        public short ColorIndex
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer: return 256;
                    case ColorMethod.ByBlock: return 0;
                    case ColorMethod.ByColor:
                        return (short)Enumerable.Range(1, 255).OrderBy(i => Distance(Aci(i), rgb)).First();
                    default: return index;
                }
            }
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color(colorMethod, colorIndex, System.Drawing.Color.Empty);
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(ColorMethod.ByColor, 0, System.Drawing.Color.FromArgb(red, green, blue));
        }

        public static Color FromColor(System.Drawing.Color value)
        {
            return FromRgb(value.R, value.G, value.B);
        }

        private static int Distance(System.Drawing.Color a, System.Drawing.Color b)
        {
            return (a.R - b.R) * (a.R - b.R) + (a.G - b.G) * (a.G - b.G) + (a.B - b.B) * (a.B - b.B);
        }

        // the AutoCAD Color Index palette: 1-9 named colours, 10-249 hues in steps of 15 degrees at five shades, full and half saturated, 250-255 greys
        private static System.Drawing.Color Aci(int i)
        {
            int[] named = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
            if (i < 10) return System.Drawing.Color.FromArgb(named[i - 1] | unchecked((int)0xFF000000));
            if (i >= 250) { int g = new[] { 51, 91, 132, 173, 214, 255 }[i - 250]; return System.Drawing.Color.FromArgb(g, g, g); }
            double v = new[] { 255, 204, 153, 127, 76 }[i % 10 / 2], s = i % 2 == 1 ? 0.5 : 1, h = (i / 10 - 1) * 15 / 60.0;
            double f = h - Math.Floor(h), p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            double[] rgb;
            switch ((int)h)
            {
                case 0: rgb = new[] { v, t, p }; break;
                case 1: rgb = new[] { q, v, p }; break;
                case 2: rgb = new[] { p, v, t }; break;
                case 3: rgb = new[] { p, q, v }; break;
                case 4: rgb = new[] { t, p, v }; break;
                default: rgb = new[] { v, p, q }; break;
            }
            return System.Drawing.Color.FromArgb((int)rgb[0], (int)rgb[1], (int)rgb[2]);
        }

        public override string ToString()
        {
            switch (ColorMethod)
            {
                case ColorMethod.ByLayer: return "BYLAYER";
                case ColorMethod.ByBlock: return "BYBLOCK";
                case ColorMethod.ByColor: return rgb.R + "," + rgb.G + "," + rgb.B;
                default: return index.ToString();
            }
        }
    }
}

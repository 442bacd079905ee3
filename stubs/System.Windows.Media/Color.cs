// Stands in for WPF's System.Windows.Media (Color and Colors), which Mono lacks.
namespace System.Windows.Media
{
    /// <summary>
    /// An sRGB colour with alpha.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color { A = 255, R = r, G = g, B = b };
        }
    }

    /// <summary>
    /// The named colours the importer uses, with WPF's values.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromRgb(0, 0, 0); } }
        public static Color Blue { get { return Color.FromRgb(0, 0, 255); } }
        public static Color Green { get { return Color.FromRgb(0, 128, 0); } }
        public static Color Red { get { return Color.FromRgb(255, 0, 0); } }
    }
}

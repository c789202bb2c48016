// Stand-in for MaterialDesignColors' ColorPair (namespace MaterialDesignColors), which no registry serves here:
// a theme colour and the colour of text drawn on it. Only the members the program calls.
using System.Windows.Media;

namespace MaterialDesignColors
{
    public struct ColorPair
    {
        public ColorPair(Color color, Color? foregroundColor)
        {
            Color = color;
            ForegroundColor = foregroundColor;
        }

        public Color Color { get; }

        /// <summary>Null lets the theme choose black or white text by the colour's darkness.</summary>
        public Color? ForegroundColor { get; }
    }
}

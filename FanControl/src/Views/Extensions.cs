/*
 * Small color and brush helpers. They convert WPF colors to System.Drawing colors, and the
 * nullable overload passes null straight through. They also make altered copies of a brush or
 * color without touching the original.
 */
using System.Windows.Media;


namespace FanControl.Views;

internal static class Extensions
{
    public static System.Drawing.Color ToDrawingColor(this Color color)
    {
        return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
    public static System.Drawing.Color? ToDrawingColor(this Color? color)
    {
        if (color is null)
            return null;
        return ToDrawingColor(color.Value);
    }

    public static SolidColorBrush WithOpacity(this SolidColorBrush solidColorBrush, double opacity)
    {
        // Cloning leaves the caller's brush unchanged, which matters when that brush is shared or
        // frozen.
        var copy = solidColorBrush.Clone();
        copy.Opacity = opacity;
        return copy;
    }

    public static System.Windows.Media.Color WithAlpha(this System.Windows.Media.Color color, byte alpha)
    {
        return new System.Windows.Media.Color
        {
            A = alpha,
            R = color.R,
            G = color.G,
            B = color.B,
        };
    }
}

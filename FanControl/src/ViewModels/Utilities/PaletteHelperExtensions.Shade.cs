using System;
using System.Windows.Media;

namespace FanControl.ViewModels.Utilities
{
    public static partial class PaletteHelperExtensions
    {
        /// <summary>
        /// A saturation or brightness (0 to 1) moved by the percent, held within 0 to 1: 0.9 moved
        /// by 15 gives 1.
        /// </summary>
        private static double AddPercentClamped(double value, double percent)
        {
            return Math.Max(0, Math.Min(1, value + percent / 100));
        }

        /// <summary>
        /// The same colour with the given alpha.
        /// </summary>
        private static Color WithAlpha(this Color color, byte alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }
    }
}

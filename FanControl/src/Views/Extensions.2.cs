using System.Windows.Markup;
using FanControl.Domain.TempCurve;
using FanControl.ViewModels;
using FanControl.Views.Converters;
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace FanControl.Views
{
    internal static class Extensions
    {
        /// <summary>
        /// Copies alpha and channels one to one; no premultiplication or colour-space change.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color? ToDrawingColor(this Color? color)
        {
            return color?.ToDrawingColor();
        }

        public static SolidColorBrush WithOpacity(this SolidColorBrush solidColorBrush, double opacity)
        {
            // Works on a clone, so the original brush keeps its opacity; a frozen brush can still
            // be used this way.
            var copy = solidColorBrush.Clone();
            copy.Opacity = opacity;
            return copy;
        }

        public static Color WithAlpha(this Color color, byte alpha)
        {
            return new Color
            {
                A = alpha,
                R = color.R,
                G = color.G,
                B = color.B,
            };
        }
    }
    /// <summary>
    /// XAML markup value that gives a Celsius constant in the user's chosen temperature unit when
    /// the markup is evaluated.
    /// </summary>
    public class TemperatureValue : MarkupExtension
    {
        public TemperatureValue()
        { }

        public double CelciusValue { get; set; }

        public TemperatureUnitConverter UnitConverter { get; set; } = null!;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // UnitConverter must be set in markup; it defaults to null and is called without a
            // check.
            return UnitConverter.Convert(CelciusValue, typeof(double), null, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}

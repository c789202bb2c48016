/*
 * Turns a bound double into a Thickness with a single non-zero side, after scaling and shifting
 * it. For example, with Offset 4, Multiplier 2, Side Top and input 10, the result is Thickness(0,
 * 24, 0, 0).
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FanControl.Views.Utilities
{
    [ValueConversion(typeof(double), typeof(Thickness))]
    public class DoubleToThicknessConverter : IValueConverter
    {
        public ThicknessSide Side { get; set; }

        /// <summary>
        /// Defaults to 1, so with no settings the input passes through unchanged.
        /// </summary>
        public double Multiplier { get; set; } = 1;

        public double Offset { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue for a non-double lets the binding fall back rather than receive
            // a bad Thickness.
            if (!(value is double v))
                return DependencyProperty.UnsetValue;

            v = Offset + Multiplier * v;

            switch (Side)
            {
                case ThicknessSide.Left:
                    return new Thickness(v, 0, 0, 0);
                case ThicknessSide.Top:
                    return new Thickness(0, v, 0, 0);
                case ThicknessSide.Right:
                    return new Thickness(0, 0, v, 0);
                case ThicknessSide.Bottom:
                    return new Thickness(0, 0, 0, v);
            }
            // Reached only when Side is not one of the four handled values.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

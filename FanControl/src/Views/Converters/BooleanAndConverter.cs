/*
 * Multi-binding logical AND: the result is true only when each bound value is a boxed true, and
 * any null, unset or non-Boolean value yields false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FanControl.Views.Converters
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(x => x is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported, so bindings using this converter must be
            // one-way.
            throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
        }
    }
}

/*
 * Combines the values of a multi-binding into one Boolean: true only when every value is a boxed
 * true, so an empty array gives true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FanControl.Views.Converters
{
    public class AndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, unset or non-Boolean value counts as false, so one such value makes the
            // result false.
            return values.All(x => x is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Shows a temperature in the current unit, rounded to one decimal, or a dash when conversion
 * yields no value.
 */
namespace FanControl.Views
{
    public class TemperatureUnitValueDisplayFormatter : IValueDisplayFormatter
    {
        /// <summary>
        /// Fetched once, when the type initializes, from the converter's static provider.
        /// </summary>
        private static readonly FanControl.ViewModels.ITemperatureUnitProvider _temperatureUnitProvider = FanControl.Views.Converters.TemperatureUnitConverter.TemperatureUnitProvider;

        public string Format(double value)
        {
            double? convertedValue = _temperatureUnitProvider.ConvertTemperatureToCurrentUnit(value);

            if (!convertedValue.HasValue)
            {
                return "-";
            }

            return $"{System.Math.Round(convertedValue.Value, 1)}";
        }
    }
}

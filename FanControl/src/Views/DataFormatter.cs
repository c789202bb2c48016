/*
 * Two display formatters turn a double into text rounded to one decimal place. The temperature
 * formatter first converts the value into the current unit through a provider.
 */
using System;

namespace FanControl.Views
{
    using Views.Converters;
    using ViewModels;

    public class DefaultValueDisplayFormatter : IValueDisplayFormatter
    {
        public string Format(double value)
        {
            return $"{Math.Round(value, 1)}";
        }
    }

    public class TemperatureUnitValueDisplayFormatter : IValueDisplayFormatter
    {
        /// <summary>
        /// This is read once, when the type is first used, so every instance shares that provider.
        /// </summary>
        private static readonly ITemperatureUnitProvider _temperatureUnitProvider = TemperatureUnitConverter.TemperatureUnitProvider;

        public string Format(double value)
        {
            var convertedValue = _temperatureUnitProvider.ConvertTemperatureToCurrentUnit(value);
            // A failed conversion is shown as a dash rather than a number.
            if (!convertedValue.HasValue)
            {
                return "-";
            }

            return $"{Math.Round(convertedValue.Value, 1)}";
        }
    }
}

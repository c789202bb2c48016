/*
 * XAML markup extension that yields CelciusValue converted through the assigned
 * TemperatureUnitConverter with the current culture. UnitConverter must be set before ProvideValue
 * runs.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;

namespace FanControl.Views;

public class TemperatureValue : MarkupExtension
{
    public TemperatureValue()
    {
    }

    public double CelciusValue { get; set; }

    public FanControl.Views.Converters.TemperatureUnitConverter UnitConverter { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return UnitConverter.Convert(CelciusValue, typeof(double), null, CultureInfo.CurrentCulture);
    }
}

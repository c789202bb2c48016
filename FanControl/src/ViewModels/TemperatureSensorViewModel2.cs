/*
 * Presents a configurable temperature sensor, taking its unit label and value conversion from a
 * temperature unit provider so displayed readings follow the provider's current unit.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class TemperatureSensorViewModel2 : ConfigurableSensorViewModel<ISensorConfig>
{
    private readonly ITemperatureUnitProvider _temperatureUnitProvider;
    private const string C = "°C";
    private const string F = "°F";

    public TemperatureSensorViewModel2(IDispatcher dispatcher, IConfigurableSensor<ISensorConfig> sensor, IApplicationClock applicationClock, ITemperatureUnitProvider temperatureUnitProvider)
        : base(dispatcher, sensor, applicationClock)
    {
            _temperatureUnitProvider = temperatureUnitProvider;
    }

    /// <summary>
    /// Without a provider, or for any unit other than Fahrenheit, the label falls back to Celsius.
    /// </summary>
    protected override string Unit => _temperatureUnitProvider?.Unit == TemperatureUnit.Fahrenheit ? F : C;

    protected override (double? Value, string RawString, string Format, string Unit) FormatDisplay()
    {
        var (value, rawString, format, unit) = base.FormatDisplay();
        // Only the value is converted, while the raw string, format and unit pass through from the
        // base; a missing provider or null conversion keeps the base value.
        var convertedValue = _temperatureUnitProvider?.ConvertTemperatureToCurrentUnit(value);
        return (convertedValue ?? value, rawString, format, unit);
    }

    protected override ISensorConfig SerializeConfig()
    {
        return this;
    }
}

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class TemperatureSensorViewModel : ConfigurableSensorViewModel<ISensorConfig>
{
    private const string C = "\u00B0C";
    private const string F = "\u00B0F";

    private readonly ITemperatureUnitProvider _temperatureUnitProvider;

    public TemperatureSensorViewModel(
        IDispatcher dispatcher, 
        IConfigurableSensor<ISensorConfig> sensor, 
        IApplicationClock applicationClock,
        ITemperatureUnitProvider temperatureUnitProvider)
        : base(dispatcher, sensor, applicationClock)
    {
        _temperatureUnitProvider = temperatureUnitProvider;
        UpdateFromConfig(sensor.Config);
    }

    /// <summary>
    /// Without a unit provider this falls back to Celsius.
    /// </summary>
    protected override string Unit => this._temperatureUnitProvider?.Unit == TemperatureUnit.Fahrenheit ? F : C;

    protected override (double? CurrentValue, string Value, string Unit, string Average) FormatDisplay()
    {
        var (currentValue, value, unit, average) = base.FormatDisplay();
        // Only the numeric current value is converted; the formatted value and average strings
        // pass through from the base unchanged. With no provider the Celsius value is kept.
        var convertedValue = _temperatureUnitProvider?.ConvertTemperatureToCurrentUnit(currentValue) ?? currentValue;

        return (convertedValue, value, unit, average);
    }

    protected override ISensorConfig SerializeConfig()
    {
        return this;
    }
}

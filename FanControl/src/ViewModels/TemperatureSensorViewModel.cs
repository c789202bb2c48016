/*
 * Shows a temperature sensor in the user's chosen unit. The unit symbol comes from the unit
 * provider. The value from the base display is treated as Celsius and passed through the
 * provider's conversion. Without a provider both the symbol and the value stay in Celsius.
 */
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
    /// Any provider unit other than Fahrenheit, or a missing provider, shows the Celsius symbol.
    /// </summary>
    protected override string Unit => this._temperatureUnitProvider?.Unit == TemperatureUnit.Fahrenheit ? F : C;

    protected override (double? value, string unit, string nickName, string origin) FormatDisplay()
    {
        var (value, unit, nickName, origin) = base.FormatDisplay();
        // Only the numeric value is converted; the unit, nickname and origin pass through from
        // the base unchanged. With no provider the Celsius value is kept.
        var convertedValue = _temperatureUnitProvider?.ConvertTemperatureToCurrentUnit(value) ?? value;

        return (convertedValue, unit, nickName, origin);
    }

    protected override ISensorConfig SerializeConfig()
    {
        // The view model itself implements ISensorConfig, so its current state is returned as the
        // config.
        return this;
    }
}

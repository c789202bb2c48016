using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels;

/// <summary>
/// Implements <see cref="ITemperatureUnitProvider"/> for the UI, allowing temperatures to be displayed in the configured unit (Celsius or Fahrenheit).
/// </summary>
public class TemperatureUnitViewModel(IDispatcher dispatcher) : ViewModel(dispatcher), ITemperatureUnitProvider
{
    private TemperatureUnit _unit;

    /// <summary>
    /// The unit currently set for the program.
    /// </summary>
    public TemperatureUnit Unit
    {
        get => _unit;
        // Changes raise PropertyChanged, so bound views refresh. The unit is only changed through
        // SetUnit.
        private set => SetProperty(ref _unit, value);
    }


    /// <summary>
    /// Input is always Celsius. Null stays null; in Fahrenheit mode 25 becomes 77.
    /// </summary>
    public double? ConvertTemperatureToCurrentUnit(double? celsius)
    {
        if (celsius == null)
            return null;

        if (Unit == TemperatureUnit.Celcius)
            return celsius;

        return TemperatureConversion.CelsiusToFahrenheit(celsius.Value);
    }

    public void SetUnit(TemperatureUnit unit)
    {
        Unit = unit;
    }
}

using System.ComponentModel;

namespace FanControl.ViewModels;

/// <summary>
/// The unit temperatures are shown in. Values are kept in Celsius and converted for display; PropertyChanged is
/// raised for <see cref="Unit"/> when it changes.
/// </summary>
public interface ITemperatureUnitProvider : INotifyPropertyChanged
{
    TemperatureUnit Unit { get; }

    double? ConvertTemperatureToCurrentUnit(double? celsius);
}

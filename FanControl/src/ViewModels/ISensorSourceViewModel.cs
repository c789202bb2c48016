using System.ComponentModel;

using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

/// <summary>
/// A sensor as a card shows it and as the curves and custom sensors pick it: its reading, its names and the line
/// shown in the pickers ("45.3 °C - CPU Package - Intel").
/// </summary>
public interface ISensorSourceViewModel : ISensorSource, ISensorConfig, INotifyPropertyChanged
{
    string DisplayName { get; }
}

using System.ComponentModel;

using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

/// <summary>
/// A fan curve card: its name, mode and current command, and whether it is hidden.
/// </summary>
public interface IFanCurveViewModel : IFanCurveCommand, IHidden, INotifyPropertyChanged
{
}

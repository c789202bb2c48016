using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;

namespace FanControl.Domain.Service;

/// <summary>
/// Picks the card view model for a domain fan curve by the curve's type. What the cards share (the main window's
/// lists, the dialogs, the clock) comes from <paramref name="context"/>.
/// </summary>
public interface IFanCurveFactory
{
    IFanCurveViewModel CreateViewModel(IConfiguredFanCurve<IFanCurveConfig> fanCurve, FanCurveViewModelFactory context);
}

namespace FanControl.Domain.Service;

/// <summary>
/// Passed by the main window's view model to the window settings.
/// </summary>
public interface IIsButtonHidden
{
}

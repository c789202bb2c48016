using System;

using FanControl.ViewModels;

namespace FanControl.Domain.Service;

/// <summary>
/// The full program's tray icons. They follow the window settings they are given (their list of sensor icons and
/// colours).
/// </summary>
public interface ITrayIcon : IDisposable
{
    void SetDataContext(WindowSettingsViewModel dataContext);
}

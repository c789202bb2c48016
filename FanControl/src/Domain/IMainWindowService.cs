/*
 * Contract for showing, closing and subscribing to the main window, with visibility state and a
 * closing-request event.
 */
using System;

namespace FanControl.Domain;

public interface IMainWindowService
{
    bool MainWindowIsVisible { get; }

    void ShowMainWindow();

    public IDisposable SubscribeToMainWindow(Action onLoaded, Action onClosed);

    void CloseMainWindow();

    event EventHandler ClosingRequested;
}

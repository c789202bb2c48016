using MaterialDesignThemes.Wpf;

namespace FanControl.Domain;

/// <summary>
/// What the program sets in Windows itself: its start with Windows, the service's start on boot, and the start of the
/// service with its tray icon when the program hands over to it. Also holds the snackbar queue the windows share.
/// </summary>
public interface IWindowsSettings
{
    ISnackbarMessageQueue MessageQueue { get; }

    /// <summary>Starts the service and its tray icon. False when the service could not be started.</summary>
    bool TryStartServiceWithTrayIcon();

    bool GetStartServiceOnBoot();

    void SetStartServiceOnBoot(bool startServiceOnBoot);

    bool GetStartWithWindows();

    void SetStartWithWindows(bool startWithWindows);
}

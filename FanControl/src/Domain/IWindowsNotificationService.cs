using System;

namespace FanControl.Domain;

/// <summary>
/// Shows notifications in the Windows notification area. <see cref="NotificationActivated"/> tells which notification
/// the user clicked, by the action it was shown with.
/// </summary>
public interface IWindowsNotificationService
{
    event EventHandler<string> NotificationActivated;

    void ShowNotification(string title, string text, string action);
}

/*
 * At most one notify icon exists at a time. ShowNotification closes any previous icon before
 * creating its own, on the UI thread via the context. A click on the balloon, or the balloon
 * closing, disposes the icon again through Close. A click also raises NotificationActivated with
 * the action tag that was given to ShowNotification.
 */
using System;
using System.Windows.Forms;

using FanControl.Resources;

namespace FanControl.Domain;

/// <summary>
/// Notifications as balloon tips of a notify icon that lives while one is shown (Windows shows them as toasts).
/// </summary>
public sealed class WindowsNotificationService : IWindowsNotificationService, IDisposable
{
    private readonly IApplicationContext _context;
    private NotifyIcon? _notifyIcon;
    private string? _action;

    public WindowsNotificationService(IApplicationContext context)
    {
        _context = context;
    }

    public event EventHandler<string>? NotificationActivated;

    public void ShowNotification(string title, string text, string action)
    {
        _context.Invoke(() =>
        {
            Close();
            _action = action;
            _notifyIcon = new NotifyIcon
            {
                Icon = Icons.favicon_white,
                Text = "Fan Control",
                Visible = true
            };
            _notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;
            _notifyIcon.BalloonTipClosed += NotifyIcon_BalloonTipClosed;
            // The balloon is asked to stay for 10,000 ms.
            _notifyIcon.ShowBalloonTip(10000, title, text, ToolTipIcon.Info);
        });
    }

    public void Dispose()
    {
        Close();
    }

    private void NotifyIcon_BalloonTipClicked(object? sender, EventArgs e)
    {
        // The action is copied first because Close clears it; a missing action is passed on as an
        // empty string.
        var action = _action;
        Close();
        NotificationActivated?.Invoke(this, action ?? string.Empty);
    }

    private void NotifyIcon_BalloonTipClosed(object? sender, EventArgs e)
    {
        Close();
    }

    private void Close()
    {
        if (_notifyIcon == null)
        {
            return;
        }

        _notifyIcon.BalloonTipClicked -= NotifyIcon_BalloonTipClicked;
        _notifyIcon.BalloonTipClosed -= NotifyIcon_BalloonTipClosed;
        // The icon is hidden before it is disposed so it leaves the notification area.
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
        _notifyIcon = null;
        _action = null;
    }
}

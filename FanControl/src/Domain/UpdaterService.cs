/*
 * CheckForUpdateAsync fetches the version text, parses it and compares it with this assembly's
 * version. A click on the resulting notification comes back through the notification service's
 * event. The constructor subscribes to that event, and the handler acts only on this service's
 * action tag.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

using UpdateRes = FanControl.Resources.Update;

namespace FanControl.Domain;

/// <summary>
/// Reads the latest release's version (plain text, e.g. "2.1.0") from the release feed and, when it is newer than this
/// build, shows a notification; clicking it opens the download page. A failed check is logged only.
/// </summary>
public sealed class UpdaterService : IUpdaterService
{
    private const string LatestVersionUrl = "https://www.app-website.example/releases/latest/version.txt";
    private const string DownloadUrl = "https://www.app-website.example/download";
    private const string UpdateAction = "update";

    /// <summary>
    /// One client is shared by every check; a check with no answer within ten seconds fails and is
    /// logged like any other error.
    /// </summary>
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly ILogger _logger;
    private readonly IApplicationContext _context;
    private readonly IWindowsNotificationService _notificationService;

    public UpdaterService(ILogger logger, IApplicationContext context, IWindowsNotificationService notificationService)
    {
        _logger = logger;
        _context = context;
        _notificationService = notificationService;
        _notificationService.NotificationActivated += NotificationService_NotificationActivated;
    }

    public async Task CheckForUpdateAsync()
    {
        try
        {
            var text = await HttpClient.GetStringAsync(LatestVersionUrl).ConfigureAwait(false);
            // Trim drops surrounding whitespace such as a trailing newline, which Version.TryParse
            // would reject.
            if (!Version.TryParse(text.Trim(), out var latest))
            {
                _logger.Log(UpdateRes.VersionInfoError, false);
                return;
            }

            var current = Assembly.GetExecutingAssembly().GetName().Version;
            if (latest > current)
            {
                _notificationService.ShowNotification(UpdateRes.UpdateAvailable, $"{UpdateRes.NewVersion}: {latest}", UpdateAction);
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(CheckForUpdateAsync));
        }
    }

    private void NotificationService_NotificationActivated(object? sender, string action)
    {
        if (action == UpdateAction)
        {
            _context.OpenURL(DownloadUrl);
        }
    }
}

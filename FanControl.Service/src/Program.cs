/*
 * Starts the host and chooses how user events reach the worker. As a Windows service, the default
 * lifetime is swapped for FanControlWindowsServiceLifeTime, which receives power and session
 * notifications from the service control manager. Otherwise, UserSpaceEventsHostedService
 * subscribes to SystemEvents inside the process. Both paths feed the same IUserEventsHandler,
 * which AddWorker maps to Worker. UseWindowsService has no effect outside a service, so the same
 * executable also runs as an ordinary process.
 */
using FanControl.Service;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Win32;

using System.ServiceProcess;

namespace FanControl.Service;

internal static class Program
{
    public static async Task Main(string[] args)
    {
        bool isWindowsService = WindowsServiceHelpers.IsWindowsService();
        var builder = Host.CreateDefaultBuilder(args)
            .UseWindowsService(option =>
            {
                option.ServiceName = "FanControl Service";
            })
            .ConfigureServices((services) =>
            {
                services.AddFanControlServices();
                if (isWindowsService)
                {
                    // RemoveAll drops the WindowsServiceLifetime added by UseWindowsService, so
                    // the host resolves only the subclass as its lifetime.
                    services.RemoveAll<IHostLifetime>();
                    services.AddSingleton<IHostLifetime, FanControlWindowsServiceLifeTime>();
                }
                else
                {
                    services.AddHostedService<UserSpaceEventsHostedService>();
                }


                // This must stay the last hosted-service registration. Its IUserEventsHandler
                // factory takes the last IHostedService, which has to be Worker and not
                // UserSpaceEventsHostedService added just above.
                services.AddWorker();
            });

        await builder.Build().RunAsync();
    }
}

internal sealed class UserSpaceEventsHostedService : IHostedService
{
    private readonly IUserEventsHandler _userEventsHandler;
    private readonly bool _isWindowsService;

    public UserSpaceEventsHostedService(IServiceProvider services)
    {
        _userEventsHandler = services.GetRequiredService<IUserEventsHandler>();
        _isWindowsService = WindowsServiceHelpers.IsWindowsService();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // In service mode the lifetime already forwards these events, so subscribing here too
        // would deliver each one twice.
        if (_isWindowsService || _userEventsHandler is null)
        {
            return Task.CompletedTask;
        }
#pragma warning disable CA1416 // Validate platform compatibility

        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        return Task.CompletedTask;
    }

    private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        // Each SessionSwitchReason maps to the SessionChangeReason of the same name, so the
        // handler sees the same values whichever path delivered the event. Any unlisted reason
        // falls back to SessionLogon.
        SessionChangeReason reason = e.Reason switch
        {
            SessionSwitchReason.ConsoleConnect => SessionChangeReason.ConsoleConnect,
            SessionSwitchReason.ConsoleDisconnect => SessionChangeReason.ConsoleDisconnect,
            SessionSwitchReason.RemoteConnect => SessionChangeReason.RemoteConnect,
            SessionSwitchReason.RemoteDisconnect => SessionChangeReason.RemoteDisconnect,
            SessionSwitchReason.SessionLogon => SessionChangeReason.SessionLogon,
            SessionSwitchReason.SessionLogoff => SessionChangeReason.SessionLogoff,
            SessionSwitchReason.SessionLock => SessionChangeReason.SessionLock,
            SessionSwitchReason.SessionUnlock => SessionChangeReason.SessionUnlock,
            SessionSwitchReason.SessionRemoteControl => SessionChangeReason.SessionRemoteControl,
            _ => SessionChangeReason.SessionLogon,
        };

        _userEventsHandler.OnSessionChange(reason);
    }

    private void SystemEvents_PowerModeChanged(object s, PowerModeChangedEventArgs e)
    {
        // Only Resume and Suspend are forwarded, as ResumeSuspend and Suspend, which matches what
        // the service lifetime receives. StatusChange and any other mode is ignored.
        switch (e.Mode)
        {
            case PowerModes.Resume:
                _userEventsHandler.OnPowerEvent(PowerBroadcastStatus.ResumeSuspend);
                break;
            case PowerModes.Suspend:
                _userEventsHandler.OnPowerEvent(PowerBroadcastStatus.Suspend);
                break;
            default:
                break;
        }
    }
#pragma warning restore CA1416 // Validate platform compatibility

    /// <summary>
    /// SystemEvents events are static, so the handlers must be removed at stop or the static event
    /// keeps this instance alive. Removing handlers that were never added, as in service mode, does
    /// nothing.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        Unsubscribe();
        return Task.CompletedTask;
    }

    private void Unsubscribe()
    {
#pragma warning disable CA1416 // Validate platform compatibility
        SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
    }
}

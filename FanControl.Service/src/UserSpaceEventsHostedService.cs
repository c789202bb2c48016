/*
 * Delivers the same power and session notifications to IUserEventsHandler when the process is not
 * running under the Windows service manager, for example from a console. StartAsync subscribes to
 * the static SystemEvents and converts their values into the PowerBroadcastStatus and
 * SessionChangeReason values a Windows service would receive, so the handler sees the same calls
 * either way. StopAsync removes those subscriptions again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace FanControl.Service
{
    [SupportedOSPlatform("windows")]
    internal sealed class UserSpaceEventsHostedService : IHostedService
    {
        private readonly IUserEventsHandler _userEventsHandler;
        /// <summary>
        /// This is decided once, at construction. When it is true, StartAsync subscribes to nothing
        /// and these events are left to the service control path.
        /// </summary>
        private readonly bool _isWindowsService;

        /// <summary>
        /// The delegates are kept in fields so that StopAsync can detach the exact instances that
        /// were attached. They stay null when StartAsync returned early.
        /// </summary>
        private PowerModeChangedEventHandler _powerHandler;
        private SessionSwitchEventHandler _sessionHandler;

        public UserSpaceEventsHostedService(IServiceProvider services)
        {
            _userEventsHandler = services.GetService<IUserEventsHandler>();
            _isWindowsService = WindowsServiceHelpers.IsWindowsService();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (_isWindowsService || _userEventsHandler == null)
            {
                return Task.CompletedTask;
            }

            _powerHandler = (_, e) =>
            {
                // Only Resume and Suspend are forwarded. Any other mode, such as StatusChange, is
                // ignored.
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        _userEventsHandler.OnPowerEvent(PowerBroadcastStatus.ResumeSuspend);
                        break;
                    case PowerModes.Suspend:
                        _userEventsHandler.OnPowerEvent(PowerBroadcastStatus.Suspend);
                        break;
                }
            };

            _sessionHandler = (_, e) =>
            {
                // Any reason not listed here falls back to SessionLogon, so the handler always
                // receives a defined value.
                var reason = e.Reason switch
                {
                    SessionSwitchReason.ConsoleConnect => SessionChangeReason.ConsoleConnect,
                    SessionSwitchReason.ConsoleDisconnect => SessionChangeReason.ConsoleDisconnect,
                    SessionSwitchReason.RemoteConnect => SessionChangeReason.RemoteConnect,
                    SessionSwitchReason.RemoteDisconnect => SessionChangeReason.RemoteDisconnect,
                    SessionSwitchReason.SessionLock => SessionChangeReason.SessionLock,
                    SessionSwitchReason.SessionUnlock => SessionChangeReason.SessionUnlock,
                    SessionSwitchReason.SessionLogon => SessionChangeReason.SessionLogon,
                    SessionSwitchReason.SessionLogoff => SessionChangeReason.SessionLogoff,
                    SessionSwitchReason.SessionRemoteControl => SessionChangeReason.SessionRemoteControl,
                    _ => SessionChangeReason.SessionLogon
                };

                _userEventsHandler.OnSessionChange(reason);
            };

            SystemEvents.PowerModeChanged += _powerHandler;
            SystemEvents.SessionSwitch += _sessionHandler;

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            Unsubscribe();
            return Task.CompletedTask;
        }

        private void Unsubscribe()
        {
            // These null checks cover a stop with no earlier subscription, for example when
            // running as a Windows service or when no handler is registered.
            if (_powerHandler != null)
            {
                SystemEvents.PowerModeChanged -= _powerHandler;
            }

            if (_sessionHandler != null)
            {
                SystemEvents.SessionSwitch -= _sessionHandler;
            }
        }
    }
}

/*
 * Forwards the Windows service's power and session-change notifications to an optional
 * IUserEventsHandler from the container. It then passes each event on to the base Windows service
 * lifetime so its usual handling still runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace FanControl.Service
{
    [SupportedOSPlatform("windows")]
    internal class FanControlWindowsServiceLifeTime : WindowsServiceLifetime
    {
        private readonly IServiceProvider _services;

        public FanControlWindowsServiceLifeTime(
            IServiceProvider services,
            IHostEnvironment environment,
            IHostApplicationLifetime applicationLifetime,
            Microsoft.Extensions.Logging.ILoggerFactory loggerFactory,
            Microsoft.Extensions.Options.IOptions<HostOptions> optionsAccessor)
      : base(environment, applicationLifetime, loggerFactory, optionsAccessor)
        {
            // The service control manager only delivers session-change and power events when these
            // flags are set, so they are set here in the constructor, before the service starts
            // running.
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
            _services = services;
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // The handler is looked up again on every event. GetService returns null when no
            // IUserEventsHandler is registered, and the event then only reaches the base class.
            var userService = _services.GetService<IUserEventsHandler>();
            userService?.OnPowerEvent(powerStatus);

            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            var userService = _services.GetService<IUserEventsHandler>();
            userService?.OnSessionChange(changeDescription.Reason);

            base.OnSessionChange(changeDescription);
        }
    }
}

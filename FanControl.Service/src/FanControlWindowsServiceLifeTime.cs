/*
 * Replaces the default Windows service lifetime so that power and session notifications from the
 * service control manager reach the registered IUserEventsHandler before the base handling runs.
 * Program installs it as IHostLifetime only when the process is running as a Windows service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System.ServiceProcess;

namespace FanControl.Service;

#pragma warning disable CA1416 // Validate platform compatibility
internal class FanControlWindowsServiceLifeTime : WindowsServiceLifetime
{
    private readonly IServiceProvider _services;

    public FanControlWindowsServiceLifeTime(
        IServiceProvider services,
        IHostEnvironment environment,
        IHostApplicationLifetime applicationLifetime,
        ILoggerFactory loggerFactory,
        IOptions<HostOptions> optionsAccessor)
        : base(environment, applicationLifetime, loggerFactory, optionsAccessor)
    {
        // These flags have to be set before the service starts, otherwise the service control
        // manager does not route power or session events to the overrides below.
        CanHandlePowerEvent = true;
        CanHandleSessionChangeEvent = true;
        _services = services;
        ServiceName = "FanControl Service";
    }

    protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
        // The handler is resolved on every event rather than stored in the constructor, and the
        // base result is returned unchanged.
        _services.GetRequiredService<IUserEventsHandler>().OnPowerEvent(powerStatus);
        return base.OnPowerEvent(powerStatus);
    }

    protected override void OnSessionChange(SessionChangeDescription changeDescription)
    {
        _services.GetRequiredService<IUserEventsHandler>().OnSessionChange(changeDescription.Reason);
        base.OnSessionChange(changeDescription);
    }
}
#pragma warning restore CA1416 // Validate platform compatibility

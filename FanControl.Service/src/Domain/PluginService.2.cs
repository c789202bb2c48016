/*
 * Supplies plugins with the dependencies they can request when running inside the service: a
 * logger that wraps the service's logger, plus dialog and application-control implementations that
 * do nothing because service mode has no user interface. TryResolveDependency maps each requested
 * interface type to one of these shared instances.
 */
using FanControl.Domain;
using FanControl.Plugins;
using ILogger = FanControl.Domain.ILogger;

namespace FanControl.Service.Domain;

public class PluginService : PluginServiceBase
{
    private readonly IPluginDialog _pluginDialog = new NullPluginDialog();
    private readonly IPluginApplicationControl _pluginApplicationControl = new NullPluginApplicationControl();
    private readonly IPluginLogger _pluginLogger;

    public PluginService(
        ILogger logger) : base(logger, false)
    {
        _pluginLogger = new PluginLogger(logger);
    }

    /// <summary>
    /// Matches the requested parameter type exactly against three interfaces and hands out the same
    /// instance on every call; any other type yields null and false.
    /// </summary>
    protected override bool TryResolveDependency(
        Type parameterType,
        out object? dependency)
    {
        if (parameterType == typeof(IPluginLogger))
        {
            dependency = _pluginLogger;
            return true;
        }

        if (parameterType == typeof(IPluginDialog))
        {
            dependency = _pluginDialog;
            return true;
        }

        if (parameterType == typeof(IPluginApplicationControl))
        {
            dependency = _pluginApplicationControl;
            return true;
        }

        dependency = null;
        return false;
    }

    private sealed class NullPluginDialog : IPluginDialog
    {
        public Task ShowMessageDialog(string message)
        {
            return Task.CompletedTask;
        }
    }

    private sealed class NullPluginApplicationControl : IPluginApplicationControl
    {
        public void ShowMainWindow()
        {
            // Service mode has no UI.
        }
    }
}

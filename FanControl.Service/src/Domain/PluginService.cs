/*
 * Supplies plugins built by the base class with service-side dependencies. TryResolveDependency
 * answers only three interface types: the logger wraps the service's logger, and the dialog and
 * application-control objects do nothing. Any other parameter type is reported as unresolved.
 */
using FanControl.Plugins;
using System;
using System.Threading.Tasks;
using FanControl.Domain;

namespace FanControl.Service.Domain
{
    public class PluginService : PluginServiceBase
    {
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// The stub returns an already completed task, so a plugin awaiting a message dialog
        /// continues at once and no dialog is shown.
        /// </summary>
        private readonly IPluginDialog _pluginDialog = new NullPluginDialog();
        private readonly IPluginApplicationControl _pluginApplicationControl = new NullPluginApplicationControl();

        public PluginService(ILogger logger) : base(logger, false)
        {
            // A single wrapper is built here and handed to every plugin that asks for
            // IPluginLogger.
            _pluginLogger = new PluginLogger(logger);
        }

        protected override bool TryResolveDependency(Type parameterType, out object? dependency)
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

            // Any other type yields false with a null dependency.
            dependency = null;
            return false;
        }

        private sealed class NullPluginDialog : IPluginDialog
        {
            public Task ShowMessageDialog(string message) => Task.CompletedTask;
        }

        private sealed class NullPluginApplicationControl : IPluginApplicationControl
        {
            public void ShowMainWindow()
            {
            }
        }
    }
}

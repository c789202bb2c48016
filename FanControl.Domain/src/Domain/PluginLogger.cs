/*
 * Forwards plugin log messages to the wrapped ILogger with showUser set to false, marking them as
 * not meant for the user.
 */
using FanControl.Plugins;

namespace FanControl.Domain
{
    public class PluginLogger : IPluginLogger
    {
        private readonly ILogger _logger;

        public PluginLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Log(string message)
        {
            _logger.Log(message, showUser: false);
        }
    }
}

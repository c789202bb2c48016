/*
 * Loads plugins of a given type and installs a plugin from a zip file, returning an IResult.
 */
using FanControl.Models;
using FanControl.Plugins;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public interface IPluginService
    {
        IEnumerable<T> LoadPlugins<T>() where T : class, IPlugin;
        IResult<string> InstallPlugin(string zipFilePath);
    }
}

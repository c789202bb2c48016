/*
 * Hardware access layer: a sensor provider that also lists loaded plugins by name, produces a text
 * report and refreshes hardware. A refresh runs either once through Refresh or through TryRefresh,
 * which takes a try count, a delay, an optional cancellation token and an optional
 * ISensorValidation check. The LHM, NvAPI and ADLX settings and the disabled plugin list are
 * applied through Set methods that return a bool.
 */
using FanControl.Models;
using FanControl.Serializable;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace FanControl.Domain
{
    public interface IComputerAccessLayer : ISensorProvider
    {
        event Action<(string Source, Task RunningTask, Action Cancel)> InternalRefresh;

        IEnumerable<(string PluginName, ISensorProvider SensorProvider)> LoadedPlugins { get; }
        event Action Initialized;
        event Action Closing;

        string GetReport();

        /// <summary>
        /// Refreshes the hardware information.
        /// </summary>
        IResult<InitializationResult> Refresh();

        bool SetLHMSettings(SerializableLibreHardwareMonitorSettings settings);
        bool SetDisabledPlugins(string[] disabledPlugins);
        bool SetNvAPIWrapperSettings(SerializableNvApiWrapperSettings settings);
        bool SetAdlxWrapperSettings(SerializableAdlxWrapperSettings settings);

        Task<IResult<InitializationResult>> TryRefresh(int _tryCount, TimeSpan _delay, CancellationToken? token = null, ISensorValidation sensorValidation = null);
    }

    public interface ISensorValidation
    {
        bool ValidateSensors(IComputerAccessLayer computerAccessLayer, out string failReason);
    }
}

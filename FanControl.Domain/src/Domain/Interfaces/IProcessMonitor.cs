/*
 * A disposable process watcher. It checks whether a named process is active and reports its Start
 * and Stop events through a returned disposable.
 */
using System;

namespace FanControl.Domain.Interfaces
{
    public interface IProcessMonitor : IDisposable
    {
        bool IsActive(string processName);
        IDisposable MonitorProcess(string processName, Action<ProcessEvent> action);
    }
}

namespace FanControl.Domain
{
    public enum ProcessEvent
    {
        Start,
        Stop
    }
}

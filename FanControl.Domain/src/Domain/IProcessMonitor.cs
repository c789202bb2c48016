/*
 * Contract for watching a named process and reporting its events to a callback, returning a
 * disposable per watch.
 */
using System;

namespace FanControl.Domain
{
    public interface IProcessMonitor : IDisposable
    {
        IDisposable MonitorProcess(string processName, Action<ProcessEvent> action);
    }
}

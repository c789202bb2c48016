/*
 * Notifies subscribers when named processes start and stop, using WMI creation and deletion events
 * on Win32_Process. Subscriptions live in a case-insensitive map from process name to
 * ProcessSubscription. Each subscription counts running instances, so callbacks fire only on the
 * first start and the last stop. Every subscribe or unsubscribe tears down both watchers and
 * rebuilds them with one query covering all current names, and the event handlers look up the
 * reported name in the map.
 */
using FanControl.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace FanControl.Domain
{
    public class ProcessMonitor : IProcessMonitor, IDisposable
    {
        /// <summary>
        /// WMI based process monitor
        /// </summary>
        ///
        private readonly Dictionary<string, ProcessSubscription> _processActions = new Dictionary<string, ProcessSubscription>(StringComparer.OrdinalIgnoreCase);
        private ManagementEventWatcher _startWatcher;
        private ManagementEventWatcher _stopWatcher;

        public bool IsActive(string processName)
        {
            // GetProcessesByName expects a name without its extension, so ".exe" is stripped; the
            // replace is case-sensitive.
            return Process.GetProcessesByName(processName.Replace(".exe", "")).Length > 0;
        }

        public IDisposable MonitorProcess(string processName, Action<ProcessEvent> action)
        {
            // Counted before the subscription exists, so a new ProcessSubscription starts with the
            // current instance count. If that count is above zero, it calls the action with Start
            // at once.
            var startingProcessCount = ProcessCount(processName);
            if (_processActions.ContainsKey(processName))
            {
                // An existing subscription keeps its own count, and the new action receives Start
                // immediately if that count is above zero.
                _processActions[processName].AddAction(action);
            }
            else
            {
                _processActions[processName] = new ProcessSubscription(action, startingProcessCount);
            }
            RefreshCurrentWatchers();

            // Removing the last action drops the name from the map, so the rebuild then leaves it
            // out of the queries.
            return new Disposable(() =>
            {
                var processSubscription = _processActions[processName];
                processSubscription.RemoveAction(action);
                if (processSubscription.IsEmpty)
                    _processActions.Remove(processName);
                RefreshCurrentWatchers();
            });
        }

        private void RefreshCurrentWatchers()
        {
            // The old watchers are stopped and detached first, so no handler fires twice for one
            // event.
            DisposeCurrentWatchers();

            // Build the query for multiple process names
            string[] pNames = _processActions.Keys.ToArray();
            // With no names left, no watchers are created.
            if (pNames.Length == 0)
                return;
            // For "a.exe" and "b.exe" this builds: SELECT * FROM __InstanceCreationEvent WITHIN 1
            // WHERE TargetInstance ISA 'Win32_Process' AND (TargetInstance.Name = 'a.exe' OR
            // TargetInstance.Name = 'b.exe'). WITHIN 1 sets a one-second polling interval.
            string pcreatequery = BuildWMIQuery(pNames, "__InstanceCreationEvent");
            string pdeletequery = BuildWMIQuery(pNames, "__InstanceDeletionEvent");

            // Initialize the watchers
            _startWatcher = new ManagementEventWatcher(new WqlEventQuery(pcreatequery));
            _stopWatcher = new ManagementEventWatcher(new WqlEventQuery(pdeletequery));

            // Set the event handlers for processName
            _startWatcher.EventArrived += OnProcessStart;
            _stopWatcher.EventArrived += OnProcessStop;

            // Start watching
            _startWatcher.Start();
            _stopWatcher.Start();
        }

        /// <summary>
        /// Runs on a WMI thread rather than the subscriber's thread; ProcessSubscription.Event
        /// serializes these calls with a lock.
        /// </summary>
        private void OnProcessStart(object sender, EventArrivedEventArgs e)
        {
            // Extract the process name from the event
            string processName = ((ManagementBaseObject)e.NewEvent["TargetInstance"])["Name"].ToString();
            // Check if this event corresponds to our watchers
            if (_processActions.TryGetValue(processName, out var processSubscription))
            {
                processSubscription.Event(ProcessEvent.Start);
            }
        }

        private void OnProcessStop(object sender, EventArrivedEventArgs e)
        {
            // Extract the process name from the event
            string processName = ((ManagementBaseObject)e.NewEvent["TargetInstance"])["Name"].ToString();

            // Check if this event corresponds to our watchers
            if (_processActions.TryGetValue(processName, out var processSubscription))
            {
                processSubscription.Event(ProcessEvent.Stop);
            }
        }

        private static string BuildWMIQuery(string[] processNames, string eventType)
        {
            string pquery = $"SELECT * FROM {eventType} WITHIN 1 " +
                            $"WHERE TargetInstance ISA 'Win32_Process' AND (";

            // Append all process names to the query
            for (int i = 0; i < processNames.Length; i++)
            {
                pquery += $"TargetInstance.Name = '{EscapeWqlString(processNames[i])}'";
                if (i < processNames.Length - 1)
                    pquery += " OR "; // Add "OR" between multiple process names
            }

            pquery += ")"; // Close the query with ')'
            return pquery;
        }

        private static string EscapeWqlString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; "O'Brien" becomes "O\'Brien".
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private static int ProcessCount(string processName)
        {
            return Process.GetProcessesByName(processName.Replace(".exe", "")).Length;
        }

        public void Dispose()
        {
            // The watchers are disposed first, so no event arrives while the map is being cleared.
            DisposeCurrentWatchers();
            _processActions.Clear();
        }

        private void DisposeCurrentWatchers()
        {
            if (_startWatcher != null)
            {
                _startWatcher.Stop();
                _startWatcher.EventArrived -= OnProcessStart;
                _startWatcher.Dispose();
                _startWatcher = null;
            }
            if (_stopWatcher != null)
            {
                _stopWatcher.Stop();
                _stopWatcher.EventArrived -= OnProcessStop;
                _stopWatcher.Dispose();
                _stopWatcher = null;
            }
        }
    }
}

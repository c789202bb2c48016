/*
 * Manages the set of hardware sensor backends: three built-in providers (LHM, NVApi, ADLX) plus
 * any loaded plugins. Initialize opens the enabled providers and subscribes Update to the
 * application clock. Close unsubscribes from the clock and tears the providers down, and Refresh
 * and TryRefresh both run Close followed by Initialize. _lock serializes changes to the provider
 * list, the per-tick updates and the refresh handlers. The Set* methods only edit
 * _disabledBackendProviders, which takes effect at the next Initialize. Refreshes requested by
 * providers themselves go through DoInternalRefreshRoutine, which publishes a cancellable task on
 * InternalRefresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain.BackendProviders.ADLX;
using FanControl.Domain.BackendProviders.LHM;
using FanControl.Domain.BackendProviders.NVApiWrapper;
using FanControl.Domain.BackendProviders.Plugin;
using FanControl.Domain.Utilities;
using FanControl.Models;
using FanControl.Plugins;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain
{
    public class ComputerAccessLayer : IComputerAccessLayer
    {
        /// <summary>
        /// Failures are counted per provider name and never reset by a successful update, only by
        /// Close or removal. For example, a provider that throws on any five ticks since the last
        /// Close, consecutive or not, is stopped on the fifth.
        /// </summary>
        private const int MAX_BACKENDPROVIDER_UPDATE_FAIL_COUNT = 5;

        /// <summary>
        /// Shared by Initialize, Close, Update and the LHM handler, so a clock tick never polls a
        /// list that is being rebuilt.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly IApplicationClock _applicationClock;
        private readonly LHMBackendProvider _lhm;
        private readonly NVApiWrapperBackendProvider _nvApi;
        private readonly ADLXWrapperBackendProvider _adlx;

        /// <summary>
        /// Providers active in the current session: filled by Initialize, emptied by Close in its
        /// finally block, and shrunk by Update when a provider exceeds the failure limit.
        /// </summary>
        private readonly List<IBackendProvider> _backendProviders = new List<IBackendProvider>();

        /// <summary>
        /// Holds both plugin names and built-in provider names; Initialize skips every provider
        /// whose name is in here.
        /// </summary>
        private readonly HashSet<string> _disabledBackendProviders = new HashSet<string>();
        private readonly Dictionary<string, int> _backendProviderUpdateFailCount = new Dictionary<string, int>();

        /// <summary>
        /// Every loaded plugin wrapper, including disabled ones, so LoadedPlugins can list plugins
        /// that are not running.
        /// </summary>
        private readonly List<PluginBackendProvider> _plugins = new List<PluginBackendProvider>();
        /// <summary>
        /// Set only by Dispose; Update checks it so clock ticks arriving after disposal do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Creates the built-in providers without opening them; only LHM's SensorChanged is wired
        /// here, and Dispose unhooks it.
        /// </summary>
        public ComputerAccessLayer(ILogger logger, IPluginService pluginService, IApplicationClock applicationClock)
        {
            _logger = logger;
            _pluginService = pluginService;
            _applicationClock = applicationClock;
            _lhm = new LHMBackendProvider(logger);
            _lhm.SensorChanged += LHM_SensorChanged;
            _nvApi = new NVApiWrapperBackendProvider(logger);
            _adlx = new ADLXWrapperBackendProvider(logger);
        }

        /// <summary>
        /// Does not call Close or Initialize; it only raises the Closing and Initialized events,
        /// under a clock hold and _lock. Cancellation is checked before each event, so a cancel
        /// arriving between them skips Initialized.
        /// </summary>
        private void LHM_SensorChanged()
        {
            DoInternalRefreshRoutine(cts =>
            {
                return Task.Run(() =>
                {
                    // The hold spans both events and is released by the using block even on an
                    // early return.
                    using (_applicationClock.Hold())
                    {
                        lock (_lock)
                        {
                            if (cts.IsCancellationRequested)
                                return;

                            Closing();

                            if (cts.IsCancellationRequested)
                                return;

                            Initialized();
                        }
                    }
                });
            }, _lhm.Name);
        }

        /// <summary>
        /// Senders that are not an IBackendProvider are ignored; otherwise a full refresh is
        /// attempted up to 3 times, 3 seconds apart, and can be cancelled through InternalRefresh.
        /// </summary>
        private void BackendProvider_RefreshRequested(object sender, EventArgs args)
        {
            if (!(sender is IBackendProvider backendProvider))
                return;

            DoInternalRefreshRoutine(cts =>
            {
                return TryRefresh(3, TimeSpan.FromSeconds(3), cts.Token);
            }, backendProvider.Name);
        }

        /// <summary>
        /// Subscribers to InternalRefresh receive tcs.Task and cts.Cancel. The task completes with
        /// true when the action finishes, or becomes Canceled as soon as cts is cancelled, even
        /// while the action is still running.
        /// </summary>
        private void DoInternalRefreshRoutine(Func<System.Threading.CancellationTokenSource, System.Threading.Tasks.Task> internalRefreshAction, string source)
        {
            var tcs = new TaskCompletionSource<bool>();
            var cts = new CancellationTokenSource();
            // Because this callback can complete tcs at any moment, every later completion below
            // has to tolerate an already finished task.
            cts.Token.Register(() => tcs.TrySetCanceled());
            InternalRefresh?.Invoke((source, tcs.Task, cts.Cancel));
            // A subscriber may cancel synchronously inside the event; the registered callback has
            // then already cancelled tcs, so TrySetResult leaves it cancelled. Return without
            // running the action.
            if (cts.IsCancellationRequested) { cts.Dispose(); tcs.TrySetResult(false); return; }

            // The continuation runs whatever the action's outcome and ignores it; it disposes cts
            // and sets true unless cancellation already completed tcs. Exceptions thrown by the
            // continuation are sent to the logger under this method's name.
            internalRefreshAction(cts).ContinueWith(_ => { cts.Dispose(); if (!tcs.Task.IsCompleted) tcs.SetResult(true); }).SafeFireAndForget(ex => _logger.Log(ex, nameof(DoInternalRefreshRoutine)), false);
        }

        /// <summary>
        /// A single synchronous attempt. A non-success result is logged with flag true, and a
        /// thrown exception, such as Initialize's double-initialization exception, is turned into a
        /// failed result.
        /// </summary>
        public IResult<InitializationResult> Refresh()
        {
            var initResult = Result.Default<InitializationResult>();
            try
            {
                initResult = Close().Then(() => Initialize());

                if (!initResult.IsSuccess)
                    _logger.Log(initResult.GetMessage(), true);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(Refresh));
                initResult = Result.Fail<InitializationResult>(ex);
            }

            return initResult;
        }

        /// <summary>
        /// Runs on the thread pool. A successful attempt is returned at once unless
        /// sensorValidation rejects it, in which case its message is folded in and the loop
        /// continues. Example: tryCount 3, delay 3s, every attempt failing gives three attempts,
        /// three delays (about 9s), then the retry-exceeded message. A tryCount of 0 or less makes
        /// no attempt at all.
        /// </summary>
        public Task<IResult<InitializationResult>> TryRefresh(int tryCount, TimeSpan delay, CancellationToken? token = default, ISensorValidation sensorValidation = null)
        {
            return System.Threading.Tasks.Task.Run<IResult<InitializationResult>>(async () =>
            {
                var tries = tryCount;
                // Without a token the delays cannot be cancelled.
                var cancellationToken = token ?? CancellationToken.None;
                var result = Result.Default<InitializationResult>();

                try
                {
                    while (tries-- > 0)
                    {
                        result = Close().Then(() => Initialize());

                        if (IResultExtensions.IsSuccess(result))
                        {
                            string validationMessage = "";
                            // No validator counts as valid; the message is pre-set because the out
                            // value is only assigned when a validator runs.
                            var isValidationSuccessfull = sensorValidation?.ValidateSensors(this, out validationMessage) ?? true;
                            if (isValidationSuccessfull)
                                return result;

                            result = result.ThenFail($"Sensor validation failed: {validationMessage}");
                        }

                        // Cancellation throws here and lands in the catch below, so a cancelled
                        // run returns the last attempt's result without the retry-exceeded
                        // message.
                        await System.Threading.Tasks.Task.Delay(delay, cancellationToken);
                    }

                    result = result.ThenFail($"Try refresh failed. Retry count ({tryCount}) exceeded.");
                }
                catch (OperationCanceledException)
                {
                    // we have nothing to do here
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(TryRefresh));
                }
                finally
                {
                    // Runs on every path, so cancelled and failed runs are logged with flag false.
                    if (!IResultExtensions.IsSuccess(result))
                        _logger.Log(result.GetMessage(), false);
                }

                return result;
            });
        }

        /// <summary>
        /// A provider counts as opened only if it exposes at least one sensor.
        /// </summary>
        private static bool HasSensors(IBackendProvider backendProvider)
        {
            return backendProvider.AllSensors.Any();
        }

        /// <summary>
        /// Throws if any current provider still has sensors, so Close must run first. Failure is
        /// returned only when at least one provider was selected and none opened; an empty
        /// selection counts as success.
        /// </summary>
        public IResult<InitializationResult> Initialize()
        {
            if (_backendProviders.Any(x => x.AllSensors.Any()))
                throw new Exception("Initialization was called twice or closing failed.");

            // The out delegates are invoked below with provider names and report into the result,
            // whose OpenedProviders decides success at the end.
            var initResult = new InitializationResult(out var openedProvider, out var failedProvider);
            lock (_lock)
            {
                try
                {
                    var loadedPlugins = _pluginService.LoadPlugins<IPlugin>().ToArray();

                    // Wrapping order is IPlugin3 plugins first, then IPlugin2 plugins not already
                    // taken, then plugins that are not IPlugin2. Each group passes its own static
                    // type to the PluginBackendProvider constructor.
                    var plugins2 = loadedPlugins.OfType<IPlugin2>();
                    var plugins3 = loadedPlugins.OfType<IPlugin3>();

                    // Cleared so that repeated Initialize calls do not accumulate wrappers.
                    _plugins.Clear();

                    foreach (var plugin in plugins3)
                    {
                        _plugins.Add(new PluginBackendProvider(plugin, _logger));
                    }

                    foreach (var plugin in plugins2.Except(plugins3))
                    {
                        _plugins.Add(new PluginBackendProvider(plugin, _logger));
                    }

                    foreach (var plugin in loadedPlugins.Except(plugins2))
                    {
                        _plugins.Add(new PluginBackendProvider(plugin, _logger));
                    }

                    foreach (var plugin in _plugins)
                    {
                        // Disabled plugins stay in _plugins but are never opened.
                        if (_disabledBackendProviders.Contains(plugin.Name))
                            continue;

                        _backendProviders.Add(plugin);
                    }

                    if (!_disabledBackendProviders.Contains(_lhm.Name))
                        _backendProviders.Add(_lhm);

                    // NVApi and ADLX are used only when they are not disabled and are reported
                    // available; ADLX is checked with both argument values. LHM's GPU exclusion
                    // flags follow these results.
                    var nvApiEnabled = !_disabledBackendProviders.Contains(_nvApi.Name) && _nvApi.IsAvailable();
                    var adlxEnabled = !_disabledBackendProviders.Contains(_adlx.Name) && (_adlx.IsAvailable(false) || _adlx.IsAvailable(true));

                    _lhm.ExcludeNvidiaGPU = nvApiEnabled;
                    _lhm.ExcludeAmdGPU = adlxEnabled;

                    if (nvApiEnabled)
                        _backendProviders.Add(_nvApi);

                    if (adlxEnabled)
                        _backendProviders.Add(_adlx);
                }
                catch (Exception ex)
                {
                    // A failure while loading or selecting is only logged; providers already added
                    // are still opened below.
                    _logger.Log(ex, nameof(Initialize));
                }

                foreach (var backend in _backendProviders)
                {
                    try
                    {
                        // A provider that opens but has no sensors is reported as failed and not
                        // subscribed, yet it stays in _backendProviders, so Update and Close still
                        // reach it.
                        if (backend.Open() && HasSensors(backend))
                        {
                            openedProvider?.Invoke(backend.Name);
                            backend.RefreshRequested += BackendProvider_RefreshRequested;
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(Initialize));
                    }

                    failedProvider?.Invoke(backend.Name);
                }

                Initialized?.Invoke();
            }
            // Subscribed after the lock is released; Close removes this subscription before taking
            // the lock.
            _applicationClock.Subscribe(Update);

            if (_backendProviders.Count > 0 && !initResult.OpenedProviders.Any())
                return Result.Fail(initResult);

            return Result.Success(initResult);
        }

        /// <summary>
        /// Unsubscribing first stops new ticks from polling providers that are being closed.
        /// Per-provider exceptions are gathered into one AggregateException without stopping the
        /// rest, and the finally block empties the list on every path, which satisfies Initialize's
        /// precondition.
        /// </summary>
        public IResult Close()
        {
            _applicationClock.Unsubscribe(Update);

            lock (_lock)
            {
                try
                {
                    Closing?.Invoke();
                    _backendProviderUpdateFailCount.Clear();

                    var exceptions = new List<Exception>();
                    foreach (var backend in _backendProviders)
                    {
                        try
                        {
                            backend.RefreshRequested -= BackendProvider_RefreshRequested;
                            backend.Close();
                        }
                        catch (Exception ex)
                        {
                            exceptions.Add(ex);
                            _logger.Log(ex, nameof(Close));
                        }
                    }

                    if (exceptions.Count > 0)
                        return Result.Fail(new AggregateException(exceptions.ToArray()));

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(Close));
                    return Result.Fail(ex);
                }
                finally
                {
                    _backendProviders.Clear();
                }
            }
        }

        /// <summary>
        /// Replaces only the plugin entries, keeping the built-in names. Returns whether the
        /// distinct new list differs from the current plugin entries as a set. Example: current
        /// {A,B} and new [B,A,A] give false; new [A] gives true.
        /// </summary>
        public bool SetDisabledPlugins(string[] disabledPlugins)
        {
            var defaultProviders = new[]
            {
                _nvApi.Name,
                _adlx.Name,
                _lhm.Name
            };

            var disabledButDefaultProviders = _disabledBackendProviders.Except(defaultProviders).ToArray();
            var disabledPluginsArr = disabledPlugins.Distinct().ToArray();
            var hasChanges =
                disabledPluginsArr.Length != disabledButDefaultProviders.Length ||
                disabledPluginsArr.Any(p => !disabledButDefaultProviders.Contains(p));

            _disabledBackendProviders.RemoveWhere(x => !defaultProviders.Contains(x));
            foreach (var p in disabledPluginsArr)
                _disabledBackendProviders.Add(p);

            return hasChanges;
        }

        /// <summary>
        /// Enabled requires both settings.Enabled and an available library, while hasChanges
        /// compares the settings only. LHM's exclusion flag is updated immediately.
        /// </summary>
        public bool SetNvAPIWrapperSettings(SerializableNvApiWrapperSettings settings)
        {
            var hasChanges = !_nvApi.Settings.IsEquivalentTo(settings);
            var enabled = _nvApi.IsAvailable() && settings.Enabled;

            if (enabled)
                _disabledBackendProviders.Remove(_nvApi.Name);
            else
                _disabledBackendProviders.Add(_nvApi.Name);

            _lhm.ExcludeNvidiaGPU = enabled;
            _nvApi.Settings = settings;

            return hasChanges;
        }

        /// <summary>
        /// Enabled comes from the settings alone; Initialize still checks ADLX availability before
        /// using the provider.
        /// </summary>
        public bool SetAdlxWrapperSettings(SerializableAdlxWrapperSettings settings)
        {
            var hasChanges = !_adlx.Settings.IsEquivalentTo(settings);
            var enabled = settings.Enabled;

            if (enabled)
                _disabledBackendProviders.Remove(_adlx.Name);
            else
                _disabledBackendProviders.Add(_adlx.Name);

            _lhm.ExcludeAmdGPU = enabled;
            _adlx.Settings = settings;

            return hasChanges;
        }

        /// <summary>
        /// Settings are stored before the enabled check, so they apply whether LHM is enabled or
        /// disabled.
        /// </summary>
        public bool SetLHMSettings(SerializableLibreHardwareMonitorSettings settings)
        {
            var hasChanges = !_lhm.Settings.IsEquivalentTo(settings);
            _lhm.Settings = settings;

            if (settings.Enabled)
            {
                _disabledBackendProviders.Remove(_lhm.Name);
                return hasChanges;
            }

            _disabledBackendProviders.Add(_lhm.Name);
            return hasChanges;
        }

        /// <summary>
        /// Evaluated lazily over the current provider list, so the sequence is empty after Close.
        /// </summary>
        public IEnumerable<IControlSensorSource> ControlSensors => _backendProviders.SelectMany(x => x.ControlSensors);

        public IEnumerable<ISensorSource> AllSensors => _backendProviders.SelectMany(x => x.AllSensors);

        /// <summary>
        /// A snapshot array that includes disabled plugins.
        /// </summary>
        public IEnumerable<(string Name, ISensorProvider SensorProvider)> LoadedPlugins =>
            _plugins.Select(plugin => { ISensorProvider sensorProvider = plugin; return (plugin.Name, sensorProvider); }).ToArray();

        public event Action Closing;
        public event Action Initialized;
        /// <summary>
        /// Raised by DoInternalRefreshRoutine with the requesting provider's name, the completion
        /// task and a cancel action.
        /// </summary>
        public event Action<(string Source, System.Threading.Tasks.Task Task, Action Cancel)> InternalRefresh;

        /// <summary>
        /// Only LHM contributes to the report.
        /// </summary>
        public string GetReport() => _lhm.GetReport();

        #region Update

        /// <summary>
        /// A throwing provider has its count raised but does not stop the others. The counts are
        /// scanned only on a tick where at least one failure occurred.
        /// </summary>
        private void Update()
        {
            if (_disposed)
                return;

            var updateFail = false;
            lock (_lock)
            {
                foreach (var backendProvider in _backendProviders)
                {
                    try
                    {
                        backendProvider.Update();
                    }
                    catch (Exception ex)
                    {
                        if (!_backendProviderUpdateFailCount.ContainsKey(backendProvider.Name))
                            _backendProviderUpdateFailCount[backendProvider.Name] = 0;

                        _backendProviderUpdateFailCount[backendProvider.Name]++;
                        updateFail = true;

                        _logger.Log(ex, nameof(Update));
                    }
                }

                if (updateFail)
                {
                    // Iterates a copy because entries are removed inside the loop. The null check
                    // covers counts left for a provider that is no longer in the list.
                    foreach (var kv in _backendProviderUpdateFailCount.ToArray())
                    {
                        if (kv.Value >= MAX_BACKENDPROVIDER_UPDATE_FAIL_COUNT)
                        {
                            var backendProvider = _backendProviders.FirstOrDefault(x => x.Name == kv.Key);
                            if (backendProvider != null)
                            {
                                _backendProviders.Remove(backendProvider);
                                backendProvider.Close();

                                _logger.Log($"{backendProvider.Name} failed and was stopped. Refresh (CTRL+R) to attempt to restart it.", true);
                                _backendProviderUpdateFailCount.Remove(backendProvider.Name);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Repeated calls return immediately. The flag is set before Close so that late Update
        /// ticks exit early, and the Close result is discarded.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _lhm.SensorChanged -= LHM_SensorChanged;
            Close();
        }

        #endregion
    }
}

namespace FanControl.Domain
{
    using FanControl.Domain.BackendProviders.ADLX;
    using FanControl.Domain.BackendProviders.LHM;
    using FanControl.Domain.BackendProviders.NVApiWrapper;
    using FanControl.Domain.BackendProviders.Plugin;
    using FanControl.Domain.Utilities;
    using FanControl.Models;
    using FanControl.Plugins;
    using FanControl.Serializable;
    using FanControl.Serializable.Interfaces;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class ComputerAccessLayer : IComputerAccessLayer
    {
        #region Private Fields

        private const int MAX_BACKENDPROVIDER_UPDATE_FAIL_COUNT = 5;
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly IApplicationClock _applicationClock;
        private readonly object _lock = new object();
        private readonly object _internalRefreshLock = new object();
        /// <summary>
        /// This is the tail of the internal refresh queue. It starts completed, so the first
        /// refresh runs at once.
        /// </summary>
        private Task _lastInternalRefresh = Task.CompletedTask;

        // BackendProviders
        private readonly LHMBackendProvider _lhm;
        private readonly NVApiWrapperBackendProvider _nvApi;
        private readonly ADLXWrapperBackendProvider _adlx;

        private readonly List<IBackendProvider> _backendProviders = new List<IBackendProvider>();
        private readonly HashSet<string> _disabledBackendProviders = new HashSet<string>();
        private readonly Dictionary<string, int> _backendProviderUpdateFailCount = new Dictionary<string, int>();

        private readonly List<PluginBackendProvider> _plugins = new List<PluginBackendProvider>();
        private bool _disposed;

        #endregion Private Fields

        #region Public Constructors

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

        #endregion Public Constructors

        #region Public Events

        public event Action Closing;

        public event Action Initialized;

        public event Action<(string Source, Task RunningTask, Action Cancel)> InternalRefresh;

        #endregion Public Events

        #region Private Methods

        /// <summary>
        /// Subscribers see Closing then Initialized under the provider lock, but the providers are
        /// not closed or reopened. Cancellation is checked inside the lock so a refresh cancelled
        /// while waiting for it raises nothing.
        /// </summary>
        private void LHM_SensorChanged()
        {
            DoInternalRefreshRoutine((cts) => Task.Run(() =>
            {
                lock (_lock)
                {
                    if (cts.IsCancellationRequested)
                    {
                        return;
                    }

                    Closing();
                    Initialized();
                }
            }), _lhm.Name);
        }

        private void BackendProvider_RefreshRequested(object sender, EventArgs args)
        {
            if (sender is IBackendProvider backendProvider)
            {
                DoInternalRefreshRoutine(async (cts) =>
                {
                    var result = await TryRefresh(tryCount: 3, delay: TimeSpan.FromSeconds(3), token: cts.Token).ConfigureAwait(false);
                    // Cancellation during the retries ends as a cancelled refresh rather than a
                    // failure.
                    cts.Token.ThrowIfCancellationRequested();
                    if (!result.IsSuccess)
                    {
                        throw new InvalidOperationException(result.GetMessage(), result.Exception);
                    }
                }, backendProvider.Name);
            }
        }

        /// <summary>
        /// Refreshes run one at a time in call order. Each call chains onto the previous one's
        /// queue task, and callers receive a separate task that reports the outcome.
        /// </summary>
        private void DoInternalRefreshRoutine(Func<CancellationTokenSource, Task> internalRefreshAction, string source)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var cts = new CancellationTokenSource();
            var cancellationLock = new object();
            var finished = false;

            // The event is raised before queueing, so a subscriber can cancel a refresh that is
            // still waiting. With no subscriber, nothing can cancel it.
            InternalRefresh?.Invoke((source, tcs.Task, () =>
            {
                // The finished flag and this lock stop Cancel from reaching the token source after
                // the finally block has disposed it.
                lock (cancellationLock)
                {
                    if (!finished)
                    {
                        cts.Cancel();
                    }
                }
            }));

            lock (_internalRefreshLock)
            {
                var previousRefresh = _lastInternalRefresh;
                var queueCompletion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _lastInternalRefresh = queueCompletion.Task;

                Task.Run(async () =>
                {
                    try
                    {
                        await previousRefresh.ConfigureAwait(false);
                        // A refresh cancelled while waiting behind earlier ones never runs its
                        // action.
                        cts.Token.ThrowIfCancellationRequested();

                        using (_applicationClock.Hold())
                        {
                            // The using block spans the await, so the clock hold lasts until the
                            // action's task completes, not just until it returns.
                            await internalRefreshAction(cts).ConfigureAwait(false);
                        }

                        cts.Token.ThrowIfCancellationRequested();
                        tcs.TrySetResult(true);
                    }
                    catch (OperationCanceledException) when (cts.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                    }
                    catch (Exception e)
                    {
                        tcs.TrySetException(e);
                        _logger.Log(e, nameof(DoInternalRefreshRoutine));
                    }
                    finally
                    {
                        lock (cancellationLock)
                        {
                            finished = true;
                            cts.Dispose();
                        }

                        // The queue task is always completed and never faulted, so one failed or
                        // cancelled refresh does not block later ones.
                        queueCompletion.TrySetResult(true);
                    }
                }).SafeFireAndForget(ex => _logger.Log(ex, nameof(DoInternalRefreshRoutine)));
            }
        }

        #endregion Private Methods

        #region Public Methods

        public IResult<InitializationResult> Refresh()
        {
            IResult<InitializationResult> result = Result.Default<InitializationResult>();
            try
            {
                result = Close()
                    .Then(Initialize);

                if (!result.IsSuccess)
                {
                    _logger.Log(result.GetMessage(), true);
                }
            }
            catch (Exception e)
            {
                _logger.Log(e, nameof(Refresh));
                result = Result.Fail<InitializationResult>(e);
            }
            return result;
        }

        public Task<IResult<InitializationResult>> TryRefresh(int tryCount, TimeSpan delay, CancellationToken? token = null, ISensorValidation sensorValidation = null)
        {
            return Task.Run(async () =>
            {
                var retry = tryCount;
                IResult<InitializationResult> result = Result.Default<InitializationResult>();
                try
                {
                    // tryCount 3 gives three Close/Initialize attempts. A tryCount of 0 or less
                    // makes no attempt and ends with the retry-exceeded failure.
                    while (retry-- > 0)
                    {
                        result = Close().Then(Initialize);
                        if (result.IsSuccess())
                        {
                            // A null validator makes this expression null, not false, so any
                            // successful initialization is returned.
                            if (sensorValidation?.ValidateSensors(this, out var failedPart) == false)
                            {
                                result = result.ThenFail("Sensor validation failed: " + failedPart);
                            }
                            else
                            {
                                return result;
                            }
                        }

                        // The delay also follows the last failed attempt. Cancelling the token
                        // ends the loop through the OperationCanceledException handler, returning
                        // the last result.
                        await Task.Delay(delay, token ?? CancellationToken.None);
                    }

                    // Retry exceeded
                    result = result.ThenFail($"Try refresh failed. Retry count ({tryCount}) exceeded.");
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    _logger.Log(e, nameof(TryRefresh));
                }
                finally
                {
                    if (!result.IsSuccess())
                    {
                        _logger.Log(result.GetMessage(), false);
                    }
                }
                return result;
            });
        }

        private static bool HasSensors(IBackendProvider backendProvider)
        {
            return backendProvider.AllSensors.Any();
        }

        /// <summary>
        /// Precondition: Close must have run first. Close always empties the provider list, so any
        /// provider still holding sensors means that did not happen.
        /// </summary>
        public IResult<InitializationResult> Initialize()
        {
            if (_backendProviders.Any(x => x.AllSensors.Any()))
            {
                throw new Exception("Initialization was called twice or closing failed.");
            }

            var result = new InitializationResult(out var addOpenedProvider, out var addFailedProvider);

            lock (_lock)
            {
                #region BackendProvider initialiazation

                try
                {
                    // Each plugin is wrapped once under its most specific interface: IPlugin3
                    // first, then IPlugin2 that is not IPlugin3, then plain IPlugin.
                    var allPluginProviders = _pluginService.LoadPlugins<IPlugin>().ToArray();
                    var plugins2 = allPluginProviders.OfType<IPlugin2>();
                    var plugins3 = allPluginProviders.OfType<IPlugin3>();
                    _plugins.Clear();

                    foreach (var plugin3 in plugins3)
                    {
                        _plugins.Add(new PluginBackendProvider(plugin3, _logger));
                    }
                    foreach (var plugin2 in plugins2.Except(plugins3))
                    {
                        _plugins.Add(new PluginBackendProvider(plugin2, _logger));
                    }
                    foreach (var plugin in allPluginProviders.Except(plugins2))
                    {
                        _plugins.Add(new PluginBackendProvider(plugin, _logger));
                    }

                    // Disabled plugins stay in _plugins, so they still appear in LoadedPlugins,
                    // but they are never opened or updated.
                    foreach (var driver in _plugins)
                    {
                        if (!_disabledBackendProviders.Contains(driver.Name))
                        {
                            _backendProviders.Add(driver);
                        }
                    }

                    if (!_disabledBackendProviders.Contains(_lhm.Name))
                    {
                        _backendProviders.Add(_lhm);
                    }

                    // Each GPU provider needs both conditions: its name must not be disabled, and
                    // its library must be available on this machine.
                    var nvApiAvailable = !_disabledBackendProviders.Contains(_nvApi.Name) && _nvApi.IsAvailable();
                    var amdAvailable = !_disabledBackendProviders.Contains(_adlx.Name) && (_adlx.IsAvailable(false) || _adlx.IsAvailable(true));

                    // Needs be configured before the driver is activated
                    _lhm.ExcludeNvidiaGPU = nvApiAvailable;
                    _lhm.ExcludeAmdGPU = amdAvailable;

                    // LHM before nvapi because fan-control LHM only finds fans on nvapi controlled GPUS but not on LHM controlled GPUs.
                    if (nvApiAvailable)
                    {
                        _backendProviders.Add(_nvApi);
                    }

                    if (amdAvailable)
                    {
                        _backendProviders.Add(_adlx);
                    }
                }
                catch (Exception e)
                {
                    _logger.Log(e, nameof(Initialize));
                }

                #endregion BackendProvider initialiazation

                #region Backend providers start

                foreach (var backendProvider in _backendProviders)
                {
                    try
                    {
                        // A provider that opens but exposes no sensors counts as failed. Failed
                        // providers stay in the list and are still updated by the clock.
                        if (backendProvider.Open() && HasSensors(backendProvider))
                        {
                            addOpenedProvider(backendProvider.Name);
                            // Only opened providers can request a refresh. Close detaches this
                            // handler from every provider.
                            backendProvider.RefreshRequested += BackendProvider_RefreshRequested;
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Log(e, nameof(Initialize));
                    }

                    addFailedProvider(backendProvider.Name);
                }

                Initialized?.Invoke();

                #endregion Backend providers start
            }

            // The clock subscription happens outside the lock. It only follows a successful Close,
            // since Initialize throws before reaching it otherwise.
            _applicationClock.Subscribe(Update);

            // Initialization fails only if providers exist and none opened. An empty provider list
            // counts as success.
            if (_backendProviders.Count > 0 && !result.OpenedProviders.Any())
            {
                return Result.Fail(result);
            }

            return Result.Success(result);
        }

        public IResult Close()
        {
            // Polling is detached before providers close, so Update does not touch providers that
            // are shutting down.
            _applicationClock.Unsubscribe(Update);

            lock (_lock)
            {
                try
                {
                    Closing?.Invoke();
                    // Failure counts last only until the next Close. Stopped providers get a fresh
                    // count when reinitialized.
                    _backendProviderUpdateFailCount.Clear();

                    var exceptions = new List<Exception>();
                    foreach (var backend in _backendProviders)
                    {
                        // One provider failing to close does not stop the others. All errors are
                        // returned together.
                        try
                        {
                            backend.RefreshRequested -= BackendProvider_RefreshRequested;
                            backend.Close();
                        }
                        catch (Exception e)
                        {
                            exceptions.Add(e);
                            _logger.Log(e, nameof(Close));
                        }
                    }

                    if (exceptions.Count > 0)
                    {
                        return Result.Fail(new AggregateException(exceptions.ToArray()));
                    }
                    else
                    {
                        return Result.Success();
                    }
                }
                catch (Exception e)
                {
                    _logger.Log(e, nameof(Close));
                    return Result.Fail(e);
                }
                finally
                {
                    // The list is cleared even on failure, which keeps the Initialize guard from
                    // rejecting the next call.
                    _backendProviders.Clear();
                }
            }
        }

        /// <summary>
        /// The three built-in provider names in the disabled set are kept. Only plugin names are
        /// replaced, and the return value compares only those.
        /// </summary>
        public bool SetDisabledPlugins(string[] disabledPlugins)
        {

            var defaultProviders = new[] { _nvApi.Name, _adlx.Name, _lhm.Name };
            var disabledButDefaultProviders = _disabledBackendProviders.Except(defaultProviders)
                                                                      .ToArray();

            var distinctDisabledPlugins = disabledPlugins.Distinct()
                                                         .ToArray();

            var hasChanged = distinctDisabledPlugins.Length != disabledButDefaultProviders.Length ||
                             distinctDisabledPlugins.Any(p => disabledButDefaultProviders.Contains(p) == false);
            _disabledBackendProviders.RemoveWhere(x => defaultProviders.Contains(x) == false);
            foreach (var disabledPlugin in distinctDisabledPlugins)
            {
                _disabledBackendProviders.Add(disabledPlugin);
            }

            return hasChanged;
        }

        public bool SetNvAPIWrapperSettings(SerializableNvApiWrapperSettings settings)
        {
            // The return value reflects only a settings change, not whether availability changed
            // the enabled state.
            var result = _nvApi.Settings.IsEquivalentTo(settings) == false;
            var enabled = _nvApi.IsAvailable() && settings.Enabled;

            if (enabled)
            {
                _disabledBackendProviders.Remove(_nvApi.Name);
            }
            else
            {
                _disabledBackendProviders.Add(_nvApi.Name);
            }

            _lhm.ExcludeNvidiaGPU = enabled;
            _nvApi.Settings = settings;

            return result;
        }

        public bool SetAdlxWrapperSettings(SerializableAdlxWrapperSettings settings)
        {
            var result = _adlx.Settings.IsEquivalentTo(settings) == false;
            // Unlike NVAPI, availability is not checked here. Initialize checks it before adding
            // the provider.
            var enabled = settings.Enabled;

            if (enabled)
            {
                _disabledBackendProviders.Remove(_adlx.Name);
            }
            else
            {
                _disabledBackendProviders.Add(_adlx.Name);
            }

            _lhm.ExcludeAmdGPU = enabled;
            _adlx.Settings = settings;

            return result;
        }

        public bool SetLHMSettings(SerializableLibreHardwareMonitorSettings settings)
        {
            var result = _lhm.Settings.IsEquivalentTo(settings) == false;
            _lhm.Settings = settings;

            if (settings.Enabled)
            {
                _disabledBackendProviders.Remove(_lhm.Name);
            }
            else
            {
                _disabledBackendProviders.Add(_lhm.Name);
            }
            return result;
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Like AllSensors, this takes a snapshot under the lock.
        /// </summary>
        public IEnumerable<IControlSensorSource> ControlSensors
        {
            get
            {
                lock (_lock)
                {
                    return _backendProviders.SelectMany(x => x.ControlSensors).ToArray();
                }
            }
        }

        public IEnumerable<ISensorSource> AllSensors
        {
            get
            {
                lock (_lock)
                {
                    return _backendProviders.SelectMany(x => x.AllSensors).ToArray();
                }
            }
        }

        public IEnumerable<(string PluginName, ISensorProvider SensorProvider)> LoadedPlugins => _plugins.Select(plugin =>
        {
            ISensorProvider sensorProvider = plugin;
            return (plugin.Name, sensorProvider);
        }).ToArray();

        public string GetReport()
        {
            return _lhm.GetReport();
        }
        #endregion Public Properties

        #region Private Méthods

        private void Update()
        {
            // The clock may still fire after Dispose. This check makes those calls do nothing.
            if (_disposed)
            {
                return;
            }

            var anyUpdateFailed = false;

            lock (_lock)
            {
                foreach (var driver in _backendProviders)
                {
                    try
                    {
                        driver.Update();
                    }
                    catch (Exception e)
                    {
                        if (!_backendProviderUpdateFailCount.ContainsKey(driver.Name))
                        {
                            _backendProviderUpdateFailCount[driver.Name] = 0;
                        }

                        // A successful update does not reset the count. A provider is stopped
                        // after five failures in total since the last Close, not five in a row.
                        _backendProviderUpdateFailCount[driver.Name]++;
                        anyUpdateFailed = true;

                        _logger.Log(e, nameof(Update));
                    }
                }

                if (anyUpdateFailed)
                {
                    // Iterating over a copy of the counts lets both the provider list and the
                    // counts be modified here.
                    foreach (var kv in _backendProviderUpdateFailCount.ToArray())
                    {
                        if (kv.Value >= MAX_BACKENDPROVIDER_UPDATE_FAIL_COUNT)
                        {
                            var driver = _backendProviders.FirstOrDefault(x => x.Name == kv.Key);
                            if (driver is not null)
                            {
                                // A stopped provider's name is not added to the disabled set, so
                                // the next Close/Initialize tries it again.
                                _backendProviders.Remove(driver);
                                driver.Close();
                                _logger.Log($"{driver.Name} failed and was stopped. Refresh (CTRL+R) to attempt to restart it.", true);
                                _backendProviderUpdateFailCount.Remove(driver.Name);
                            }
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // The handler is detached before Close so that closing the library provider cannot
            // queue a new refresh.
            _lhm.SensorChanged -= LHM_SensorChanged;
            Close();
        }
        #endregion Private Méthods
    }
}

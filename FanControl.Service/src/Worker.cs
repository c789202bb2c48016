/*
 * Runs the service's main lifetime. At start it asks a running instance over IPC to hand over
 * control, then waits up to 10 seconds for the global engine mutex and starts the RPC server. It
 * then applies stored sensor settings, initializes hardware access with a possible retry, loads
 * the engine configuration, starts the clock and waits until the stopping token fires. Power and
 * session events close hardware on suspend, or schedule a delayed refresh on resume, logon and
 * logoff. A single-slot semaphore keeps a suspend close and a refresh from overlapping. Shutdown
 * tears everything down and exits the process with code 1 when startup or cleanup failed.
 */
using FanControl.IPC;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.ServiceProcess;
using FanControl.Models;

namespace FanControl.Service
{
    public class Worker : BackgroundService, IUserEventsHandler
    {
        /// <summary>
        /// ComputerAccessLayer for executing commands.
        /// </summary>
        private readonly ComputerAccessLayer _computerAccessLayer;
        private readonly ApplicationClock _clock;
        /// <summary>
        /// Logger for worker.
        /// </summary>
        private readonly ILogger<Worker> _logger;
        /// <summary>
        /// Logger for logging to file.
        /// </summary>
        private readonly FanControl.Domain.ILogger _fileLogger;
        private readonly FanControl.Domain.IApplicationState _state;
        private readonly FanControl.Domain.Engine.IFanControlEngine _engine;
        private readonly ServiceFanControlRPCService _rpcService;
        private readonly SensorsRPCService _sensorsRpcService;
        /// <summary>
        /// Captured at the start of ExecuteAsync so the event handlers, which run outside it, can
        /// stop waiting and delaying on shutdown; until then it is the default token, which never
        /// cancels.
        /// </summary>
        private CancellationToken _stoppingToken;
        /// <summary>
        /// One slot, so at most one of OnSuspend or HandleRefreshAsync touches the access layer at
        /// a time.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new(1, 1);
        private readonly GlobalMutexHandle _globalMutexHandle = FanControlMutexes.CreateEngineMutex();
        /// <summary>
        /// Set to 1 by any startup or cleanup failure; checked at the very end of ExecuteAsync to
        /// decide whether to force the process exit.
        /// </summary>
        private int _exitCode;

        public Worker(FanControl.Domain.IApplicationState applicationState, ComputerAccessLayer computerAccessLayer, ApplicationClock clock, FanControl.Domain.Engine.IFanControlEngine engine, ServiceFanControlRPCService rpcService, SensorsRPCService sensorsRpcService, FanControl.Domain.ILogger fileLogger, ILogger<Worker> logger)
        {
            _computerAccessLayer = computerAccessLayer;
            _clock = clock;
            _engine = engine;
            _rpcService = rpcService;
            _sensorsRpcService = sensorsRpcService;
            _fileLogger = fileLogger;
            _logger = logger;
            _state = applicationState;
        }

        /// <summary>
        /// Invokes power event.
        /// </summary>
        /// <param name="powerStatus">The power status.</param>
        public void OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Other power statuses are ignored.
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    OnSuspend();
                    break;
                case PowerBroadcastStatus.ResumeCritical:
                case PowerBroadcastStatus.ResumeSuspend:
                case PowerBroadcastStatus.ResumeAutomatic:
                    // The task is not awaited, so the power callback returns at once;
                    // HandleRefreshAsync catches its own exceptions. The 5-second delay gives the
                    // hardware time after wake before the refresh starts.
                    _ = HandleRefreshAsync("resume", TimeSpan.FromSeconds(5));
                    break;
            }
        }

        /// <summary>
        /// Invoke all handlers
        /// </summary>
        /// <param name="reason">The session change reason.</param>
        public void OnSessionChange(SessionChangeReason reason)
        {
            switch (reason)
            {
                case SessionChangeReason.SessionLogon:
                case SessionChangeReason.SessionLogoff:
                    // Uses a longer 10-second delay than resume before refreshing; other session
                    // reasons such as lock or unlock trigger nothing.
                    _ = HandleRefreshAsync($"session switch ({reason})", TimeSpan.FromSeconds(10));
                    break;
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _stoppingToken = stoppingToken;
            IDisposable? rpcServer = null;
            IDisposable? mutexRelease = null;
            try
            {
                try
                {
                    // The reply must arrive within 10 seconds of now.
                    var takeoverReply = await FanControl.IPC.IPCFactory.GetFanControlClient()
                        .RequestTakeoverAsync(new TakeoverRequest()
                        {
                            Requester = ProcessType.Service,
                            User = Environment.UserName
                        }, deadline: DateTime.UtcNow.AddSeconds(10));
                    if (takeoverReply.Status != CommandStatus.Success)
                    {
                        throw new InvalidOperationException(
                            $"Could not acquire control from running instance (user: {takeoverReply.User}).");
                    }
                }
                catch (Exception)
                {
                    //probably NA if no server, so normal case
                }
                (var mutexResult, var mutexHandle) = _globalMutexHandle.WaitOneAsync(TimeSpan.FromSeconds(10));
                // The release handle is stored before the wait is awaited, so the finally block
                // disposes it even when the wait times out or throws.
                mutexRelease = mutexHandle;
                if (!await mutexResult) throw new System.TimeoutException("Failed to acquire exclusive mutex within timeout.");
    
                // The RPC server starts only after the mutex is held.
                rpcServer = FanControl.IPC.IPCFactory.StartServer(_rpcService, _sensorsRpcService);
                // Settings are applied before Initialize so the access layer opens with them;
                // without a stored "Sensors" section it keeps its current settings.
                if (_state.TryLoadFromCurrentConfig<SerializableStartupSettings>("Sensors", out var sensorsSettings))
                {
                    _computerAccessLayer.SetLHMSettings(sensorsSettings.LibreHardwareMonitorSettings);
                    _computerAccessLayer.SetDisabledPlugins(sensorsSettings.DisabledPlugins);
                    _computerAccessLayer.SetNvAPIWrapperSettings(sensorsSettings.NvAPIWrapperSettings);
                    _computerAccessLayer.SetAdlxWrapperSettings(sensorsSettings.AdlxWrapperSettings);
                }

                var initializationResult = _computerAccessLayer.Initialize();
                // The sensors the active configuration relies on let the access layer judge
                // whether the first initialization found enough to skip a retry.
                var expectedSensors = GetNonCustomSensorsUsedByCurrentConfig();
                var shouldRetry = _computerAccessLayer.TryGetRetryTaskIfRequired(expectedSensors, initializationResult, out var retryTaskArgs);
                IResult<InitializationResult>? retryInitializationResult = null;
                if (shouldRetry)
                {
                    // The retry task receives the stopping token, so a shutdown during retrying
                    // ends in the cancellation catch below.
                    retryInitializationResult = await retryTaskArgs.retryTask(stoppingToken);
                }

                if (retryInitializationResult?.Exception is not null)
                {
                    _fileLogger.Log(retryInitializationResult.Exception, nameof(ExecuteAsync));
                }
                if (shouldRetry && !retryInitializationResult.IsSuccess())
                {
                    if (retryInitializationResult?.Exception is not null)
                    {
                        _logger.LogError(retryInitializationResult.Exception,
                            "ComputerAccessLayer initialization failed: {Message}", retryInitializationResult.Exception.Message);
                        _fileLogger.Log(retryInitializationResult.Exception, nameof(ExecuteAsync));
                    }
                    else
                    {
                        // A retry that failed without its own exception falls back to the first
                        // attempt's exception message, or to "No providers opened." when that is
                        // null too.
                        var message = "ComputerAccessLayer initialization failed: " +
                                      (initializationResult.Exception?.Message ?? "No providers opened.");
                        _logger.LogError(message);
                        _fileLogger.Log(message);
                    }
                }

                // Startup continues to the engine even when initialization failed; only the
                // failure is logged.
                _engine.LoadConfiguration();
                // The handler is attached only after the first LoadConfiguration call has
                // returned.
                _engine.ConfigLoaded += Engine_ConfigLoaded;
                _clock.Start();
                //blocking run
                await Task.Delay(Timeout.Infinite, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Normal shutdown path.
            }
            catch (Exception ex)
            {
                // Any other failure marks the run as failed so the finally block ends the process
                // with a non-zero code.
                _exitCode = 1;
                try
                {
                    _logger.LogError(ex, "{Message}", ex.Message);
                    _fileLogger.Log($"[ServiceWorker] Fatal error: {ex}");
                }
                catch
                {
                    // Logging should never block service shutdown.
                }
            }
            finally
            {
                try
                {
                    // The steps run in order: stop reacting to config loads, stop serving RPC,
                    // stop the clock, then close hardware. The mutex is released last, so the next
                    // mutex holder starts only after this process has closed its hardware access.
                    _engine.ConfigLoaded -= Engine_ConfigLoaded;
                    rpcServer?.Dispose();
                    _clock.Stop();
                    var closeResult = _computerAccessLayer.Close();
                    if (!closeResult.IsSuccess)
                    {
                        // A failed close also counts as a failed run and forces a non-zero exit.
                        _exitCode = 1;
                        _logger.LogWarning("Close failed: {Message}", closeResult.Exception?.Message ?? "Unknown error.");
                    }
                    mutexRelease?.Dispose();
                    _globalMutexHandle.ReleaseIfHasHandle();
                    _logger!.LogInformation($"Worker shutting down at: {DateTimeOffset.Now}");
                }
                catch (Exception ex)
                {
                    _exitCode = 1;
                    try
                    {
                        _logger.LogError(ex, "Failed while cleaning up the service worker.");
                        _fileLogger.Log($"[ServiceWorker] Failed while cleaning up: {ex}");
                    }
                    catch
                    {
                        // Logging should never block service shutdown.
                    }
                }
                //service will restart if exit code != 0;indicating that stopping was not intended but an error, so we keep failing then
                if (_exitCode != 0)
                {
                    // Environment.Exit ends the process here instead of returning to the host.
                    Environment.Exit(_exitCode);
                }
            }
        }

        private void Engine_ConfigLoaded(IReadOnlyCollection<FanControl.Domain.Engine.Error>? errors)
        {
            // A null or empty collection logs nothing.
            if (errors == null || errors.Count == 0) return;
            // Each error becomes one line of its type followed by its arguments joined with " - ";
            // for example, type X with arguments a and b gives "X a - b".
            string allErrors = string.Join(Environment.NewLine, errors.Select((FanControl.Domain.Engine.Error e) => $"{e.Type} {string.Join(" - ", e.Args)}"));
            _fileLogger.Log(allErrors);
        }

        private void OnSuspend()
        {
            try
            {
                // Waits for any refresh in progress to finish, so Close never runs in the middle
                // of a refresh.
                _refreshLock.Wait(_stoppingToken);
                var result = _computerAccessLayer.Close();
                if (!result.IsSuccess)
                {
                    _logger.LogWarning("Close after Suspend failed: {Message}", result.Exception?.Message ?? "Unknown error.");
                }
            }
            finally
            {
                // The lock is released only when its slot is taken.
                if (_refreshLock.CurrentCount == 0)
                {
                    _refreshLock.Release();
                }
            }
        }

        private async Task HandleRefreshAsync(string trigger, TimeSpan initialDelay)
        {
            try
            {
                await _refreshLock.WaitAsync(_stoppingToken);
                // The clock is held for the whole refresh and released when the method leaves this
                // scope.
                using var _ = _clock.Hold();
                // Expected sensors are read before the delay, from the configuration active when
                // the event arrived.
                var expectedSensors = GetNonCustomSensorsUsedByCurrentConfig();
                await Task.Delay(initialDelay, _stoppingToken);
                // The access layer is given 6 tries with a 5-second delay, and the expected
                // sensors to validate the refreshed result against.
                var initializationResult = await _computerAccessLayer.TryRefresh(tryCount: 6,
                    delay: TimeSpan.FromSeconds(5),
                    token: _stoppingToken,
                    sensorValidation: new SensorValidation(expectedSensors));
                if (!initializationResult.IsSuccess)
                {
                    _logger.LogWarning("Refresh after {Trigger} failed: {Message}", trigger, initializationResult.Exception?.Message ?? "Unknown error.");
                }
            }
            catch (OperationCanceledException)
            {
                // Shutdown in progress.
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error while refreshing sensors after {Trigger}.", trigger);
                _fileLogger.Log($"[ServiceWorker] Unexpected error while refreshing sensors after {trigger}: {ex}");
            }
            finally
            {
                if (_refreshLock.CurrentCount == 0)
                {
                    _refreshLock.Release();
                }
            }
        }

        private IReadOnlyCollection<ISensorId> GetNonCustomSensorsUsedByCurrentConfig()
        {
            // Without a loaded "FanControl" configuration, an empty collection is returned, so no
            // specific sensors are expected.
            if (!_state.TryLoadFromCurrentConfig<SerializableFanControlConfig>("FanControl", out var activeConfig))
            {
                return Array.Empty<ISensorId>();
            }

            return SensorExpectationUtility.GetNonCustomSensorsUsedByCurrentConfig(activeConfig);
        }
    }
}

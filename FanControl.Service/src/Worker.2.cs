/*
 * Runs the fan control service: it asks any running instance to hand over control, takes a global
 * mutex, applies saved sensor settings, initializes hardware access, loads the engine
 * configuration, starts the clock and RPC server, then waits for shutdown. Suspend closes hardware
 * access, while resume, logon and logoff schedule a delayed refresh, with a single-slot semaphore
 * keeping the two apart. Teardown runs in the finally block, and a fatal error ends the process
 * with code 1.
 */
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Utilities;
using FanControl.IPC;
using FanControl.Models;
using FanControl.Serializable;
using System.ServiceProcess;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace FanControl.Service;

public class Worker : BackgroundService, IUserEventsHandler
{
    private readonly ComputerAccessLayer _computerAccessLayer;
    private readonly ApplicationClock _clock;
    private readonly ILogger<Worker> _logger;
    private readonly FanControl.Domain.ILogger _fileLogger;
    private readonly IApplicationState _state;
    private readonly IFanControlEngine _engine;
    private readonly ServiceFanControlRPCService _rpcService;
    private readonly SensorsRPCService _sensorsRpcService;
    /// <summary>
    /// Allows one holder at a time; both OnSuspend and HandleRefreshAsync take it, so a close and a
    /// refresh never run at once.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    private readonly GlobalMutexHandle _globalMutexHandle = FanControlMutexes.CreateEngineMutex();
    /// <summary>
    /// Holds the default token until ExecuteAsync stores the host's token, so events that arrive
    /// earlier wait and delay without cancellation.
    /// </summary>
    private CancellationToken _stoppingToken;
    private int _exitCode;

    public Worker(
        IApplicationState applicationState,
        ComputerAccessLayer computerAccessLayer,
        ApplicationClock clock,
        IFanControlEngine engine,
        ServiceFanControlRPCService rpcService,
        SensorsRPCService sensorsRpcService,
        FanControl.Domain.ILogger fileLogger,
        ILogger<Worker> logger)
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
    /// Suspend closes hardware access synchronously; any of the three resume statuses starts a
    /// refresh after five seconds, and other statuses are ignored.
    /// </summary>
    public void OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
        switch (powerStatus)
        {
            case PowerBroadcastStatus.Suspend:
                OnSuspend();
                break;
            case PowerBroadcastStatus.ResumeAutomatic:
            case PowerBroadcastStatus.ResumeSuspend:
            case PowerBroadcastStatus.ResumeCritical:
                // Not awaited: HandleRefreshAsync catches its own errors, so the event callback
                // returns immediately.
                _ = HandleRefreshAsync("resume", TimeSpan.FromSeconds(5));
                break;
        }
    }

    public void OnSessionChange(SessionChangeReason reason)
    {
        switch (reason)
        {
            case SessionChangeReason.SessionLogon:
            case SessionChangeReason.SessionLogoff:
                _ = HandleRefreshAsync($"session switch ({reason})", TimeSpan.FromSeconds(10));
                break;
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _stoppingToken = stoppingToken;

        IDisposable? server = null;
        IDisposable? mutexHandle = null;

        try
        {
            // Interact with running application
            try
            {
                // Asks a running instance over IPC to yield control, with a ten second deadline;
                // any exception here is treated as no instance running, and startup continues.
                var request = await IPCFactory.GetFanControlClient().RequestTakeoverAsync(
                    new TakeoverRequest() { Requester = ProcessType.Service, User = Environment.UserName },
                    null,
                    DateTime.UtcNow.AddSeconds(10)
                    );

                // A refusal stops startup: the return still runs the finally block, so the clock,
                // hardware and mutex are cleaned up, and the exit code stays 0.
                if (request.Status != CommandStatus.Success)
                {
                    _logger.LogError("Could not acquire control from running instance (user: {User}).", request.User);
                    return;
                }
            }
            catch { /* No running instance, continue startup */ }

            // Acquire exclusive mutex to avoid conflicts with other instances
            var (mutex, handle) = _globalMutexHandle.WaitOneAsync(TimeSpan.FromSeconds(10));
            // Kept before awaiting so the finally block disposes it even when the wait times out.
            mutexHandle = handle;
            // A wait that ends false throws, which the general catch turns into exit code 1.
            if (!await mutex)
            {
                throw new TimeoutException("Failed to acquire exclusive mutex within timeout.");
            }

            // Saved sensor settings are applied before Initialize so they take effect for it; if
            // the Sensors config cannot be loaded, Initialize runs without these calls.
            if (_state.TryLoadFromCurrentConfig("Sensors", out SerializableStartupSettings startupSettings))
            {
                _computerAccessLayer.SetLHMSettings(startupSettings.LibreHardwareMonitorSettings);
                _computerAccessLayer.SetDisabledPlugins(startupSettings.DisabledPlugins);
                _computerAccessLayer.SetNvAPIWrapperSettings(startupSettings.NvAPIWrapperSettings);
                _computerAccessLayer.SetAdlxWrapperSettings(startupSettings.AdlxWrapperSettings);
            }

            IResult<InitializationResult> initResult = _computerAccessLayer.Initialize();

            if (!initResult.IsSuccess)
            {
                throw new InvalidOperationException(
                    "ComputerAccessLayer initialization failed: " +
                    (initResult.Exception?.Message ?? "No providers opened."),
                    initResult.Exception);
            }

            _engine.LoadConfiguration();
            _engine.ConfigLoaded += Engine_ConfigLoaded;

            _clock.Start();

            // Start RPC server
            server = IPCFactory.StartServer(_rpcService, _sensorsRpcService);

            // Blocks until the host cancels stoppingToken; the resulting TaskCanceledException is
            // caught below as a normal stop.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }
        catch (TaskCanceledException) { /* Cancellation requested */ }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            _fileLogger.Log($"[ServiceWorker] Fatal error: {ex}", false);
            _exitCode = 1;
        }
        finally
        {
            // Stop undisposed objects
            _engine.ConfigLoaded -= Engine_ConfigLoaded;

            // Server and handle are null-checked because an early return or exception can leave
            // them unset; the mutex is released last, after hardware access is closed.
            server?.Dispose();
            _clock.Stop();

            _computerAccessLayer.Close();

            mutexHandle?.Dispose();
            _globalMutexHandle?.ReleaseIfHasHandle();
        }

        _logger.LogInformation($"Worker shutting down at: {DateTimeOffset.Now}");

        // Only a nonzero code forces Environment.Exit; normal stops and refused takeovers just
        // return.
        if (_exitCode != 0)
        {
            Environment.Exit(_exitCode);
        }
    }

    /// <summary>
    /// Writes all load errors to the file log as one entry, one line per error, and logs nothing
    /// for a null or empty collection. For an error of type T with args ["a", "b"] the line is "T a
    /// - b".
    /// </summary>
    private void Engine_ConfigLoaded(IReadOnlyCollection<Error> errors)
    {
        if (errors == null || errors.Count == 0)
        {
            return;
        }

        var message = string.Join(
            Environment.NewLine,
            errors.Select(e => $"{e.Type} {string.Join(" - ", e.Args)}"));

        _fileLogger.Log(message, false);
    }

    private void OnSuspend()
    {
        try
        {
            // Blocks the event thread until any running refresh finishes, so hardware is not
            // closed in the middle of a refresh.
            _refreshLock.Wait(_stoppingToken);

            // use close instead of reset as usb device based temperatures(for example on an AIO)
            // seem to reconnect / transform to a new device without reconnecting to LHM
            IResult result = _computerAccessLayer.Close();
            if (!result.IsSuccess)
            {
                _logger.LogWarning("Close after Suspend failed: {Message}", result.Exception?.Message ?? "Unknown error.");
            }
        }
        finally
        {
            // Releases only when the slot is taken: with a maximum count of 1, releasing a free
            // semaphore throws SemaphoreFullException.
            if (_refreshLock.CurrentCount == 0)
            {
                _refreshLock.Release();
            }
        }
    }

    private async Task HandleRefreshAsync(
        string trigger,
        TimeSpan initialDelay)
    {
        try
        {
            await _refreshLock.WaitAsync(_stoppingToken);

            // The value from Hold is disposed when the block ends, including on cancellation or
            // error.
            using (_clock.Hold())
            {
                // Read before the delay, from the current FanControl config, to tell the refresh
                // which sensors should be present.
                var expectedSensors = GetNonCustomSensorsUsedByCurrentConfig();

                // give sensors a chance to settle after resume/session switch
                await Task.Delay(initialDelay, _stoppingToken);

                // Passes 6 and a five second interval, the stopping token and the expected
                // sensors; a failed result is only logged, and a later event can try again.
                IResult<InitializationResult> refreshResult =
                    await _computerAccessLayer.TryRefresh(6, TimeSpan.FromSeconds(5), _stoppingToken, new SensorValidation(expectedSensors));

                if (!refreshResult.IsSuccess)
                {
                    _logger.LogWarning(
                        "Refresh after {Trigger} failed: {Message}",
                        trigger,
                        refreshResult.Exception?.Message ?? "Unknown error.");
                }
            }
        }
        catch (OperationCanceledException)
        {
            // normal shutdown path
        }
        catch (Exception ex)
        {
            // Other errors are logged to both loggers and swallowed, since nothing awaits this
            // task.
            _logger.LogError(ex, "Unexpected error while refreshing sensors after {Trigger}.", trigger);
            _fileLogger.Log($"[ServiceWorker] Unexpected error while refreshing sensors after {trigger}: {ex}", false);
        }
        finally
        {
            // Applies the same guard as OnSuspend against releasing a free slot.
            if (_refreshLock.CurrentCount == 0)
            {
                _refreshLock.Release();
            }
        }
    }

    private IReadOnlyCollection<Serializable.Interfaces.ISensorId> GetNonCustomSensorsUsedByCurrentConfig()
    {
        // With no loadable config the validation receives an empty set of expected sensors.
        if (!_state.TryLoadFromCurrentConfig("FanControl", out SerializableFanControlConfig cfg))
        {
            return Array.Empty<Serializable.Interfaces.ISensorId>();
        }

        return SensorExpectationUtility.GetNonCustomSensorsUsedByCurrentConfig(cfg);
    }
}

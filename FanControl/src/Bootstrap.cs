/*
 * Starts the desktop program in one of two modes and tears it down again. Startup installs
 * process-wide exception handlers and resolves services from the Autofac container. It then either
 * stays a light tray client beside a running service, or runs the engine, RPC server, hardware
 * access and main window in this process; the tray client can later switch to that full mode. A
 * named engine mutex, held by the process that runs the engine, and RPC calls to whoever serves
 * the endpoint decide which mode applies and whether another instance takes over this start's
 * requests. Dispose saves the cache and releases the server, tray icon, container, subscriptions
 * and mutexes, while OnSessionEnding asks about unsaved changes before exiting.
 */
using Autofac;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Utilities;
using FanControl.IPC;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;
using FanControl.ViewModels.Utilities;
using FanControl.Views;
using FanControl.Views.Converters;
using static FanControlRPC;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ServiceTrayIcon = FanControl.Views.ServiceTrayIcon;

namespace FanControl;

public sealed partial class Bootstrap : IDisposable
{
    /// <summary>
    /// Its ShutdownMode is changed in service tray mode, and its Shutdown is the fallback exit when
    /// the context was never resolved.
    /// </summary>
    private readonly Application _application;
    /// <summary>
    /// Created when the object is built but not acquired then. Full app mode waits on it,
    /// IsEngineMutexHeld probes it without keeping it, and Dispose releases it.
    /// </summary>
    private GlobalMutexHandle _engineMutex = FanControlMutexes.CreateEngineMutex();
    /// <summary>
    /// These services stay null until InitCore resolves them, so anything that runs earlier, such
    /// as Startup's catch or the exception handlers, sees null.
    /// </summary>
    private IContainer _container = null!;
    private IWindowsNotificationService _notificationService = null!;
    private IDialogService _dialogService = null!;
    private IApplicationContext _context = null!;
    private IMainWindowService _mainWindowService = null!;
    private IUpdaterService _updaterService = null!;
    private IPluginService _pluginService = null!;
    private ILogger _logger = null!;
    private IApplicationState _state = null!;
    private IWindowsSettings _windowsSettings = null!;
    /// <summary>
    /// Set only in full app mode. Dispose and OnSessionEnding use a non-null value as the sign that
    /// there is configuration state to save.
    /// </summary>
    private MainWindowViewModel _viewModel = null!;
    private ComputerAccessLayer _computerAccessLayer = null!;
    /// <summary>
    /// The "Sensors" subscription made in full app mode; Dispose disposes it.
    /// </summary>
    private IDisposable? _stateToComputerSubscription = null!;
    private IServerHost _serverHost = null!;
    /// <summary>
    /// Both exist only in service tray mode. The icon is disposed and cleared when the tray client
    /// switches to full app mode.
    /// </summary>
    private ServiceTrayIcon? _serviceTrayIcon;
    private GlobalMutexHandle? _serviceTrayMutex;
    /// <summary>
    /// Set by OnSessionEnding when the session ends without a system shutdown. Dispose then starts
    /// the service with its tray icon, if the service is set to start on boot.
    /// </summary>
    private bool _startServiceOnDispose;
    /// <summary>
    /// When true, update checks are skipped in both modes.
    /// </summary>
    private static readonly bool _isDebug;
    private static int _handlingUnhandledException;

    /// <summary>
    /// Called by EmptyWorkingSet with -1 for both sizes, which asks Windows to trim as much of the
    /// process working set as it can.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

    /// <summary>
    /// Only stores the application. Nothing is resolved until Startup runs.
    /// </summary>
    public Bootstrap(Application application)
    {
        _application = application;
    }

    public async Task Startup(StartupEventArgs eventArgs)
    {
        try
        {
            // The handlers are installed first. Their lambdas read the service fields when an
            // exception occurs, so they pick up the services InitCore resolves afterwards.
            SetupExceptionHandling();

            InitCore();

            var arguments = new CommandLineArguments(eventArgs.Args);

            // True means the start was handled by tray mode, either as the tray client or by
            // exiting because another client holds the tray mutex. Otherwise startup goes on in
            // full app mode.
            if (await EnterServiceTrayMode(arguments))
                return;

            await EnterFullAppModeFromStartup(arguments);
        }
        catch (Exception ex)
        {
            // A failure in InitCore before the logger or context is resolved leaves them null.
            _logger?.Log(ex, nameof(Startup));
            // PlatformNotSupportedException gets its own message and any other failure points to
            // the log. The exit then goes through the context when it was resolved, or else
            // straight through the application.
            MessageBox.Show(ex is PlatformNotSupportedException ? FanControl.Resources.Dialogs.PlatformNotSupported : FanControl.Resources.Dialogs.UnexpectedErrorSeeLog, "Fan Control", MessageBoxButton.OK, MessageBoxImage.Error);
            if (_context is not null)
                _context.Exit();
            else
                _application.Shutdown();
        }
    }

    /// <summary>
    /// If building the container throws, every service field stays null. The OnLogForUser handler
    /// turns messages logged for the user into an error dialog through Logger_OnLogForUser.
    /// </summary>
    private void InitCore()
    {
        _container = new AppContainer(_application).GetContainer();
        _context = _container.Resolve<IApplicationContext>();
        _mainWindowService = _container.Resolve<IMainWindowService>();
        _logger = _container.Resolve<ILogger>();
        _logger.OnLogForUser += Logger_OnLogForUser;
        _state = _container.Resolve<IApplicationState>();
        _windowsSettings = _container.Resolve<IWindowsSettings>();
        _dialogService = _container.Resolve<IDialogService>();
        _updaterService = _container.Resolve<IUpdaterService>();
        _pluginService = _container.Resolve<IPluginService>();
        _notificationService = _container.Resolve<IWindowsNotificationService>();
    }

    /// <summary>
    /// Saves the cache whenever the current config file name changes; the new name itself is not
    /// used.
    /// </summary>
    private void OnCurrentConfigFileNameChanged(string obj)
    {
        _state?.SaveCache();
    }

    public void Dispose()
    {
        // The cache is saved only if full app mode got as far as creating the view model. The
        // config-name handler is removed first, so the save below does not trigger it.
        if (_viewModel != null && _state != null)
        {
            _state.CurrentConfigFileNameChanged -= OnCurrentConfigFileNameChanged;
            _state.SaveCache();
        }

        // All release steps share one try, so an exception in one step skips the steps after it
        // and is only logged.
        try
        {
            _serverHost?.Stop();
            // Starts the service only for a session end that was not a system shutdown, and only
            // if the service is set to start on boot.
            if (_startServiceOnDispose && _windowsSettings?.GetStartServiceOnBoot() == true)
                _windowsSettings.TryStartServiceWithTrayIcon();
            _serviceTrayIcon?.Dispose();
            _serviceTrayMutex?.ReleaseIfHasHandle();
            _container?.Dispose();
            _stateToComputerSubscription?.Dispose();
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            _engineMutex?.ReleaseIfHasHandle();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(Dispose));
        }
    }

    /// <summary>
    /// Returns false when the arguments do not call for tray mode, or when no service answers and
    /// ForceClient is not set. Returns true when this process became the tray client or is exiting.
    /// </summary>
    private async Task<bool> EnterServiceTrayMode(CommandLineArguments arguments)
    {
        if (!ShouldStayInServiceTray(arguments))
            return false;

        var serviceRunning = await IsServiceRunning();
        if (!serviceRunning && !arguments.ForceClient)
            return false;

        // Only one tray client may run. A second one that cannot get the tray mutex exits at once,
        // with true returned so that Startup stops.
        if (!TryAcquireServiceTrayMutex())
        {
            _context.Exit();
            return true;
        }

        // No main window exists in this mode, so closing windows must not end the application; it
        // ends only through an explicit exit.
        _application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        // The service start, the switch to full app mode and the exit are handed to the icon as
        // callbacks.
        _serviceTrayIcon = new ServiceTrayIcon(
            _windowsSettings.TryStartServiceWithTrayIcon,
            TransitionFromServiceTrayToFullApp,
            _context.Exit,
            _state,
            _context,
            _notificationService,
            _logger);

        if (!_isDebug)
            await _updaterService.CheckForUpdateAsync();

        return true;
    }

    private bool TryAcquireServiceTrayMutex()
    {
        // The mutex is created once and reused by later calls. A zero timeout tries to take it
        // without waiting.
        _serviceTrayMutex ??= FanControlMutexes.CreateServiceTrayMutex();
        return _serviceTrayMutex.WaitOne(TimeSpan.Zero);
    }

    /// <summary>
    /// Checks run in this order: ForceClient wins, then any explicit action (show window, exit,
    /// refresh, config to load) rules tray mode out, then Minimized, then the cached "Main"
    /// StartMinimized flag. For example, Minimized together with Refresh returns false, because the
    /// action flags are checked first.
    /// </summary>
    private bool ShouldStayInServiceTray(CommandLineArguments arguments)
    {
        if (arguments.ForceClient)
            return true;

        if (arguments.ShowMainWindow
            || arguments.Exit
            || arguments.Refresh
            || !string.IsNullOrEmpty(arguments.ConfigToLoad))
            return false;

        if (arguments.Minimized)
            return true;

        return _state.TryLoadFromCache<SerializableCache>("Main", out var cache) && cache.StartMinimized;
    }

    private async Task EnterFullAppModeFromStartup(CommandLineArguments arguments)
    {
        // A normal start keeps the check for a running instance and lets the arguments and
        // settings decide whether the window is shown.
        await EnterFullAppMode(arguments, skipIpcCheck: false, forceShowMainWindow: false);
    }

    /// <summary>
    /// Runs the engine and the main window in this process. Unless <paramref name="skipIpcCheck"/>, a running instance
    /// of the program is handed this start's requests (show, exit, refresh, load config) and this process ends, and a
    /// running service is asked to hand the engine over. Then, with the engine mutex held: the RPC server, the
    /// hardware (with the saved "Sensors" settings, retried while sensors the config uses are missing), the view
    /// model and the engine's configuration, the clock, and the window (unless started minimized).
    /// </summary>
    private async Task EnterFullAppMode(CommandLineArguments arguments, bool skipIpcCheck, bool forceShowMainWindow)
    {
        if (!skipIpcCheck && await ForwardToRunningInstance(arguments))
        {
            _context.Exit();
            return;
        }

        // Reached only when no tray instance took the exit request. Nothing is started and the
        // process ends.
        if (arguments.Exit)
        {
            _context.Exit();
            return;
        }

        // A process without admin rights relaunches itself elevated with the same arguments and
        // exits. The elevated process then runs the whole startup again.
        if (!IsElevated())
        {
            StartElevatedApplication(arguments);
            _context.Exit();
            return;
        }

        // Waits up to 15 s, which gives a process that was just asked to hand over time to release
        // the mutex. If it is not released in time, this process exits instead of running a second
        // engine.
        if (!_engineMutex.WaitOne(TimeSpan.FromSeconds(15)))
        {
            _logger.Log("Another process did not release the engine mutex in time; cannot enter full app mode.", false);
            MessageBox.Show(FanControl.Resources.Dialogs.UnexpectedErrorSeeLog, "Fan Control", MessageBoxButton.OK, MessageBoxImage.Error);
            _context.Exit();
            return;
        }

        // The RPC server starts only once this process holds the engine mutex.
        _serverHost = IPCFactory.StartServer(_container.Resolve<FanControlRPCService>());

        _computerAccessLayer = _container.Resolve<ComputerAccessLayer>();
        // ApplySensorsSettings uses _computerAccessLayer, which is assigned on the line above,
        // before this subscription is made.
        _stateToComputerSubscription = _state.SubscribeToCurrentConfig<SerializableStartupSettings>("Sensors", ApplySensorsSettings);
        var initializationResult = _computerAccessLayer.Initialize();
        // A retry task is produced only when the access layer finds that sensors the config uses,
        // custom sensors excluded, are missing after Initialize. The retry runs without
        // cancellation, and a failure is only logged before startup goes on.
        if (_computerAccessLayer.TryGetRetryTaskIfRequired(GetNonCustomSensorsUsedByCurrentConfig(_state), initializationResult, out var retry))
        {
            var retryResult = await retry.retryTask(CancellationToken.None);
            if (retryResult.Exception is not null)
                _logger.Log(retryResult.Exception, nameof(EnterFullAppMode));
        }

        _viewModel = _container.Resolve<MainWindowViewModel>();
        // Temperature bindings convert through this provider: it is set before any window is built.
        TemperatureUnitConverter.TemperatureUnitProvider = _viewModel.WindowSettings.TemperatureUnitProvider;
        // The view model loads its configuration before the engine does, and the clock starts only
        // after both.
        _viewModel.LoadConfiguration();
        _container.Resolve<IFanControlEngine>().LoadConfiguration();
        _container.Resolve<ApplicationClock>().Start();

        // The config path and refresh from the arguments are applied after the normal load, so a
        // path given at start replaces the configuration just loaded. A relative path is resolved
        // against the current directory.
        if (!string.IsNullOrEmpty(arguments.ConfigToLoad))
            _state.LoadFromPath(Path.GetFullPath(arguments.ConfigToLoad));
        if (arguments.Refresh)
            _viewModel.RefreshCommand.Execute(null);

        // Both handlers are added only here, in full app mode; Dispose removes them.
        _state.CurrentConfigFileNameChanged += OnCurrentConfigFileNameChanged;
        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

        // The window is shown when forced (switch from tray), when asked for, or when neither the
        // arguments nor the settings ask for a minimized start. For example, StartMinimized set
        // and no arguments skips the window and trims the working set instead.
        if (forceShowMainWindow || arguments.ShowMainWindow || !(arguments.Minimized || _viewModel.WindowSettings.StartMinimized))
            _mainWindowService.ShowMainWindow();
        else
            EmptyWorkingSet();

        // After the window decision, the first-launch flow runs, then the donation dialog, then
        // the update check.
        await OnFirstLaunch();
        await DonationMessageDialog();

        if (!_isDebug)
            await _updaterService.CheckForUpdateAsync();
    }

    /// <summary>
    /// Asks whoever serves the RPC endpoint. Another instance of the program (ProcessType.Tray) gets this start's
    /// requests, and true is returned: this process is not needed. A running service is asked to hand the engine
    /// over (it stops), and false is returned. No answer: false.
    /// </summary>
    private async Task<bool> ForwardToRunningInstance(CommandLineArguments arguments)
    {
        var client = IPCFactory.GetFanControlClient();
        ProcessInfoReply processInfo;
        try
        {
            // A one-second probe. Any exception, such as no server or a timeout, means no one
            // answered.
            processInfo = await client.GetProcessInfoAsync(new ProcessInfoRequest(), deadline: DateTime.UtcNow.AddSeconds(1));
        }
        catch
        {
            // As in IsServiceRunning: any failure counts as no one answering.
            return false;
        }

        try
        {
            // A running instance takes this start's requests. Exit is forwarded alone; otherwise
            // loading a config (30 s deadline), refresh and show window (unless Minimized) are
            // sent in that order.
            if (processInfo.Process == ProcessType.Tray)
            {
                if (arguments.Exit)
                {
                    await client.ExitAsync(new ExitRequest(), deadline: DateTime.UtcNow.AddSeconds(5));
                    return true;
                }

                if (!string.IsNullOrEmpty(arguments.ConfigToLoad))
                    await client.LoadConfigAsync(new LoadConfigRequest { Path = Path.GetFullPath(arguments.ConfigToLoad) }, deadline: DateTime.UtcNow.AddSeconds(30));
                if (arguments.Refresh)
                    await client.RefreshAsync(new RefreshRequest(), deadline: DateTime.UtcNow.AddSeconds(5));
                if (!arguments.Minimized)
                    await client.ShowWindowAsync(new ShowWindowRequest(), deadline: DateTime.UtcNow.AddSeconds(5));
                return true;
            }

            // A running service is asked to hand the engine over, naming the current user, and
            // false lets this process go on to take the engine mutex. With Exit set nothing is
            // sent, and EnterFullAppMode then exits.
            if (processInfo.Process == ProcessType.Service && !arguments.Exit)
            {
                await client.RequestTakeoverAsync(new TakeoverRequest
                {
                    Requester = ProcessType.Tray,
                    User = Environment.UserName
                }, deadline: DateTime.UtcNow.AddSeconds(10));
            }
        }
        catch (Grpc.Core.RpcException ex)
        {
            // An RPC failure after the probe is only logged. False is returned, so startup goes on
            // in this process.
            _logger.Log(ex, nameof(ForwardToRunningInstance));
        }

        return false;
    }

    private static bool IsElevated()
    {
        // Checks whether the current Windows token is in the built-in Administrators role.
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Hands the saved "Sensors" settings of the current configuration to the hardware access; a config without them
    /// leaves the settings it has.
    /// </summary>
    private void ApplySensorsSettings(SerializableStartupSettings settings)
    {
        // A config without a "Sensors" section gives null, and the access layer keeps its current
        // settings.
        if (settings == null)
            return;

        _computerAccessLayer.SetLHMSettings(settings.LibreHardwareMonitorSettings);
        _computerAccessLayer.SetDisabledPlugins(settings.DisabledPlugins);
        _computerAccessLayer.SetNvAPIWrapperSettings(settings.NvAPIWrapperSettings);
        _computerAccessLayer.SetAdlxWrapperSettings(settings.AdlxWrapperSettings);
    }

    /// <summary>
    /// After a resume the hardware is opened again (up to 6 tries, 5 s apart, until the sensors the config uses are
    /// back) while the clock and unsaved changes are held.
    /// </summary>
    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // Only resume events matter; every other power mode change is ignored.
        if (e.Mode != PowerModes.Resume)
            return;

        // Runs on the application context without being awaited. Failures are caught and logged
        // inside, so none escape the handler.
        _ = _context.InvokeAsync(async () =>
        {
            try
            {
                using (HoldOnResume())
                {
                    // The expected sensors are read from the current config before the 5 s wait
                    // that comes ahead of the first refresh.
                    var expectedSensors = GetNonCustomSensorsUsedByCurrentConfig(_state);
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    var result = await _computerAccessLayer.TryRefresh(tryCount: 6, delay: TimeSpan.FromSeconds(5), sensorValidation: new SensorValidation(expectedSensors));
                    // A failed refresh is logged only when it carries an exception.
                    if (!result.IsSuccess && result.Exception is not null)
                        LogResumeException(result.Exception);
                }
            }
            catch (Exception ex)
            {
                LogResumeException(ex);
            }
        });
    }

    private async Task EnterFullAppModeFromServiceTray()
    {
        // Empty arguments are passed, the IPC check is skipped because the tray client has already
        // asked the service to exit, and the window is always shown.
        await EnterFullAppMode(new CommandLineArguments([]), skipIpcCheck: true, forceShowMainWindow: true);
    }

    private static void StartElevatedApplication(CommandLineArguments arguments)
    {
        // The path is built from the base directory and the assembly name. The "runas" verb needs
        // UseShellExecute and brings up the elevation prompt. If the user declines, Process.Start
        // throws, and the caller's catch handles it.
        var exePath = Path.Combine(AppContext.BaseDirectory, typeof(Bootstrap).Assembly.GetName().Name + ".exe");
        Process.Start(new ProcessStartInfo
        {
            FileName = exePath,
            Arguments = arguments.BuildCommandLineArguments(),
            UseShellExecute = true,
            Verb = "runas"
        });
    }

    private async Task OnFirstLaunch()
    {
        if (_viewModel.WindowSettings.FirstLaunch)
        {
            // The welcome dialog shows the EULA text, has no cancel button, and offers the
            // licenses through its optional button.
            var viewModel = new MessageViewModel(_context, _dialogService)
            {
                Title = FanControl.Resources.Dialogs.WelcomeFanControl,
                Text = FanControl.Resources.Dialogs.ReadEULA,
                OptionalText = FanControl.Resources.Dialogs.EULALicenses,
                CancelVisible = false,
                Icon = PackIconKind.ScaleBalance,
                Alignment = TextAlignment.Center
            };

            
            {
                var langOption = new ComboboxViewModel(
                    FanControl.Resources.SettingsPage.CultureText,
                    _viewModel.WindowSettings.AvailableCultures.ToArray(),
                    _context,
                    FanControl.Resources.SettingsPage.Symbol)
                {
                    SelectedOption = _viewModel.WindowSettings.CultureSymbol
                };
                // Each language picked while the dialog is open is applied and saved to the cache
                // right away.
                System.ComponentModel.PropertyChangedEventHandler onLanguageChanged = (s, e) =>
                {
                    if (e.PropertyName == nameof(langOption.SelectedOption))
                    {
                        _viewModel.WindowSettings.CultureSymbol = langOption.SelectedOption;
                        _state.SaveCache();
                    }
                };
                langOption.PropertyChanged += onLanguageChanged;

                viewModel.Items.Add(langOption);

                await _dialogService.ShowDialog<MessageDialog>(viewModel);

                // The handler is removed once the dialog closes, so later changes to the option no
                // longer write the setting.
                langOption.PropertyChanged -= onLanguageChanged;

                // If the setting does not match the final pick, it is set again and the method
                // returns early. FirstLaunch then stays true and the assisted setup is skipped.
                if (_viewModel.WindowSettings.CultureSymbol != langOption.SelectedOption)
                {
                    _viewModel.WindowSettings.CultureSymbol = langOption.SelectedOption;
                    return;
                }
            }

            if (viewModel.OptionalPressed)
                _context.OpenFile(@".\Resources\EULA-Licenses.txt");


            var assistedSetup = new ViewModels.Utilities.AssistedSetup(_dialogService, _state, _computerAccessLayer, _context, _logger, _pluginService, _viewModel.Controls, _viewModel.FanSensors, _viewModel.TempSensors.OfType<TemperatureSensorViewModel>(), _viewModel.WindowSettings);
            await assistedSetup.Run();

            // If setup created no fan curve, the command that adds a flat curve is run and the
            // first flat curve is set to 50 percent.
            if (_viewModel.FanCurves.Count == 0)
            {
                // Add flat fan curves as default
                _viewModel.AvailableFanCurves.FirstOrDefault(fc => fc.Enum.HasFlag(FanCurveType.Flat))?.Command.Execute(null);
                var flatFanCurve = _viewModel.FanCurves.OfType<FlatFanCurveViewModel>().FirstOrDefault();
                if (flatFanCurve != null)
                    flatFanCurve.Percent = 50;
            }

            // FirstLaunch is cleared and saved only after the whole flow has finished.
            _viewModel.WindowSettings.FirstLaunch = false;
            _state.SaveCache();
        }
    }

    private async Task DonationMessageDialog()
    {
        // Nothing is shown when the popup is disabled or no control is enabled.
        if (_viewModel.WindowSettings.DisableDonationPopup)
            return;

        if (!_viewModel.Controls.Any(x => x.Enable))
            return;

        var lastUpdateTime = ReleaseInfo.LastUpdateTime;
        var popupIsDue = _viewModel.WindowSettings.PopUpShownIsDue();
        var hasUpdatedSinceLastPopup = _viewModel.WindowSettings.PopupShownDateTime > lastUpdateTime;
        // If the last popup came before the release time, the dialog is shown with "update_dialog"
        // whether or not it is due. Otherwise it is shown only when due, with "periodic_dialog".
        if (!hasUpdatedSinceLastPopup || popupIsDue)
        {
            var value = hasUpdatedSinceLastPopup ? "periodic_dialog" : "update_dialog";
            _viewModel.ShowDonationMessageDialogCommand.Execute(value);
        }
    }

    /// <summary>
    /// Always holds the clock. A config that has no file yet is saved now and no longer counts as
    /// changed. Other pending changes also hold the state, and the returned object releases both.
    /// </summary>
    private IDisposable HoldOnResume()
    {
        var clockHold = _container.Resolve<ApplicationClock>().Hold();
        var hasChanged = _state.HasChanged(out var isNew);
        // A config with no file yet is saved straight away and then counts as unchanged, so only
        // the clock is held for it.
        if (isNew)
        {
            _state.SaveAllConfig(null);
            hasChanged = false;
        }

        if (hasChanged)
        {
            var stateHold = _state.Hold();
            return new Disposable(() =>
            {
                clockHold.Dispose();
                stateHold.Dispose();
            });
        }

        return clockHold;
    }

    /// <summary>
    /// Computes all sensors needed by the current in-memory configuration.
    /// </summary>
    private static IReadOnlyCollection<ISensorId> GetNonCustomSensorsUsedByCurrentConfig(IApplicationState state)
    {
        // Reads sensor identifiers from the "MainWindow" and "FanControl" sections of the current
        // config, using an empty set for a section that is missing. The custom sensors listed in
        // the "FanControl" section are passed to BuildSensorSet separately.
        var mainWindow = state.TryLoadFromCurrentConfig<SerializableMainWindow>(nameof(MainWindow), out var serializedMainWindow) ? serializedMainWindow.GetAllSensorIdentifiers() : [];
        var fanControl = state.TryLoadFromCurrentConfig<SerializableFanControlConfig>(nameof(FanControl), out var serializedFanControl) ? serializedFanControl.GetAllSensorIdentifiers() : [];
        var customSensors = serializedFanControl is not null ? [.. serializedFanControl.CustomSensors] : Array.Empty<ISensorId>();
        return SensorExpectationUtility.BuildSensorSet(mainWindow.Concat(fanControl), customSensors);
    }

    private static void EmptyWorkingSet()
    {
        SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
    }

    /// <summary>
    /// If logging throws or the cause is a missing DLL, the process exits with code 1. Otherwise an
    /// error dialog is started without being awaited, and the process keeps running.
    /// </summary>
    private static void LogUnhandledException(ILogger logger, IDialogService dialogService, IApplicationContext context, Exception exception, string source)
    {
        try
        {
            var message = $"Unhandled exception ({source}) : {exception}";
            logger?.Log(message, false);
        }
        catch (Exception)
        {
            ExitProcess(context);
            return;
        }

        if (IsMissingDll(exception))
        {
            ExitProcess(context);
            return;
        }

        try
        {
            dialogService?.ShowDialog<MessageDialog>(MessageViewModel.Error(context, dialogService, FanControl.Resources.Dialogs.UnexpectedErrorOccurred));
        }
        catch (Exception)
        {
            ExitProcess(context);
        }
    }

    /// <summary>
    /// Exits through the context with code 1. If the context is null or its Exit throws,
    /// Environment.Exit(1) is used instead.
    /// </summary>
    private static void ExitProcess(IApplicationContext context)
    {
        try
        {
            context.Exit(1);
        }
        catch (Exception)
        {
            Environment.Exit(1);
        }
    }

    /// <summary>
    /// Walks the chain of inner exceptions. For example, a FileNotFoundException for "x.DLL"
    /// matches because the case is ignored. An error during the walk counts as a missing DLL.
    /// </summary>
    private static bool IsMissingDll(Exception exception)
    {
        try
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is DllNotFoundException)
                    return true;

                if (current is FileNotFoundException fileNotFound)
                {
                    if (fileNotFound.FileName?.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) == true)
                        return true;
                }
            }

            return false;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// With unsaved changes (full app mode only: the service's tray client has no view model and saves
    /// nothing), the prompt runs on the UI thread and this method returns at once. The cache is saved
    /// whatever the answer, and the process exits unless the user cancels.
    /// </summary>
    public void OnSessionEnding(bool isSystemShutdown)
    {
        // The prompt is shown only in full app mode and only when the state has changed.
        if (_viewModel != null && _state.HasChanged(out var _))
        {
            _context.InvokeAsync(async () =>
            {
                var dialogResult = await _viewModel.AskForSaveIfChanged(true);
                _state.SaveCache();

                if (dialogResult != SaveResult.Cancel)
                {
                    // Starting the service on Dispose is decided only after the user's answer, and
                    // not at all if the user cancels.
                    _startServiceOnDispose = !isSystemShutdown;
                    _context.Exit();
                }
            });

            return;
        }

        // With nothing to save, the exit happens at once.
        _startServiceOnDispose = !isSystemShutdown;
        _context.Exit();
    }

    private void SetupExceptionHandling()
    {
        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
        {
            var ex = e.ExceptionObject as Exception;
            LogUnhandledException(_logger, _dialogService, _context, ex!, "AppDomain.CurrentDomain.UnhandledException");
        };

        _application.DispatcherUnhandledException += (s, e) =>
        {
            LogUnhandledException(_logger, _dialogService, _context, e.Exception, "Application.Current.DispatcherUnhandledException");
            // Marking the exception handled keeps the dispatcher, and with it the application,
            // running after the error dialog.
            e.Handled = true;
        };

        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            LogUnhandledException(_logger, _dialogService, _context, e.Exception, "TaskScheduler.UnobservedTaskException");
            // Marking it observed stops the unobserved task exception from being escalated any
            // further.
            e.SetObserved();
        };
    }

    private void LogResumeException(Exception ex)
    {
        _logger.Log(ex, "OnResume");
    }

    private void Logger_OnLogForUser(string text)
    {
        // The logger may raise this from any thread, so showing the window and the dialog is
        // dispatched to the application context.
        _context.InvokeAsync(async () =>
        {
            await ShowError(text);
        });
    }

    private async Task ShowError(string text)
    {
        _mainWindowService.ShowMainWindow();
        await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_context, _dialogService, text));
    }

    private async Task TransitionFromServiceTrayToFullApp()
    {
        try
        {
            // Asks whoever serves the endpoint, normally the service, to exit. It gets a 2 s
            // deadline, and failures are ignored because the mutex wait below decides what happens
            // next.
            await IPCFactory.GetFanControlClient().ExitAsync(new ExitRequest(), deadline: DateTime.UtcNow.AddSeconds(2));
        }
        catch { }

        // If the mutex is not released within 15 s, the process stays a tray client with its icon.
        if (!_engineMutex.WaitOne(TimeSpan.FromSeconds(15)))
        {
            _logger.Log("Service did not release mutex in time; cannot enter full app mode yet.", false);
            return;
        }

        try
        {
            // The tray icon is removed before full app mode builds the main window.
            _serviceTrayIcon?.Dispose();
            _serviceTrayIcon = null;
            await EnterFullAppModeFromServiceTray();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(TransitionFromServiceTrayToFullApp));
        }
    }

    private async Task<bool> IsServiceRunning()
    {
        // Retries only while the endpoint reports Unavailable, the 5 s deadline has not passed,
        // and another process holds the engine mutex. For example, a service that holds the mutex
        // but has not started its server yet is polled every 100 ms, up to about 50 times.
        var deadline = DateTime.UtcNow.AddSeconds(5);
        for (;;)
        {
            try
            {
                var reply = await IPCFactory.GetFanControlClient()
                    .GetProcessInfoAsync(new ProcessInfoRequest(), deadline: DateTime.UtcNow.AddSeconds(1));
                return reply.Process == ProcessType.Service;
            }
            catch (Grpc.Core.RpcException ex) when (ex.StatusCode == Grpc.Core.StatusCode.Unavailable &&
                DateTime.UtcNow < deadline && IsEngineMutexHeld())
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }
            catch
            {
                // Any other failure, including Unavailable after the deadline or with a free
                // mutex, means no service is running.
                return false;
            }
        }
    }

    private bool IsEngineMutexHeld()
    {
        // Probes the mutex without waiting. If it is free it is taken and released again at once,
        // and false is returned; a failed probe also returns false.
        bool acquired = false;
        try
        {
            acquired = _engineMutex.WaitOne(TimeSpan.Zero);
            return !acquired;
        }
        catch { return false; }
        finally
        {
            if (acquired)
                _engineMutex.ReleaseIfHasHandle();
        }
    }
}

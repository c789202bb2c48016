/*
 * Starts the WPF app in one of two modes and tears it down again. In service-tray mode another
 * process answers over IPC as the server, and this process shows only a tray icon. In full app
 * mode this process runs the engine itself. Startup hooks the global exception handlers and then
 * runs InitCore, which fills the nullable service fields that every later step reads through
 * null-forgiving operators. It then tries EnterServiceTrayMode and falls back to EnterFullAppMode.
 * Dispose undoes this work in a fixed order, and may ask the settings object to start the service
 * on the way out.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Utilities;
using FanControl.IPC;
using FanControl.Resources;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;
using FanControl.ViewModels.Utilities;
using FanControl.Views;
using Microsoft.Win32;

namespace FanControl;

public sealed partial class Bootstrap : IDisposable
{
    private readonly System.Windows.Application _application;
    private IContainer? _container;
    private IWindowsNotificationService? _notificationService;
    private IDialogService? _dialogService;
    private IApplicationContext? _context;
    private IMainWindowService? _mainWindowService;
    private IUpdaterService? _updaterService;
    private IPluginService? _pluginService;
    private ILogger? _logger;
    private IApplicationState? _state;
    private IWindowsSettings? _windowsSettings;
    private MainWindowViewModel? _viewModel;
    private ComputerAccessLayer? _computerAccessLayer;
    private IDisposable? _stateToComputerSubscription;
    private IServerHost? _serverHost;
    private ServiceTrayIcon? _serviceTrayIcon;
    private GlobalMutexHandle? _serviceTrayMutex;
    /// <summary>
    /// Created at construction, so the engine mutex exists before any mode is chosen.
    /// TransitionFromServiceTrayToFullApp waits on it, and Dispose releases it only if this process
    /// holds it.
    /// </summary>
    private GlobalMutexHandle? _engineMutex = FanControlMutexes.CreateEngineMutex();
    /// <summary>
    /// Set only by OnSessionEnding, and only when the session ends without a system shutdown.
    /// Dispose then starts the service with its tray icon, but only if start-on-boot is also
    /// enabled.
    /// </summary>
    private bool _startServiceOnDispose;
    /// <summary>
    /// When true, tray mode skips the update check.
    /// </summary>
    private static bool _isDebug;

    public Bootstrap(System.Windows.Application application)
    {
        _application = application;
    }

    public async Task Startup(StartupEventArgs eventArgs)
    {
        try
        {
            // Hooked before InitCore. The handlers read the fields when an event fires, so they
            // see services resolved after this point.
            SetupExceptionHandling();
            InitCore();
            CommandLineArguments arguments = new CommandLineArguments(eventArgs.Args);
            if (await EnterServiceTrayMode(arguments))
            {
                return;
            }

            await EnterFullAppModeFromStartup(arguments);
        }
        catch (Exception e)
        {
            // A failure in InitCore before the logger is resolved leaves _logger null, so the
            // log call is skipped then.
            _logger?.Log(e, nameof(Startup));
            // PlatformNotSupportedException gets its own message. Any other exception gets the
            // generic see-the-log message.
            MessageBox.Show(e is PlatformNotSupportedException ? Dialogs.PlatformNotSupported : Dialogs.UnexpectedErrorSeeLog, "Fan Control", MessageBoxButton.OK, MessageBoxImage.Error);
            // _context is non-null only if InitCore got as far as resolving it. Otherwise the WPF
            // application is shut down directly.
            if (_context is not null)
            {
                _context.Exit();
            }
            else
            {
                _application.Shutdown();
            }
        }
    }

    private void InitCore()
    {
        _container = new AppContainer(_application).GetContainer();
        // The context and the main window service are resolved before the logger subscription
        // below. Logger_OnLogForUser uses both of them.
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
    /// Saves the cache whenever the current config file name changes. Dispose unsubscribes this
    /// handler.
    /// </summary>
    private void OnCurrentConfigFileNameChanged(string obj)
    {
        _state?.SaveCache();
    }

    public void Dispose()
    {

        // Runs only when a view model exists, so a process that stayed in tray mode skips the
        // final cache save.
        if (_viewModel is not null && _state is not null)
        {
            _state.CurrentConfigFileNameChanged -= OnCurrentConfigFileNameChanged;
            _state.SaveCache();
        }
        
        // All teardown steps share one try. An exception in any step skips the steps after it and
        // is only logged.
        try
        {
            _serverHost?.Stop();
            // A null settings object counts as start-on-boot being disabled.
            if (_startServiceOnDispose && (_windowsSettings?.GetStartServiceOnBoot() ?? false))
            {
                        _windowsSettings!.TryStartServiceWithTrayIcon();
            }
            _serviceTrayIcon?.Dispose();
            _serviceTrayMutex?.ReleaseIfHasHandle();
            _container?.Dispose();
            _stateToComputerSubscription?.Dispose();
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            _engineMutex?.ReleaseIfHasHandle();
        }
        catch (Exception ex)
        {
            _logger?.Log(ex, nameof(Dispose));
        }
    }

    /// <summary>
    /// Returns true when this call settled startup: either the tray icon is up or the process is
    /// exiting. Returns false when the caller should continue into full app mode. Example: the
    /// Minimized flag is set, no server answers and ForceClient is off, so the result is false.
    /// </summary>
    private async Task<bool> EnterServiceTrayMode(CommandLineArguments arguments)
    {
        if (!ShouldStayInServiceTray(arguments))
        {
            return false;
        }

        // ForceClient keeps tray mode even when no server responds.
        if (!await IsServiceRunning() && !arguments.ForceClient)
        {
            return false;
        }

        // Another instance already holds the tray mutex, so this one exits. It still returns true
        // so full app mode is not entered.
        if (!TryAcquireServiceTrayMutex())
        {
            _context!.Exit();
            return true;
        }

        // Tray mode has no window, so the app must only shut down through an explicit call.
        _application.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        // The tray icon gets three callbacks: start the service, switch this process to full app
        // mode, and exit.
        _serviceTrayIcon = new ServiceTrayIcon(_windowsSettings!.TryStartServiceWithTrayIcon, TransitionFromServiceTrayToFullApp, _context!.Exit, _state!, _context, _notificationService!, _logger!);
        if (!_isDebug)
        {
            await _updaterService!.CheckForUpdateAsync();
        }
        return true;
    }

    private bool TryAcquireServiceTrayMutex()
    {
        // Created lazily and kept for the life of the object; Dispose releases it. A zero timeout
        // makes WaitOne a non-blocking try.
        _serviceTrayMutex ??= FanControlMutexes.CreateServiceTrayMutex();

        return _serviceTrayMutex.WaitOne(TimeSpan.Zero);
    }

    /// <summary>
    /// Rules in order of precedence. ForceClient always means tray. ShowMainWindow, Exit, Refresh
    /// or a config to load each mean full app. Minimized means tray. Otherwise the cached
    /// StartMinimized value decides, and it is false when there is no "Main" cache entry.
    /// </summary>
    private bool ShouldStayInServiceTray(CommandLineArguments arguments)
    {
        if (arguments.ForceClient)
        {
            return true;
        }
        if (arguments.ShowMainWindow || arguments.Exit || arguments.Refresh || !string.IsNullOrEmpty(arguments.ConfigToLoad))
        {
            return false;
        }
        if (arguments.Minimized)
        {
            return true;
        }
        return _state!.TryLoadFromCache<SerializableCache>("Main", out var cache) && cache.StartMinimized;
    }

    private Task EnterFullAppModeFromStartup(CommandLineArguments arguments) => EnterFullAppMode(arguments, skipIpcCheck: false, forceShowMainWindow: false);

    /// <summary>
    /// Entered from the tray with empty arguments. The IPC check is skipped and the main window is
    /// always shown.
    /// </summary>
    private Task EnterFullAppModeFromServiceTray() => EnterFullAppMode(new CommandLineArguments(Array.Empty<string>()), skipIpcCheck: true, forceShowMainWindow: true);

    private static void StartElevatedApplication(CommandLineArguments arguments)
    {
        // Relaunches this executable with the same arguments using the "runas" verb, which asks
        // Windows for elevation. The verb needs UseShellExecute to be true.
        var processStartInfo = new ProcessStartInfo
        {
            FileName = Path.Combine(AppContext.BaseDirectory, typeof(Bootstrap).Assembly.GetName().Name + ".exe"),
            Arguments = arguments.BuildCommandLineArguments(),
            UseShellExecute = true,
            Verb = "runas"
        };
        Process.Start(processStartInfo);
    }

    private static async Task<bool> IsServiceRunning()
    {
        try
        {
            var client = IPCFactory.GetFanControlClient();
            // Has a 5-second deadline. Any failure, including a timeout, gives false. The result
            // is true only when the responder reports itself as the Server process type.
            var response = await client.GetProcessInfoAsync(new ProcessInfoRequest(), null, DateTime.UtcNow.AddSeconds(5));
            return response.Process == ProcessType.Server;
        }
        catch
        {
            return false;
        }
    }

    private async Task TransitionFromServiceTrayToFullApp()
    {
        try
        {
            var client = IPCFactory.GetFanControlClient();
            // Asks the running instance to exit with a 2-second deadline. Errors are ignored,
            // because nothing may be listening.
            await client.ExitAsync(new ExitRequest(), null, DateTime.UtcNow.AddSeconds(2));
        }
        catch
        {
        }

        // Waits up to 15 seconds for the engine mutex. On timeout the tray icon stays and the
        // process remains in tray mode.
        if (!_engineMutex!.WaitOne(TimeSpan.FromSeconds(15)))
        {
            _logger!.Log("Service did not release mutex in time; cannot enter full app mode yet.");
            return;
        }

        try
        {
            // The tray icon is removed only after the mutex is held.
            _serviceTrayIcon?.Dispose();
            _serviceTrayIcon = null;
            var emptyArgs = new CommandLineArguments(Array.Empty<string>());
            await EnterFullAppModeFromServiceTray();
        }
        catch (Exception ex)
        {
            _logger!.Log(ex, nameof(TransitionFromServiceTrayToFullApp));
        }
    }

    
    public void OnSessionEnding(bool isSystemShutdown)
    {
        // With unsaved changes, the user is asked on the dispatcher. The cache is saved whatever
        // the answer, and the app exits only if the answer is not Cancel. Example: at logoff
        // isSystemShutdown is false, so Dispose may start the service.
        if (_state!.HasChanged(out var _))
        {
            _context?.InvokeAsync(async () =>
            {
                var result = await _viewModel!.AskForSaveIfChanged(true);
                
                _state.SaveCache();
                if (result != SaveResult.Cancel)
                {
                    _startServiceOnDispose = !isSystemShutdown;
                    _context.Exit();
                }
            });
        }
        else
        {
            _startServiceOnDispose = !isSystemShutdown;
            _context!.Exit();
        }
    }

    private void SetupExceptionHandling()
    {
        // Each handler only logs and shows a generic error dialog. The dispatcher handler marks
        // the exception handled so the app keeps running, and the task handler marks it observed.
        AppDomain.CurrentDomain.UnhandledException += (s, e) => LogUnhandledException(_logger!, _dialogService!, _context!, e.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException");
        _application.DispatcherUnhandledException += (s, e) =>
        {
            LogUnhandledException(_logger!, _dialogService!, _context!, e.Exception, "Application.Current.DispatcherUnhandledException");
            e.Handled = true;
        };
        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            LogUnhandledException(_logger!, _dialogService!, _context!, e.Exception, "TaskScheduler.UnobservedTaskException");
            e.SetObserved();
        };
    }

    private void Logger_OnLogForUser(string text)
    {
        // Marshals onto the context's dispatcher, because log events can arrive from any thread.
        _context?.InvokeAsync(async () => { await this.ShowError(text); });
    }

    private async Task ShowError(string text)
    {
        // The main window is shown before the error dialog opens on it.
        _mainWindowService!.ShowMainWindow();
        await _dialogService!.ShowDialog<MessageDialog>(MessageViewModel.Error(_context!, _dialogService, text));
    }

    private static void LogUnhandledException(ILogger logger, IDialogService dialogService, IDispatcher dispatcher, Exception? exception, string source)
    {
        string message = $"Unhandled exception ({source}) : {exception}";
        logger?.Log(message);
        // The dialog task is not awaited. Null services are skipped through the null-conditional
        // calls.
        dialogService?.ShowDialog<MessageDialog>(MessageViewModel.Error(dispatcher, dialogService, Dialogs.UnexpectedErrorOccurred));
    }

    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

    private async Task OnFirstLaunch()
    {
        // Runs only while the FirstLaunch flag is set.
        if (!_viewModel!.WindowSettings.FirstLaunch)
        {
            return;
        }
        var message = new MessageViewModel(_context!, _dialogService!)
        {
            Title = Dialogs.WelcomeFanControl,
            Text = Dialogs.ReadEULA,
            OptionalText = Dialogs.EULALicenses,
            CancelVisible = false,
            Icon = MaterialDesignThemes.Wpf.PackIconKind.ScaleBalance,
            Alignment = TextAlignment.Center
        };

        ComboboxViewModel langOption = new ComboboxViewModel(SettingsPage.CultureText, _viewModel.WindowSettings.AvailableCultures.ToArray(), _context!, SettingsPage.Symbol)
        {
            SelectedOption = _viewModel.WindowSettings.CultureSymbol
        };

        // Each language pick is applied and cached at once, while the welcome dialog is still
        // open.
        System.ComponentModel.PropertyChangedEventHandler onLanguageChanged = (s, e) =>
        {
            if (e.PropertyName == nameof(ComboboxViewModel.SelectedOption))
            {
                _viewModel.WindowSettings.CultureSymbol = langOption.SelectedOption;
                _state!.SaveCache();
            }
        };

        langOption.PropertyChanged += onLanguageChanged;

        message.Items.Add(langOption);
        
        await _dialogService!.ShowDialog<MessageDialog>(message);
        langOption.PropertyChanged -= onLanguageChanged;

        // If the culture still differs from the selection, it is assigned and the method returns.
        // Assisted setup is skipped and FirstLaunch stays true.
        if (_viewModel.WindowSettings.CultureSymbol != langOption.SelectedOption)
        {
            _viewModel.WindowSettings.CultureSymbol = langOption.SelectedOption;
            return;
        }

        if (message.OptionalPressed)
        {
            _context!.OpenFile(@".\Resources\EULA-Licenses.txt");
        }

        var assistedSetup = new AssistedSetup(_dialogService!, _state!, _computerAccessLayer!, _context!, _logger!, 
            _pluginService!, _viewModel.Controls, _viewModel.FanSensors, _viewModel.TempSensors.OfType<TemperatureSensorViewModel>(), _viewModel.WindowSettings);
        
        await assistedSetup.Run();
        // If assisted setup created no curves, the command of the first flat curve type is run and
        // the resulting flat curve is set to 50 percent.
        if (!_viewModel.FanCurves.Any())
        {
            _viewModel.AvailableFanCurves.FirstOrDefault(fc => fc.Enum.HasFlag(FanCurveType.Flat))?.Command.Execute(null);
            var flatFanCurve = _viewModel.FanCurves.OfType<FlatFanCurveViewModel>().FirstOrDefault();
            if (flatFanCurve != null)
            {
                flatFanCurve.Percent = 50F;
            }
        }

        // Cleared and saved only after the whole first-launch flow has finished.
        _viewModel.WindowSettings.FirstLaunch = false;
        _state!.SaveCache();
    }

    private async Task DonationMessageDialog()
    {
        if (_viewModel!.WindowSettings.DisableDonationPopup)
        {
            return;
        }

        // Nothing is shown unless at least one control is enabled.
        if (!_viewModel.Controls.Any(x => x.Enable))
        {
            return;
        }

        DateTime lastUpdateTime = ReleaseInfo.LastUpdateTime;
        bool popupIsDue = _viewModel.WindowSettings.PopUpShownIsDue();
        // Shown when the popup was last shown no later than the last update time, or when it is
        // due anyway. Example: last shown before the current release, so it shows.
        if (!(_viewModel.WindowSettings.PopupShownDateTime > lastUpdateTime) || popupIsDue)
        {
            _viewModel.ShowDonationMessageDialogCommand.Execute(null);
        }
    }

    private IDisposable HoldOnResume()
    {
        // The clock hold is always returned, either alone or inside the combined disposable.
        var clockHold = _container!.Resolve<ApplicationClock>().Hold();
        
        var hasChanged = _state!.HasChanged(out var isNew);
        // A new, never-saved state is saved in full first and then treated as unchanged, so no
        // state hold is taken.
        if (isNew)
        {
            _state!.SaveAllConfig();
            hasChanged = false;
        }

        if (hasChanged)
        {
            var stateHold = _state!.Hold();

            // Disposes the clock hold first and then the state hold.
            return new Disposable(() =>
            {
                clockHold.Dispose();
                stateHold.Dispose();
            });
        }

        return clockHold;
    }

    private static IReadOnlyCollection<ISensorId> GetNonCustomSensorsUsedByCurrentConfig(IApplicationState state)
    {
        
        // Collects sensor ids from both config sections, using an empty array for a section that
        // fails to load. Custom sensors come only from the FanControl section and are passed
        // separately. config is null when that load fails, which gives an empty set.
        var mainWindowIdentifiers = state.TryLoadFromCurrentConfig<SerializableMainWindow>("MainWindow", out var mainWindow) ?
            mainWindow.GetAllSensorIdentifiers() :
            Array.Empty<ISensorId>();
        var fanControlConfigIdentifiers = state.TryLoadFromCurrentConfig<SerializableFanControlConfig>("FanControl", out var config) ?
            config.GetAllSensorIdentifiers() :
            Array.Empty<ISensorId>();

        return SensorExpectationUtility.BuildSensorSet(
            mainWindowIdentifiers.Concat(fanControlConfigIdentifiers),
            config?.CustomSensors.ToArray() ?? Array.Empty<ISensorId>());
    }

    private static void EmptyWorkingSet()
    {
        // Passing -1 for both sizes asks Windows to trim the process working set.
        SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
    }

    private void LogOnResumeException(Exception? ex)
    {
        _logger!.Log(ex, "OnResume");
    }
}

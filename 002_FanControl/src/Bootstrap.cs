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
using FanControlRPC;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace FanControl;

public sealed partial class Bootstrap : IDisposable
{
    private readonly Application _application;
    private GlobalMutexHandle _engineMutex = FanControlMutexes.CreateEngineMutex();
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
    private MainWindowViewModel _viewModel = null!;
    private ComputerAccessLayer _computerAccessLayer = null!;
    private IDisposable? _stateToComputerSubscription = null!;
    private IServerHost _serverHost = null!;
    private ServiceTrayIcon? _serviceTrayIcon;
    private GlobalMutexHandle? _serviceTrayMutex;
    private bool _startServiceOnDispose;
    private static readonly bool _isDebug;
    private static int _handlingUnhandledException;

    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

    public Bootstrap(Application application)
    {
        _application = application;
    }

    public async Task Startup(StartupEventArgs eventArgs)
    {
        try
        {
            // Installed before InitCore so that failures while building the container also reach
            // these handlers.
            SetupExceptionHandling();

            InitCore();

            var arguments = new CommandLineArguments(eventArgs.Args);

            if (await EnterServiceTrayMode(arguments))
                return;

            await EnterFullAppModeFromStartup(arguments);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(Startup));
            MessageBox.Show(ex is PlatformNotSupportedException ? FanControl.Resources.Dialogs.PlatformNotSupported : FanControl.Resources.Dialogs.UnexpectedErrorSeeLog, "Fan Control", MessageBoxButton.OK, MessageBoxImage.Error);
            _context.Exit();
        }
    }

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

    private void OnCurrentConfigFileNameChanged(string obj)
    {
        _state?.SaveCache();
    }

    /// <summary>
    /// The cache is saved only if full app mode built the view model.
    /// </summary>
    public void Dispose()
    {
        if (_viewModel != null && _state != null)
        {
            _state.CurrentConfigFileNameChanged -= OnCurrentConfigFileNameChanged;
            _state.SaveCache();
        }

        // The server is stopped before the service may be restarted, and the engine mutex is
        // released last. An exception skips the remaining steps and is only logged.
        try
        {
            _serverHost?.Stop();
            // Set only when the session ended without a system shutdown, so the service takes over
            // again if it is configured to start on boot.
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
    /// Returns true when startup must not go on to full app mode, including when another tray
    /// instance already exists.
    /// </summary>
    private async Task<bool> EnterServiceTrayMode(CommandLineArguments arguments)
    {
        if (!ShouldStayInServiceTray(arguments))
            return false;

        var serviceRunning = await IsServiceRunning();
        // With ForceClient, the tray is used even when no service answers.
        if (!serviceRunning && !arguments.ForceClient)
            return false;

        if (!TryAcquireServiceTrayMutex())
        {
            _context.Exit();
            return true;
        }

        // Only the tray icon is open here, so the process ends through _context.Exit rather than
        // when a window closes.
        _application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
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
        // The mutex is created once and reused on retries. A zero wait fails at once if another
        // tray instance owns it.
        _serviceTrayMutex ??= FanControlMutexes.CreateServiceTrayMutex();
        return _serviceTrayMutex.WaitOne(TimeSpan.Zero);
    }

    /// <summary>
    /// Order matters. ForceClient wins over every other argument, explicit actions open the full
    /// app, and only then do the Minimized flag or the cached StartMinimized setting apply. A
    /// missing cache means full app.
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
        await EnterFullAppMode(arguments, skipIpcCheck: false, forceShowMainWindow: false);
    }

    private async Task EnterFullAppModeFromServiceTray()
    {
        // Both flags are set because the service was already told to exit and the user asked for
        // the window from the tray.
        await EnterFullAppMode(new CommandLineArguments([]), skipIpcCheck: true, forceShowMainWindow: true);
    }

    private static void StartElevatedApplication(CommandLineArguments arguments)
    {
        var exePath = Path.Combine(AppContext.BaseDirectory, typeof(Bootstrap).Assembly.GetName().Name + ".exe");
        // The "runas" verb only takes effect with UseShellExecute set to true.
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
            var viewModel = new MessageViewModel(_context, _dialogService)
            {
                Title = FanControl.Resources.Dialogs.WelcomeFanControl,
                Text = FanControl.Resources.Dialogs.ReadEULA,
                OptionalText = FanControl.Resources.Dialogs.EULALicenses,
                CancelVisible = false,
                Icon = (PackIconKind)2784,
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
                PropertyChangedEventHandler onLanguageChanged = (s, e) =>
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

                langOption.PropertyChanged -= onLanguageChanged;

                // A differing culture is stored and FirstLaunch stays true, so the welcome flow
                // runs again on the next launch.
                if (_viewModel.WindowSettings.CultureSymbol != langOption.SelectedOption)
                {
                    _viewModel.WindowSettings.CultureSymbol = langOption.SelectedOption;
                    return;
                }
            }

            if (viewModel.OptionalPressed)
                _context.OpenFile(@".\Resources\EULA-Licenses.txt");


            var assistedSetup = new AssistedSetup(_dialogService, _state, _computerAccessLayer, _context, _logger, _pluginService, _viewModel.Controls, _viewModel.FanSensors, _viewModel.TempSensors.OfType<TemperatureSensorViewModel>(), _viewModel.WindowSettings);
            await assistedSetup.Run();

            // If assisted setup produced no curves, one constant curve is added and set to 50
            // percent.
            if (_viewModel.FanCurves.Count == 0)
            {
                // Add flat fan curves as default
                _viewModel.AvailableFanCurves.FirstOrDefault(fc => fc.Enum.HasFlag(FanCurveType.Constant))?.Command.Execute(null);
                var flatFanCurve = _viewModel.FanCurves.OfType<FlatFanCurveViewModel>().FirstOrDefault();
                if (flatFanCurve != null)
                    flatFanCurve.Percent = 50;
            }

            _viewModel.WindowSettings.FirstLaunch = false;
            _state.SaveCache();
        }
    }

    private async Task DonationMessageDialog()
    {
        if (_viewModel.WindowSettings.DisableDonationPopup)
            return;

        if (!_viewModel.Controls.Any(x => x.Enable))
            return;

        var lastUpdateTime = ReleaseInfo.LastUpdateTime;
        var popupIsDue = _viewModel.WindowSettings.PopUpShownIsDue();
        var hasUpdatedSinceLastPopup = _viewModel.WindowSettings.PopupShownDateTime > lastUpdateTime;
        // Example: if the last popup was shown before the last update, "update_dialog" is shown.
        // If it was shown after the update, "periodic_dialog" is shown only once a popup is due.
        if (!hasUpdatedSinceLastPopup || popupIsDue)
        {
            var value = hasUpdatedSinceLastPopup ? "periodic_dialog" : "update_dialog";
            _viewModel.ShowDonationMessageDialogCommand.Execute(value);
        }
    }

    /// <summary>
    /// Always holds the clock. Changes that require saving are saved now and no longer count as
    /// changed. Other pending changes also hold the state, and the returned object releases both.
    /// </summary>
    private IDisposable HoldOnResume()
    {
        var clockHold = _container.Resolve<ApplicationClock>().Hold();
        var hasChanged = _state.HasChanged(out var saveRequired);
        if (saveRequired)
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
        // A missing config section contributes no sensors.
        var mainWindow = state.TryLoadFromCurrentConfig<SerializableMainWindow>(nameof(MainWindow), out var serializedMainWindow) ? serializedMainWindow.GetAllSensorIdentifiers() : [];
        var fanControl = state.TryLoadFromCurrentConfig<SerializableFanControlConfig>(nameof(FanControl), out var serializedFanControl) ? serializedFanControl.GetAllSensorIdentifiers() : [];
        // Custom sensors are passed separately from the used set.
        var customSensors = serializedFanControl is not null ? [.. serializedFanControl.CustomSensors] : Array.Empty<ISensorId>();
        return SensorExpectationUtility.BuildSensorSet(mainWindow.Concat(fanControl), customSensors);
    }

    private static void EmptyWorkingSet()
    {
        // Passing -1 for both sizes asks Windows to trim the working set as far as possible.
        SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
    }

    /// <summary>
    /// Exits with code 1 when logging fails, when the cause is a missing DLL, or when the error
    /// dialog cannot be shown. Null logger and dialog service are tolerated.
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
    /// Falls back to Environment.Exit when context exit throws, for example when the context is not
    /// yet resolved.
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
    /// Walks the whole inner-exception chain. A FileNotFoundException counts only when its file
    /// name ends in ".dll", ignoring case. Any error while inspecting counts as missing.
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
    /// With unsaved changes, the prompt runs on the UI thread and this method returns at once. The
    /// cache is saved whatever the answer, and the process exits unless the user cancels.
    /// </summary>
    public void OnSessionEnding(bool isSystemShutdown)
    {
        if (_state.HasChanged(out var _))
        {
            _context.InvokeAsync(async () =>
            {
                var dialogResult = await _viewModel.AskForSaveIfChanged(true);
                _state.SaveCache();

                if (dialogResult != SaveResult.Cancel)
                {
                    _startServiceOnDispose = !isSystemShutdown;
                    _context.Exit();
                }
            });

            return;
        }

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
            var ex = e.Exception;
            LogUnhandledException(_logger, _dialogService, _context, ex, "Application.Current.DispatcherUnhandledException");
            // Marking the exception handled keeps the dispatcher, and so the app, running.
            e.Handled = true;
        };

        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            var ex = e.Exception;
            LogUnhandledException(_logger, _dialogService, _context, ex, "TaskScheduler.UnobservedTaskException");
            e.SetObserved();
        };
    }

    private void LogResumeException(Exception ex)
    {
        _logger.Log(ex, "OnResume");
    }

    private void Logger_OnLogForUser(string text)
    {
        // Marshalled to the UI thread because log events can come from any thread. The main window
        // is shown first so the dialog has an owner.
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

    /// <summary>
    /// Asks the service to exit and then waits for it to give up the engine mutex. This process
    /// runs the engine only after it owns that mutex.
    /// </summary>
    private async Task TransitionFromServiceTrayToFullApp()
    {
        try
        {
            // Failures are ignored because the service may already be stopped. The mutex wait
            // below decides whether to proceed.
            await IPCFactory.GetFanControlClient().ExitAsync(new ExitRequest(), deadline: DateTime.UtcNow.AddSeconds(2));
        }
        catch { }

        // On timeout the tray icon is kept, so the user can try again.
        if (!_engineMutex.WaitOne(TimeSpan.FromSeconds(15)))
        {
            _logger.Log("Service did not release mutex in time; cannot enter full app mode yet.", false);
            return;
        }

        try
        {
            _serviceTrayIcon?.Dispose();
            _serviceTrayIcon = null;
            await EnterFullAppModeFromServiceTray();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(TransitionFromServiceTrayToFullApp));
        }
    }

    /// <summary>
    /// Probes the service for up to 5 seconds in total, with each call capped at 1 second and 100
    /// ms between tries. A call counts as running only if the reply identifies a service process.
    /// </summary>
    private async Task<bool> IsServiceRunning()
    {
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
                return false;
            }
        }
    }

    /// <summary>
    /// True when another process owns the engine mutex. A successful zero-wait probe is released at
    /// once so the check never keeps ownership. Errors count as not held, which ends the retry
    /// loop.
    /// </summary>
    private bool IsEngineMutexHeld()
    {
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

/*
 * Main-window view model logic covering exit, saving, config restore, load-error reporting, name
 * checks and teardown. LoadConfiguration subscribes once to the application state under two keys,
 * "Sensors" and SAVE_KEY. Through those subscriptions, RestoreConfig and SerializeConfig move
 * window settings in and out of a saved config. Engine_ConfigLoaded and RestoreConfig each turn
 * load errors into text for ShowErrors. Each keeps its own CancellationTokenSource, so a newer
 * load signals the dialog left by the previous one. ExitUI and other callers resolve unsaved
 * changes through AskForSaveIfChanged first. Dispose cancels pending dialogs, disposes the
 * synchronizers and every view model, and detaches the event handlers.
 */
using MaterialDesignThemes.Wpf;

using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Commands;
using FanControl.Views;
using FanControl.Views.Utilities;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace FanControl.ViewModels
{
    public partial class MainWindowViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Key under which main-window settings are registered and restored in LoadConfiguration.
        /// Because it is nameof(MainWindow), renaming that class changes the key string.
        /// </summary>
        public const string SAVE_KEY = nameof(MainWindow);

        private readonly FanCurveViewModelFactory _fanCurveViewModelFactory;
        private readonly CustomSensorViewModelFactory _customSensorViewModelFactory;

        #region Fields

        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly IApplicationContext _context;
        private readonly IMainWindowService _mainWindowService;
        private readonly IApplicationState _state;
        private readonly IPluginService _pluginService;
        private readonly IApplicationClock _applicationClock;
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        private readonly IWindowsSettings _windowSettings;
        /// <summary>
        /// Set once LoadConfiguration has subscribed, which makes later calls return early. Dispose
        /// disposes and clears it.
        /// </summary>
        private IDisposable? _stateDisposable;
        /// <summary>
        /// Token for the error dialog shown after the last engine config load. It is cancelled and
        /// replaced on each load and cancelled again in Dispose.
        /// </summary>
        private CancellationTokenSource? _restoreFanControlConfigErrorTokenSource;
        /// <summary>
        /// Same role as the field above, but for errors returned when restoring the window settings
        /// in RestoreConfig.
        /// </summary>
        private CancellationTokenSource? _restoreMainWindowConfigErrrorTokenSource;
        /// <summary>
        /// True from the start of a hardware-triggered refresh until its task ends. ShowErrors
        /// reads it to decide whether to bring the window up.
        /// </summary>
        private bool _internalRefreshing;
        private TabPage _selectedTab;
        private readonly IFanControlEngine _engine;

        /// <summary>
        /// The synchronizers are disposed first in Dispose, before the items of the view-model
        /// collections are disposed and cleared.
        /// </summary>
        private readonly CollectionSynchronizer<IConfiguredFanCurve<IFanCurveConfig>, IFanCurveViewModel> _fanCurveSynchronizer;
        private readonly CollectionSynchronizer<IConfigured<ISensorConfig>, ISensorSourceViewModel> _customSensorSynchronizer;
        private readonly CollectionSynchronizer<IConfigurableControl, ControlViewModel> _controlSynchronizer;
        private readonly TemperatureAndCustomSensorsCollectionSynchronizer<ISensorSourceViewModel> _temperatureSynchronizer;
        private readonly CollectionSynchronizer<IConfigurableSensor<ISensorConfig>, FanSensorViewModel> _fanSpeedSynchronizer;
        #endregion Fields

        #region Methods

        /// <summary>
        /// Records when the popup was shown on every close, whatever was pressed. With no checkbox
        /// in the result, the popup stays enabled. OK opens the donation page tagged with source.
        /// </summary>
        private async Task DonationMessage(string source)
        {
            var result = await new FanControl.ViewModels.Utilities.HelpDialogs(_context, _dialogService).DonationMessageDialog(Utilities.DonationUsageCounter.Count(Controls));
            var checkBox = result.Items.OfType<CheckboxViewModel>().FirstOrDefault();
            WindowSettings.PopupShownDateTime = DateTime.Now;
            WindowSettings.DisableDonationPopup = checkBox?.IsChecked ?? false;
            if (result.OkPressed)
            {
                OpenDonationUrl(source);
            }
            else if (result.OptionalPressed)
            {
                // The optional button switches to the About tab instead of opening a page.
                SelectedTab = TabPage.About;
            }
        }

        /// <summary>
        /// Exits only after unsaved changes are settled; cancelling the save prompt aborts. If the
        /// service starts on boot, a second dialog offers three choices. Ok exits fully. Optional
        /// keeps the service, but only if it can be started with a tray icon; otherwise nothing
        /// exits. Cancel stays.
        /// </summary>
        public async Task ExitUI()
        {
            // don't care about the save
            if (await AskForSaveIfChanged(false) == SaveResult.Cancel) return;

            // Without start-on-boot there is no second dialog and the app exits directly.
            if (WindowSettings.StartServiceOnBoot)
            {
                // The window is brought up so the exit dialog has a visible window to appear in.
                _mainWindowService.ShowMainWindow();

                var result = new MessageViewModel(_context, _dialogService)
                {
                    Title = Resources.Common.Exit,
                    Icon = PackIconKind.ExitRun,
                    Text = Resources.Dialogs.ExitMessage,
                    OkText = Resources.Dialogs.ExitFully,
                    OptionalText = Resources.Dialogs.ExitKeepService,
                    CancelText = Resources.Common.Cancel
                };

                await _dialogService.ShowDialog<Views.MessageDialog>(result);

                if (result.CancelPressed)
                    return;

                if (result.OptionalPressed)
                {
                    // If the service cannot be started, the method returns and the application
                    // stays open.
                    if (!_windowSettings.TryStartServiceWithTrayIcon())
                        return;
                }
            }
            // Reached on Ok, when no service prompt was needed, or after the service started
            // successfully.
            _context.Exit();
        }

        /// <summary>
        /// Ties two pairs of callbacks to the state. The "Sensors" key restores and serializes
        /// sensor settings, and SAVE_KEY uses this class's RestoreConfig and SerializeConfig. The
        /// four subscriptions are bundled into one disposable so Dispose can undo them together.
        /// </summary>
        public void LoadConfiguration()
        {
            if (_stateDisposable != null) return;

            _stateDisposable = new CompositeDisposable(
                _state.SubscribeToCurrentConfig<SerializableStartupSettings>("Sensors", SensorSettings.RestoreConfig),
                _state.RegisterToConfig("Sensors", SensorSettings.SerializeSensorSettings),
                _state.SubscribeToCurrentConfig<SerializableMainWindow>(SAVE_KEY, RestoreConfig),
                _state.RegisterToConfig(SAVE_KEY, SerializeConfig)
            );
        }

        /// <summary>
        /// Maps each engine error to one localized line. Error types not matched by the switch add
        /// nothing. Error arguments fill the resource's placeholders.
        /// </summary>
        private void Engine_ConfigLoaded(IReadOnlyCollection<Error> errors)
        {
            var errorMessages = new List<string>();

            foreach (var error in errors)
            {
                switch (error.Type)
                {
                    case ErrorType.MissingSensorTimeAverage:
                        errorMessages.Add(string.Format(Resources.CustomSensors.MissingSensorsForTimeAverage, error.Args));
                        break;
                    case ErrorType.MissingSensorOffset:
                        errorMessages.Add(string.Format(Resources.CustomSensors.MissingSensorsForOffset, error.Args));
                        break;
                    case ErrorType.MissingSensorsMix:
                        errorMessages.Add(string.Format(Resources.CustomSensors.MissingSensorsForMix, error.Args));
                        break;
                    case ErrorType.MissingFileSensor:
                        errorMessages.Add(string.Format(Resources.CustomSensors.FileSensorNotExists, error.Args));
                        break;
                    case ErrorType.DuplicateCustomSensors:
                        // Duplicate errors join all their Args into one string. For example,
                        // ["A","B"] becomes "A, B", which fills the single placeholder.
                        errorMessages.Add(string.Format(Resources.CustomSensors.DuplicateIdentifiers, Utilities.TextFormatter.Join(", ", error.Args)));
                        break;
                    case ErrorType.MissingSensorLinearFanCurve:
                        // The five missing-sensor curve cases share one message. Combine puts the
                        // curve type name first, so it becomes {0} and the original Args follow as
                        // {1} and up.
                        errorMessages.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Linear, error.Args)));
                        break;
                    case ErrorType.MissingSensorGraphFanCurve:
                        errorMessages.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Graph, error.Args)));
                        break;
                    case ErrorType.MissingSensorTriggerFanCurve:
                        errorMessages.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Trigger, error.Args)));
                        break;
                    case ErrorType.MissingSensorAutoFanCurve:
                        errorMessages.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Auto, error.Args)));
                        break;
                    case ErrorType.MissingSensorSyncFanCurve:
                        errorMessages.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Sync, error.Args)));
                        break;
                    case ErrorType.MissingFanCurvesMixFanCurve:
                        errorMessages.Add(string.Format(Resources.FanCurves.MixFanCurveRestoreError, error.Args));
                        break;
                    case ErrorType.DuplicateFanCurves:
                        errorMessages.Add(string.Format(Resources.FanCurves.DuplicateIdentifiers, Utilities.TextFormatter.Join(", ", error.Args)));
                        break;
                    case ErrorType.MissingTemperatureSensor:
                        // For the four missing-item cases, the localized label is extended with ":
                        // {0} - {1}", so only the first two Args appear.
                        errorMessages.Add(string.Format(Resources.ConfigDialogs.MissingTemperatureSensor + ": {0} - {1}", error.Args));
                        break;

                    case ErrorType.MissingControlSensor:
                        errorMessages.Add(string.Format(Resources.ConfigDialogs.MissingControlSensor + ": {0} - {1}", error.Args));
                        break;

                    case ErrorType.MissingFanSensor:
                        errorMessages.Add(string.Format(Resources.ConfigDialogs.MissingSpeedSensor + ": {0} - {1}", error.Args));
                        break;

                    case ErrorType.MissingFanCurve:
                        errorMessages.Add(string.Format(Resources.ConfigDialogs.MissingFanCurve + ": {0} - {1}", error.Args));
                        break;
                }
            }

            // The previous load's dialog token is signalled and released even when this load has
            // no errors.
            _restoreFanControlConfigErrorTokenSource?.Cancel();
            _restoreFanControlConfigErrorTokenSource?.Dispose();
            _restoreFanControlConfigErrorTokenSource = null;

            // A new source is created only when there is something to show, so the next load or
            // Dispose can cancel this dialog.
            if (errorMessages.Count > 0)
            {
                _restoreFanControlConfigErrorTokenSource = new CancellationTokenSource();
                ShowErrors(errorMessages, _restoreFanControlConfigErrorTokenSource.Token);
            }
        }

        /// <summary>
        /// Returns a new array with arg1 in front; args itself is left unchanged. For example,
        /// "Graph" with ["A","B"] gives ["Graph","A","B"].
        /// </summary>
        private static object[] Combine(string arg1, object[] args)
        {
            var newArgs = new object[args.Length + 1];

            newArgs[0] = arg1;
            Array.Copy(args, 0, newArgs, 1, args.Length);

            return newArgs;
        }

        /// <summary>
        /// ApplicationClockEnabled has no backing field and reads the clock on each get, so this
        /// notification makes bindings re-read it.
        /// </summary>
        private void ApplicationClock_EnabledChanged()
        {
            RaisePropertyChanged(nameof(ApplicationClockEnabled));
        }

        #endregion Methods

        #region Properties

        public bool ApplicationClockEnabled => _applicationClock.Enabled;

        public WindowSettingsViewModel WindowSettings { get; }

        public SensorSettingsViewModel SensorSettings { get; }

        public TabPage SelectedTab
        {
            get => _selectedTab;
            // SetProperty raises the change notification. ChangeTab and DonationMessage switch
            // tabs through this setter.
            set => SetProperty(ref _selectedTab, value);
        }

        public ISnackbarMessageQueue MessageQueue { get; }

        public ICommand CreateNewConfigCommand { get; }

        public Command OpenErrorLogCommand { get; }

        public ICommand SaveConfigCommand { get; }

        public ICommand SaveConfigAsCommand { get; }

        public ICommand LoadConfigCommand { get; }

        public ICommand OpenUrlCommand { get; }

        public ICommand OpenDonationUrlCommand { get; }

        public ICommand OpenGitHubSponsorCommand { get; }

        public ICommand OpenEULACommand { get; }

        public ICommand AssistedSetupCommand { get; }

        public ICommand PairFanCommand { get; }

        public ICommand FanCalibrationCommand { get; }

        public ICommand IdentifyCommand { get; }

        public ICommand CheckForUpdateCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand ExitApplicationCommand { get; }

        public ICommand ShowDonationMessageDialogCommand { get; }

        public ICommand ShowControlsHelpDialogCommand { get; }

        public ICommand ShowSpeedsHelpDialogCommand { get; }

        public ICommand ShowCurvesHelpDialogCommand { get; }

        public ICommand ShowSensorsHelpDialogCommand { get; }

        public ICommand ImportConfigDialogCommand { get; }

        public int VersionNumber { get; }

        public string DotnetVersion { get; }

        public ObservableCollection<ChoiceViewModel> AvailableFanCurves { get; }

        public ObservableCollection<ChoiceViewModel> AvailableCustomSensors { get; }

        public ObservableCollection<FanSensorViewModel> FanSensors { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSensors { get; }

        public ExtendedObservableCollection<ControlViewModel> Controls { get; }

        public ExtendedObservableCollection<IFanCurveViewModel> FanCurves { get; }

        public ExtendedObservableCollection<ISensorSourceViewModel> CustomSensors { get; }

        public IDropTarget DropHandler { get; }
        #endregion Properties

        #region IDisposable Support

        /// <summary>
        /// Teardown order is: cancel both error dialogs, dispose the synchronizers, dispose every
        /// item, clear the collections, then detach the handlers from the access layer, state,
        /// clock, engine and logger. Detaching means those sources no longer hold or call into this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            _restoreFanControlConfigErrorTokenSource?.Cancel();
            _restoreFanControlConfigErrorTokenSource?.Dispose();
            _restoreFanControlConfigErrorTokenSource = null;
            _restoreMainWindowConfigErrrorTokenSource?.Cancel();
            _restoreMainWindowConfigErrrorTokenSource?.Dispose();
            _restoreMainWindowConfigErrrorTokenSource = null;

            _fanCurveSynchronizer.Dispose();
            _customSensorSynchronizer.Dispose();
            _fanSpeedSynchronizer.Dispose();
            _temperatureSynchronizer.Dispose();
            _controlSynchronizer.Dispose();

            // FanSensors and Controls hold concrete view models and are disposed directly. The
            // other three collections hold interface types, so only items that also implement
            // IDisposable are disposed.
            foreach (var spvm in FanSensors)
            {
                spvm.Dispose();
            }
            foreach (var spvm in TempSensors.OfType<IDisposable>())
            {
                spvm.Dispose();
            }
            foreach (var cvm in Controls)
            {
                cvm.Dispose();
            }
            foreach (var cvm in FanCurves.OfType<IDisposable>())
            {
                cvm.Dispose();
            }
            foreach (var cvm in CustomSensors.OfType<IDisposable>())
            {
                cvm.Dispose();
            }
            FanCurves.Clear();
            CustomSensors.Clear();
            Controls.Clear();
            TempSensors.Clear();
            FanSensors.Clear();

            _computerAccessLayer.InternalRefresh -= ComputerAccessLayer_InternalRefresh;
            _state.CurrentConfigFileNameChanged -= State_CurrentConfigFileNameChanged;
            _applicationClock.EnabledChanged -= ApplicationClock_EnabledChanged;
            _engine.ConfigLoaded -= Engine_ConfigLoaded;

            WindowSettings.Dispose();

            // Disposing the composite ends all four config subscriptions. Clearing the field lets
            // LoadConfiguration subscribe again.
            _stateDisposable?.Dispose();
            _stateDisposable = null;

            // Unhooked last, so a log raised during the teardown above can still refresh the
            // error-log command.
            _logger.OnLog -= Logger_OnLog;
        }
        #endregion IDisposable Support

        #region Imported functions

        /// <summary>
        /// Uses ordinal, case-sensitive string comparison, so "Curve" is available when only
        /// "curve" exists. An empty collection always returns true.
        /// </summary>
        public bool ValidateFanCurveNameAvailable(string name)
        {
            return FanCurves.All(fc => fc.Name != name);
        }

        /// <summary>
        /// On a clash, a snackbar message naming the taken name is queued and false is returned.
        /// </summary>
        public bool ValidateFanCurveNameAvailableAndNotify(string name)
        {
            var result = ValidateFanCurveNameAvailable(name);
            if (!result)
                MessageQueue.Enqueue(String.Format(Resources.FanCurves.NameAlreadyTaken, name), true);

            return result;
        }

        /// <summary>
        /// Uses the same ordinal, case-sensitive rule as the fan curve check, applied to custom
        /// sensor names.
        /// </summary>
        public bool ValidateCustomSensorName(string name)
        {
            return CustomSensors.All(cs => cs.Name != name);
        }

        public bool ValidateCustomSensorNameAndNotify(string name)
        {
            var result = ValidateCustomSensorName(name);
            if (!result)
                MessageQueue.Enqueue(String.Format(Resources.CustomSensors.NameAlreadyTaken, name), true);

            return result;
        }

        /// <summary>
        /// Removes the curve only from the engine; this method does not touch FanCurves itself.
        /// </summary>
        public void DeleteFanCurve(IFanCurveViewModel fanCurve)
        {
            _engine.RemoveFanCurve(fanCurve);
        }

        /// <summary>
        /// Like DeleteFanCurve, this only asks the engine to remove the sensor by its id.
        /// </summary>
        public void DeleteCustomSensor(ISensorId _id)
        {
            _engine.RemoveCustomSensor(_id);
        }

        /// <summary>
        /// Resolves unsaved changes. A config whose file does not exist yet is saved without asking.
        /// Otherwise it asks: Ok saves, Optional discards, and anything else, including closing the
        /// dialog, returns Cancel.
        /// </summary>
        public async Task<SaveResult> AskForSaveIfChanged(bool reloadOnDiscard)
        {
            // HasChanged reports unsaved changes and, through isNew, whether the config has no
            // file yet.
            if (_state.HasChanged(out var isNew))
            {
                if (isNew)
                {
                    SaveConfigCommand.Execute();
                    return SaveResult.Saved;
                }
                else
                {
                    // The window is shown so the prompt is visible even if the call came from
                    // outside it.
                    _mainWindowService.ShowMainWindow();

                    var askForSaveViewModel = new MessageViewModel(_context, _dialogService)
                    {
                        Title = Resources.Common.Warning,
                        Icon = PackIconKind.HelpCircle,
                        Text = Resources.ConfigDialogs.ConfigChangedQuestion,
                        OkText = Resources.Common.Save,
                        CancelText = Resources.Common.Cancel,
                        OptionalText = Resources.Common.Discard
                    };

                    await _dialogService.ShowDialog<Views.MessageDialog>(askForSaveViewModel);

                    if (askForSaveViewModel.OkPressed)
                    {
                        SaveConfigCommand.Execute();
                        return SaveResult.Saved;
                    }
                    else if (askForSaveViewModel.OptionalPressed)
                    {
                        // The reload runs through the context's Invoke. ExitUI passes false and
                        // exits afterward, so no reload happens on that path.
                        if (reloadOnDiscard)
                            _context.Invoke(() => _state.Reload());

                        return SaveResult.Discarded;
                    }
                    else
                        return SaveResult.Cancel;
                }
            }

            // No dialog is shown when the state reports no changes.
            return SaveResult.NoChange;
        }

        #endregion Imported methods

        /// <summary>
        /// A non-blank source is escaped and appended as a query parameter. For example, "tray
        /// menu" becomes "?src=tray%20menu". A null, empty or whitespace source adds nothing.
        /// </summary>
        private void OpenDonationUrl(string source = null)
        {
            var url = "https://www.app-website.example/donation";

            if (!string.IsNullOrWhiteSpace(source))
                url += "?src=" + Uri.EscapeDataString(source);

            _context.OpenURL(url);
        }

        private void OpenGitHubSponsor()
        {
            _context.OpenURL("https://github.com/sponsors/example-user");
        }

        private void OpenEULA()
        {
            _context.OpenFile(@".\Resources\EULA-Licenses.txt");
        }

        private async Task RunAssistedSetup()
        {
            // The setup receives the live collections, but from TempSensors only the
            // TemperatureSensorViewModel items.
            var assistedSetup = new Utilities.AssistedSetup(_dialogService, _state, _computerAccessLayer, _context, _logger, _pluginService, Controls, FanSensors, TempSensors.OfType<TemperatureSensorViewModel>(), WindowSettings);
            await assistedSetup.Run();
        }

        private void OpenURLDelegate(string url)
        {
            _context.OpenURL(url);
        }

        /// <summary>
        /// Snapshot stored under SAVE_KEY. Each tray icon is serialized on its own into an array.
        /// SelectedBaseTheme is stored as SelectedTheme and SelectedTrayIconColor as TrayIconColor.
        /// </summary>
        private SerializableMainWindow SerializeConfig()
        {
            return new SerializableMainWindow()
            {
                HorizontalUIOrientation = WindowSettings.HorizontalUIOrientation,
                TrayIcons = WindowSettings.TrayIcons.Select(x => x.Serialize()).ToArray(),
                ShowHiddenCards = WindowSettings.ShowHiddenCards,
                HideFanSpeedCards = WindowSettings.HideFanSpeedCards,
                HideCalibration = WindowSettings.HideCalibration,
                SelectedTheme = WindowSettings.SelectedBaseTheme,
                SyncThemeWithWindows = WindowSettings.SyncThemeWithWindows,
                PrimaryColor = WindowSettings.PrimaryColor,
                SecondaryColor = WindowSettings.SecondaryColor,
                SyncTrayIconColorWithWindows = WindowSettings.SyncTrayIconColorWithWindows,
                TrayIconColor = WindowSettings.SelectedTrayIconColor,
                Fahrenheit = WindowSettings.Fahrenheit,
            };
        }

        /// <summary>
        /// Restores on the context's thread. Errors returned by Restore replace any dialog from an
        /// earlier window restore. An exception is logged and a generic message is shown
        /// asynchronously rather than thrown back to the state subscription.
        /// </summary>
        private void RestoreConfig(SerializableMainWindow state)
        {
            _context.Invoke(() =>
            {
                try
                {
                    var errors = WindowSettings.Restore(state);

                    _restoreMainWindowConfigErrrorTokenSource?.Cancel();
                    _restoreMainWindowConfigErrrorTokenSource?.Dispose();
                    _restoreMainWindowConfigErrrorTokenSource = null;

                    if (errors.Count > 0)
                    {
                        _restoreMainWindowConfigErrrorTokenSource = new CancellationTokenSource();
                        ShowErrors(errors, _restoreMainWindowConfigErrrorTokenSource.Token);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(RestoreConfig));
                    _context.InvokeAsync(async () => await ShowError(Resources.ConfigDialogs.CouldNotLoadConfiguration));
                }
            });
        }

        private void ShowErrors(List<string> errors, CancellationToken token)
        {
            // The third paragraph, a hint about increasing the delay, appears only when the app
            // starts with Windows; otherwise it is an empty string.
            var text = Utilities.TextFormatter.Paragraphs(
                Resources.ConfigDialogs.ConfigRestoreError,
                Utilities.TextFormatter.BulletPoints(errors.ToArray()),
                WindowSettings.StartupWindows ? Resources.ConfigDialogs.RestoreErrorIncreaseDelay : String.Empty);

            var viewModel = MessageViewModel.Error(_context, _dialogService, text);
            // Ok is relabelled Refresh. Pressing it queues RefreshCommand on the context through
            // BeginInvoke.
            viewModel.OkText = Resources.Common.Refresh;
            viewModel.CancelVisible = true;

            // The dialog task is not awaited, so ShowErrors returns at once. The continuation runs
            // however the dialog ends, including through the token, and refreshes only when Ok was
            // pressed.
            _dialogService.ShowDialog<Views.MessageDialog>(viewModel, token).ContinueWith(_ =>
            {
                if (viewModel.OkPressed)
                {
                    _context.BeginInvoke(() => RefreshCommand.Execute(null));
                }
            });

            // During a hardware refresh the window is brought up; otherwise the dialog waits until
            // the window is opened.
            if (_internalRefreshing)
                _mainWindowService.ShowMainWindow();
        }

        /// <summary>
        /// Unlike ShowErrors, this always brings the main window up before showing the message.
        /// </summary>
        private async Task ShowError(string text)
        {
            _mainWindowService.ShowMainWindow();

            await _dialogService.ShowDialog<Views.MessageDialog>(MessageViewModel.Error(_context, _dialogService, text));
        }

        /// <summary>
        /// For example, VersionNumber 200 with fileName "a.json" gives a title ending in "V200
        /// (a.json)". A null fileName leaves only the version.
        /// </summary>
        private void SetWindowTitle(string fileName)
        {
            var title = $"Fan Control V{VersionNumber}";

            if (fileName != null)
                title += $" ({fileName})";

            WindowSettings.Title = title;
        }

        /// <summary>
        /// The tuple carries the reason text, the refresh task and a cancel callback. Cancelling
        /// the progress dialog's token invokes refreshCanceled. The dialog is handed the same
        /// refresh task to track.
        /// </summary>
        private void ComputerAccessLayer_InternalRefresh((string reason, Task refresh, Action refreshCanceled) args)
        {
            var (reason, refresh, refreshCanceled) = args;

            // While the hardware refreshes by itself, load errors bring the window up (ShowErrors).
            _internalRefreshing = true;
            // ContinueWith has no options, so the flag is cleared whether the refresh completes,
            // faults or is cancelled.
            refresh.ContinueWith(_ => _internalRefreshing = false);

            _dialogService.ProgressDialog((pd, t) =>
            {
                t.Register(refreshCanceled);
                pd.Title = Resources.Common.Refreshing;
                pd.Text = String.Format(Resources.Dialogs.RefreshRequested, reason);

                return refresh;
            });
        }

        private void Logger_OnLog(string message)
        {
            // Any log entry may change whether the error-log command can run, so its CanExecute
            // state is re-raised on the context.
            _context.Invoke(OpenErrorLogCommand.RaiseCanExecuteChanged);
        }

        private void State_CurrentConfigFileNameChanged(string newFileName)
        {
            _context.Invoke(() => // Invoke to ensure we're not blocking IO thread
            {
                SetWindowTitle(newFileName);

                // The snackbar appears only while the window is visible. It reads
                // _state.CurrentConfigFileName rather than newFileName.
                if (_mainWindowService.MainWindowIsVisible)
                    MessageQueue.Enqueue(Resources.ConfigDialogs.ConfigurationLoaded + ": " + _state.CurrentConfigFileName, false);
            });
        }

        /// <summary>
        /// Goes through the SelectedTab setter so bound views are notified.
        /// </summary>
        public void ChangeTab(TabPage tabPage)
        {
            SelectedTab = tabPage;
        }
    }
}

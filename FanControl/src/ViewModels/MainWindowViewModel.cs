/*
 * Backs the main window. It mirrors the engine's fan curves, custom sensors, controls, fan sensors
 * and temperature sensors into observable view-model collections through synchronizers, and
 * exposes commands, window settings and a snackbar queue to the view. LoadConfiguration registers
 * window and sensor settings with the application state, which then calls the restore and
 * serialize callbacks on load and save. Config-load problems from the engine or from the window
 * settings become localized lines in a cancellable error dialog whose OK button runs the refresh
 * command. Dispose cancels pending error dialogs, disposes synchronizers and child view models,
 * clears the collections and detaches its handlers from the access layer, state, clock, engine and
 * logger.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Serializable.StartupWindows;
using FanControl.ViewModels.Commands;
using FanControl.ViewModels.Dialogs;
using FanControl.ViewModels.Utilities;
using FanControl.Views;
using FanControl.Views.Utilities;
using FanControl.Views.Utilities.DragDrop;
using GongSolutions.Wpf.DragDrop;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FanControl.ViewModels
{
	public class MainWindowViewModel : ViewModel, IDisposable
	{
		/// <summary>
		/// Key under which the window settings are both subscribed for restore and registered for
		/// saving in LoadConfiguration.
		/// </summary>
		public const string SAVE_KEY = "MainWindow";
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
		/// Holds the four state subscriptions made by LoadConfiguration; non-null means they
		/// already exist, so a second call returns early.
		/// </summary>
		private IDisposable _stateDisposable;
		/// <summary>
		/// Each source's token is passed to the error dialog it opened, so the next restore of the
		/// same kind can cancel that dialog before showing a new one.
		/// </summary>
		private CancellationTokenSource _restoreFanControlConfigErrorTokenSource;
		private CancellationTokenSource _restoreMainWindowConfigErrrorTokenSource;
		/// <summary>
		/// When true, ShowErrors also brings the main window forward after queuing the error
		/// dialog.
		/// </summary>
		private bool _internalRefreshing;
		private TabPage _selectedTab;

		//Domains
		private readonly Domain.Engine.IFanControlEngine _engine;

		//Syncronization
		private readonly FanCurveViewModelFactory _fanCurveViewModelFactory;
		private readonly CustomSensorViewModelFactory _customSensorViewModelFactory;
		private readonly CollectionSynchronizer<Domain.Interfaces.IConfiguredFanCurve<IFanCurveConfig>, IFanCurveViewModel> _fanCurveSynchronizer;
		private readonly CollectionSynchronizer<Domain.Interfaces.IConfigured<ISensorConfig>, ISensorSourceViewModel> _customSensorSynchronizer;
		private readonly CollectionSynchronizer<Domain.Interfaces.IConfigurableControl, ControlViewModel> _controlSynchronizer;
		private readonly TemperatureAndCustomSensorsCollectionSynchronizer<ISensorSourceViewModel> _temperatureSynchronizer;
		private readonly CollectionSynchronizer<Domain.Interfaces.IConfigurableSensor<ISensorConfig>, FanSensorViewModel> _fanSpeedSynchronizer;

		/// <summary>
		/// Shows the donation dialog with a count computed from Controls, then opens the donation
		/// page tagged with source on OK or switches to the About tab on the optional button.
		/// </summary>
		private async Task DonationMessage(string source)
		{
			MessageViewModel messageViewModel = await new HelpDialogs(_context, _dialogService).DonationMessageDialog(DonationUsageCounter.Count(Controls));

			var checkBoxValue = messageViewModel.Items.OfType<CheckboxViewModel>().FirstOrDefault();

			// The shown time is stored whatever the user pressed.
			WindowSettings.PopupShownDateTime = DateTime.Now;

			// No checkbox in the dialog counts as unchecked, so the popup stays enabled.
			WindowSettings.DisableDonationPopup = checkBoxValue?.IsChecked ?? false;

			if (messageViewModel.OkPressed)
			{
				OpenDonationUrl(source);
			}
			else if (messageViewModel.OptionalPressed)
			{
				SelectedTab = TabPage.About;
			}
		}

		/// <summary>
		/// Exits only after unsaved changes are handled; Cancel in the save prompt aborts the exit.
		/// </summary>
		public async Task ExitUI()
		{
			SaveResult saveResult = await AskForSaveIfChanged(false);
			if (saveResult == SaveResult.Cancel)
			{
				return;
			}

			// With the service set to start on boot, the user also chooses between a full exit,
			// keeping the service, or cancelling.
			if (WindowSettings.StartServiceOnBoot)
			{
				_mainWindowService.ShowMainWindow();
				MessageViewModel messageViewModel = new MessageViewModel(_context, _dialogService)
				{
					Title = Common.Exit,
					Icon = PackIconKind.DoorOpen,
					Text = Resources.Dialogs.ExitMessage,
					OkText = Resources.Dialogs.ExitFully,
					OptionalText = Resources.Dialogs.ExitKeepService,
					CancelText = Common.Cancel
				};
				await _dialogService.ShowDialog<MessageDialog>(messageViewModel);
				if (messageViewModel.CancelPressed)
				{
					return;
				}

				// Keeping the service exits the UI only if the service with tray icon actually
				// starts; otherwise the UI stays open.
				if (messageViewModel.OptionalPressed && !_windowSettings.TryStartServiceWithTrayIcon())
				{
					return;
				}
			}

			_context.Exit();
		}

		/// <summary>
		/// Guarded by _stateDisposable, so repeated calls add no duplicate subscriptions until
		/// Dispose clears it.
		/// </summary>
		public void LoadConfiguration()
		{
			if (_stateDisposable != null)
			{
				//Already executed
				return;
			}

			// Each pair subscribes a restore callback and registers a serializer under the same
			// key, sensor settings first and window settings second.
			_stateDisposable = new CompositeDisposable(
				_state.SubscribeToCurrentConfig<SerializableStartupSettings>("Sensors", SensorSettings.RestoreConfig),
				_state.RegisterToConfig("Sensors", SensorSettings.SerializeSensorSettings),
				_state.SubscribeToCurrentConfig<SerializableMainWindow>(SAVE_KEY, RestoreConfig),
				_state.RegisterToConfig(SAVE_KEY, SerializeConfig)
			);
		}

		#region Domains

		/// <summary>
		/// Maps each engine error type to a localized line formatted with the error's Args; types
		/// not handled by the switch add nothing.
		/// </summary>
		private void Engine_ConfigLoaded(System.Collections.Generic.IReadOnlyCollection<Domain.Engine.Error> errors)
		{
			System.Collections.Generic.List<string> errorList = new System.Collections.Generic.List<string>();
			foreach (Domain.Engine.Error error in errors)
			{
				switch (error.Type)
				{
					case Domain.Engine.ErrorType.MissingSensorsForTimeAverage:
						errorList.Add(string.Format(Resources.CustomSensors.MissingSensorsForTimeAverage, error.Args));
						break;
					case Domain.Engine.ErrorType.MissingSensorsForOffset:
						errorList.Add(string.Format(Resources.CustomSensors.MissingSensorsForOffset, error.Args));
						break;
					case Domain.Engine.ErrorType.MissingSensorsForMix:
						errorList.Add(string.Format(Resources.CustomSensors.MissingSensorsForMix, error.Args));
						break;
					case Domain.Engine.ErrorType.FileToSensorFileNotExists:
						errorList.Add(string.Format(Resources.CustomSensors.FileSensorNotExists, error.Args));
						break;
					case Domain.Engine.ErrorType.CustomSensorDuplicateIdentifiers:
						// Duplicate identifiers are joined into one comma-separated argument
						// instead of being spread over format placeholders.
						errorList.Add(string.Format(Resources.CustomSensors.DuplicateIdentifiers, TextFormatter.Join(", ", error.Args)));
						break;

					case Domain.Engine.ErrorType.MissingSensorForFanCurveLinear:
						// Combine puts the curve type name first, so {0} is the type and the
						// error's args follow; args ["CPU"] become [Linear, "CPU"].
						errorList.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Linear, error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingSensorForFanCurveGraph:
						errorList.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Graph, error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingSensorForFanCurveTrigger:
						errorList.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Trigger, error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingSensorForFanCurveAuto:
						errorList.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Auto, error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingSensorForFanCurveSync:
						errorList.Add(string.Format(Resources.FanCurves.TypeFanCurveMissingSensor, Combine(Resources.FanCurves.Sync, error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingSensorsForFanCurveMix:
						errorList.Add(string.Format(Resources.FanCurves.MixFanCurveRestoreError, error.Args));
						break;
					case Domain.Engine.ErrorType.FanCurveDuplicateIdentifiers:
						errorList.Add(string.Format(Resources.FanCurves.DuplicateIdentifiers, TextFormatter.Join(", ", error.Args)));
						break;
					case Domain.Engine.ErrorType.MissingTemperatureSensor:
						// The appended suffix takes the first two args as {0} - {1}.
						errorList.Add(string.Format(ConfigDialogs.MissingTemperatureSensor + ": {0} - {1}", error.Args));
						break;
					case Domain.Engine.ErrorType.MissingControlSensor:
						errorList.Add(string.Format(ConfigDialogs.MissingControlSensor + ": {0} - {1}", error.Args));
						break;
					case Domain.Engine.ErrorType.MissingSpeedSensor:
						errorList.Add(string.Format(ConfigDialogs.MissingSpeedSensor + ": {0} - {1}", error.Args));
						break;
					case Domain.Engine.ErrorType.MissingFanCurve:
						errorList.Add(string.Format(ConfigDialogs.MissingFanCurve + ": {0} - {1}", error.Args));
						break;
				}
			}

			// The previous config error dialog is cancelled even when the new list is empty, so a
			// clean reload clears stale errors.
			_restoreFanControlConfigErrorTokenSource?.Cancel();
			_restoreFanControlConfigErrorTokenSource?.Dispose();
			_restoreFanControlConfigErrorTokenSource = null;
			if (errorList.Count > 0)
			{
				// We found some errors in the config, show them in a message box
				_restoreFanControlConfigErrorTokenSource = new CancellationTokenSource();
				ShowErrors(errorList, _restoreFanControlConfigErrorTokenSource.Token);
			}
		}

		/// <summary>
		/// Returns a new array one longer than args with arg1 at index 0 and args copied after it;
		/// ("Graph", [a, b]) gives ["Graph", a, b].
		/// </summary>
		private static object[] Combine(string arg1, object[] args)
		{
			var intermediate = new object[args.Length + 1];
			intermediate[0] = arg1;
			Array.Copy(args, 0, intermediate, 1, args.Length);
			return intermediate;
		}

		#endregion Domains

		#region ViewModels

		/// <summary>
		/// Reads straight through to the clock; ApplicationClock_EnabledChanged raises the change
		/// notification for it.
		/// </summary>
		public bool ApplicationClockEnabled => _applicationClock.Enabled;
		public WindowSettingsViewModel WindowSettings { get; }
		public SensorSettingsViewModel SensorSettings { get; }
		public TabPage SelectedTab
		{
			get => _selectedTab;
			// DonationMessage and ChangeTab switch tabs through this setter.
			set => SetProperty(ref _selectedTab, value);
		}
		public ISnackbarMessageQueue MessageQueue { get; }
		#endregion ViewModels

		#region Commands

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
		public ICommand ShowCurvesHelpDialogCommand { get; }
		public ICommand ShowSensorsHelpDialogCommand { get; }
		public ICommand ImportConfigDialogCommand { get; }

		#endregion Commands

		#region Properties

		public int VersionNumber { get; }
		public string DotnetVersion { get; }
		public ObservableCollection<ChoiceViewModel> AvailableFanCurves { get; }
		public ObservableCollection<ChoiceViewModel> AvailableCustomSensors { get; }
		public ExtendedObservableCollection<FanSensorViewModel> FanSensors { get; }
		public ObservableCollection<ISensorSourceViewModel> TempSensors { get; }
		public ExtendedObservableCollection<ControlViewModel> Controls { get; }
		public ExtendedObservableCollection<IFanCurveViewModel> FanCurves { get; }
		public ExtendedObservableCollection<ISensorSourceViewModel> CustomSensors { get; }
		public IDropTarget DropHandler { get; }

		#endregion Properties

		#region Functions

		/// <summary>
		/// Error dialogs are cancelled first, then synchronizers are disposed before the view
		/// models they produced are disposed and the collections cleared.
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
			foreach (FanSensorViewModel fanSensor in FanSensors)
			{
				fanSensor.Dispose();
			}
			// Only entries that implement IDisposable are disposed in the temperature, curve and
			// custom-sensor collections.
			foreach (IDisposable sensor in TempSensors.OfType<IDisposable>())
			{
				sensor.Dispose();
			}
			foreach (ControlViewModel control in Controls)
			{
				control.Dispose();
			}
			foreach (IDisposable curve in FanCurves.OfType<IDisposable>())
			{
				curve.Dispose();
			}
			foreach (IDisposable sensor in CustomSensors.OfType<IDisposable>())
			{
				sensor.Dispose();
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
			// Nulling it lets a later LoadConfiguration subscribe again.
			_stateDisposable?.Dispose();
			_stateDisposable = null;
			// The logger handler is removed last, after the window settings and state
			// subscriptions.
			_logger.OnLog -= Logger_OnLog;
		}

		/// <summary>
		/// Ordinal, case-sensitive comparison; true when no curve has the name, including when
		/// there are no curves.
		/// </summary>
		public bool ValidateFanCurveNameAvailable(string name)
		{
			return FanCurves.All(fc => fc.Name != name);
		}

		public bool ValidateFanCurveNameAvailableAndNotify(string name)
		{
			var valid = ValidateFanCurveNameAvailable(name);
			if (!valid)
			{
				string message = string.Format(Resources.FanCurves.NameAlreadyTaken, name);
				// True marks the message as never a duplicate, so each repeated attempt with the
				// same taken name shows it again.
				MessageQueue.Enqueue(message, true);
			}

			return valid;
		}

		public bool ValidateCustomSensorName(string name)
		{
			// Same ordinal comparison as for fan curves, over CustomSensors.
			return CustomSensors.All(cs => cs.Name != name);
		}

		public bool ValidateCustomSensorNameAndNotify(string name)
		{
			var valid = ValidateCustomSensorName(name);
			if (!valid)
			{
				string message = string.Format(Resources.CustomSensors.NameAlreadyTaken, name);
				MessageQueue.Enqueue(message, true);
			}

			return valid;
		}

		/// <summary>
		/// Only asks the engine to remove the curve; FanCurves is not changed here.
		/// </summary>
		public void DeleteFanCurve(IFanCurveViewModel fanCurve)
		{
			_engine.RemoveFanCurve(fanCurve);
		}

		public void DeleteCustomSensor(ISensorId _id)
		{
			_engine.RemoveCustomSensor(_id);
		}

		/// <summary>
		/// Re-evaluates whether the error log command can run, on the dispatcher through
		/// _context.Invoke.
		/// </summary>
		private void Logger_OnLog(string _)
		{
			_context.Invoke(() => OpenErrorLogCommand.RaiseCanExecuteChanged());
		}

		/// <summary>
		/// Returns NoChange without prompting when nothing changed. Changes the state reports as
		/// saveable are saved silently; otherwise the window is shown and the user picks Save,
		/// Discard or Cancel.
		/// </summary>
		public async Task<SaveResult> AskForSaveIfChanged(bool reloadOnDiscard)
		{
			if (_state.HasChanged(out bool saveable))
			{
				if (saveable)
				{
					//Auto save
					SaveConfigCommand.Execute();
					return SaveResult.Saved;
				}

				_mainWindowService.ShowMainWindow();
				MessageViewModel askForSaveViewModel = new MessageViewModel(_context, _dialogService)
				{
					Title = Common.Warning,
					Icon = PackIconKind.WarningOutline,
					Text = ConfigDialogs.ConfigChangedQuestion,
					OkText = Common.Save,
					CancelText = Common.Cancel,
					OptionalText = Common.Discard
				};
				await _dialogService.ShowDialog<MessageDialog>(askForSaveViewModel);
				if (askForSaveViewModel.OkPressed)
				{
					SaveConfigCommand.Execute();
					return SaveResult.Saved;
				}

				if (askForSaveViewModel.OptionalPressed)
				{
					if (reloadOnDiscard)
					{
						// Discarding reloads the saved config only when asked; ExitUI passes false
						// because it is leaving anyway.
						_context.Invoke(_state.Reload);
					}
					return SaveResult.Discarded;
				}

				return SaveResult.Cancel;
			}
			return SaveResult.NoChange;
		}

		/// <summary>
		/// Appends source as an escaped src query parameter when it is not blank; if building it
		/// throws, the base address is opened instead.
		/// </summary>
		private void OpenDonationUrl(string source = null)
		{
			string url = "https://www.donate-app.example/donation";
			try
			{
				if (!string.IsNullOrWhiteSpace(source))
				{
					// Append tracking param with URL-escaped value
					string escaped = Uri.EscapeDataString(source);
					url = url + "?src=" + escaped;
				}
			}
			catch
			{
				// Fallback to base URL if anything goes wrong
				url = "https://www.donate-app.example/donation";
			}

			_context.OpenURL(url);
		}

		private void OpenGitHubSponsor()
		{
			_context.OpenURL("https://github.com/sponsors/example-author");
		}

		private void OpenEULA()
		{
			_context.OpenFile(@".\Resources\EULA-Licenses.txt");
		}


		/// <summary>
		/// Passes only the TemperatureSensorViewModel entries of TempSensors, leaving out other
		/// sensor source types.
		/// </summary>
		private async Task RunAssistedSetup()
		{
			AssistedSetup setup = new AssistedSetup(_dialogService, _state, _computerAccessLayer,
				_context, _logger, _pluginService, Controls, FanSensors, TempSensors.OfType<TemperatureSensorViewModel>(), WindowSettings);
			await setup.Run();
		}

		private void OpenURLDelegate(string url)
		{
			_context.OpenURL(url);
		}

		#region Config

		/// <summary>
		/// Snapshot of window settings written under SAVE_KEY; each tray icon serializes itself
		/// into the array.
		/// </summary>
		private SerializableMainWindow SerializeConfig()
		{
			return new SerializableMainWindow
			{
				HorizontalUIOrientation = WindowSettings.HorizontalUIOrientation,
				TrayIcons = WindowSettings.TrayIcons.Select(x => x.Serialize()).ToArray(),
				ShowHiddenCards = WindowSettings.ShowHiddenCards,
				HideCalibration = WindowSettings.HideCalibration,
				SelectedTheme = WindowSettings.SelectedBaseTheme,
				SyncThemeWithWindows = WindowSettings.SyncThemeWithWindows,
				PrimaryColor = WindowSettings.PrimaryColor,
				SecondaryColor = WindowSettings.SecondaryColor,
				SyncTrayIconColorWithWindows = WindowSettings.SyncTrayIconColorWithWindows,
				TrayIconColor = WindowSettings.SelectedTrayIconColor,
				Fahrenheit = WindowSettings.Fahrenheit
			};
		}

		/// <summary>
		/// Runs on the dispatcher. Errors returned by WindowSettings.Restore show in a cancellable
		/// dialog that replaces any previous one; an exception is logged and reported through
		/// InvokeAsync, so this call does not wait for that dialog.
		/// </summary>
		private void RestoreConfig(SerializableMainWindow state)
		{
			_context.Invoke(() =>
			{
				try
				{
					System.Collections.Generic.List<string> errors = WindowSettings.Restore(state);

					_restoreMainWindowConfigErrrorTokenSource?.Cancel();
					_restoreMainWindowConfigErrrorTokenSource?.Dispose();
					_restoreMainWindowConfigErrrorTokenSource = null;

					if (errors.Count > 0)
					{
						_restoreMainWindowConfigErrrorTokenSource = new CancellationTokenSource();
						ShowErrors(errors, _restoreMainWindowConfigErrrorTokenSource.Token);
					}
				}
				catch (Exception error)
				{
					_logger.Log(error, nameof(RestoreConfig));
					_context.InvokeAsync(async () =>
					{
						await ShowError(ConfigDialogs.CouldNotLoadConfiguration);
					});
				}
			});
		}

		private void ShowErrors(System.Collections.Generic.List<string> errors, CancellationToken token)
		{
			// The message is a heading, a bullet list of errors and, when startup windows is on, a
			// hint about increasing the delay; otherwise the last paragraph is empty.
			string message = TextFormatter.Paragraphs(ConfigDialogs.ConfigRestoreError, TextFormatter.BulletPoints(errors.ToArray()),
				WindowSettings.StartupWindows ? ConfigDialogs.RestoreErrorIncreaseDelay : string.Empty);

			MessageViewModel viewModel = MessageViewModel.Error(_context, _dialogService, message);
			viewModel.OkText = Common.Refresh;
			viewModel.CancelVisible = true;
			// The dialog is not awaited; its continuation runs RefreshCommand on the dispatcher
			// when OK, relabelled Refresh, was pressed.
			_dialogService.ShowDialog<MessageDialog>(viewModel, token).ContinueWith(
				_ =>
				{
					if (viewModel.OkPressed)
					{
						_context.BeginInvoke(() => RefreshCommand.Execute(null));
					}
				});

			if (_internalRefreshing)
			{
				_mainWindowService.ShowMainWindow();
			}
		}

		private async Task ShowError(string text)
		{
			_mainWindowService.ShowMainWindow();
			await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_context, _dialogService, text));
		}

		/// <summary>
		/// Version 200 and file "a.json" give "Fan Control V200 (a.json)"; a null name leaves just
		/// the version.
		/// </summary>
		private void SetWindowTitle(string fileName)
		{
			string title = $"Fan Control V{VersionNumber}";
			if (fileName != null)
			{
				title += $" ({fileName})";
			}
			WindowSettings.Title = title;
		}

		public void ChangeTab(TabPage tabPage)
		{
			SelectedTab = tabPage;
		}

		#endregion Config

		#endregion Functions

		#region Events

		#region Domain Events

		/// <summary>
		/// Shows a progress dialog for a refresh raised by the access layer. Cancelling the
		/// dialog's token invokes the supplied cancel action, and the supplied task is what the
		/// dialog follows; the handler itself does not wait.
		/// </summary>
		private void ComputerAccessLayer_InternalRefresh((string message, Task task, Action cancel) args)
		{
			_ = _dialogService.ProgressDialog(new DialogTaskDelegate((pd, t) =>
			{
				t.Register(args.cancel);

				pd.Title = Common.Refreshing;
				pd.Text = string.Format(Resources.Dialogs.RefreshRequested, args.message);
				return args.task;
			}));
		}

		/// <summary>
		/// Updates the title on the dispatcher and announces the load only when the main window is
		/// visible; the message reads the state's current name, not the event argument.
		/// </summary>
		private void State_CurrentConfigFileNameChanged(string newFileName)
		{
			_context.Invoke(() =>
			{
				SetWindowTitle(newFileName);
				if (_mainWindowService.MainWindowIsVisible)
				{
					MessageQueue.Enqueue(ConfigDialogs.ConfigurationLoaded + ": " + _state.CurrentConfigFileName, false);
				}
			});
		}

		#endregion Domain Events

		#region ViewModel Events

		/// <summary>
		/// Lets bindings to ApplicationClockEnabled pick up the clock's new value.
		/// </summary>
		private void ApplicationClock_EnabledChanged()
		{
			RaisePropertyChanged(nameof(ApplicationClockEnabled));
		}
		#endregion ViewModel Events
		#endregion Events
	}
}

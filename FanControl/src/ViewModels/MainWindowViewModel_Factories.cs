/*
 * Builds the main window view model: it stores the injected services, creates the bound
 * collections, and links each collection to the matching engine collection through a synchronizer
 * that turns domain objects into view models. Fan curve and custom sensor view models come from
 * dedicated factories. Control, temperature and fan speed view models are built inline. The
 * temperature synchronizer merges hardware temperatures with the custom sensors into TempSensors.
 * The user commands are then bound to the shared state, dialog service and message queue.
 */
using MaterialDesignThemes.Wpf;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Service;
using FanControl.MVVM;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Commands;
using System;
using System.Linq;
using System.Reflection;

namespace FanControl.ViewModels
{
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// The collections, factories and synchronizers are built in dependency order. Event
        /// handlers are attached last, so no handler runs on a partly built instance.
        /// </summary>
        public MainWindowViewModel(IFanControlEngine fanControl, IApplicationContext context, IMainWindowService mainWindowService, ILogger logger, IComputerAccessLayer computerAccessLayer, IApplicationState state, IPluginService pluginService, IApplicationClock applicationClock, IFanCurveFactory fanCurveFactory, ICustomSensorFactory customSensorFactory, IIsButtonHidden isButtonHidden, IDialogService dialogService, IWindowsSettings windowSettings, ITrayIcon trayIcon, IUpdaterService updaterService) : base(context)
        {
            // Read from the entry assembly's AssemblyMetadataAttribute.
            DotnetVersion = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyMetadataAttribute>().Value;

            // One choice per enum value, so a new FanCurveType or CustomSensorType appears here
            // without further changes.
            AvailableFanCurves = new System.Collections.ObjectModel.ObservableCollection<ChoiceViewModel>(((FanCurveType[])Enum.GetValues(typeof(FanCurveType))).Select(t => ChoiceViewModel.FanCurveChoice(context, t, fanControl)));
            AvailableCustomSensors = new System.Collections.ObjectModel.ObservableCollection<ChoiceViewModel>(((CustomSensorType[])Enum.GetValues(typeof(CustomSensorType))).Select(t => ChoiceViewModel.CustomSensorChoice(context, t, fanControl)));

            // These fields are assigned before anything below uses them, because the synchronizer
            // lambdas and several commands read _context, _state, _dialogService, _logger and
            // _applicationClock through the fields, not through the parameters.
            _logger = logger;
            _computerAccessLayer = computerAccessLayer;
            _engine = fanControl;
            _context = context;
            _mainWindowService = mainWindowService;
            _windowSettings = windowSettings;
            _state = state;
            _pluginService = pluginService;
            _applicationClock = applicationClock;
            _dialogService = dialogService;
            // The queue comes from the windows settings service and is handed to WindowSettings,
            // SensorSettings and the commands, so all of them post to one queue.
            MessageQueue = windowSettings.MessageQueue;

            // Created before WindowSettings, which gets a deferred OfType view of it and so sees
            // sensors added later.
            TempSensors = new System.Collections.ObjectModel.ObservableCollection<ISensorSourceViewModel>();

            // Only the major component of the entry assembly version is kept.
            VersionNumber = Assembly.GetEntryAssembly().GetName().Version.Major;
            // WindowSettings gets this view model and the same settings service, and it must exist
            // before the temperature lambda below reads its TemperatureUnitProvider.
            WindowSettings = new WindowSettingsViewModel(context, _dialogService, isButtonHidden, windowSettings, MessageQueue, this, _state, TempSensors.OfType<TemperatureSensorViewModel>());
            // The tray icons show the title from the start, so it is set before they get their data context.
            SetWindowTitle(_state.CurrentConfigFileName);
            // The tray icon binds to WindowSettings, not to this view model.
            trayIcon.SetDataContext(WindowSettings);
            // Unlike WindowSettings, SensorSettings receives the whole TempSensors collection,
            // custom sensors included.
            SensorSettings = new SensorSettingsViewModel(_dialogService, context, _computerAccessLayer, _state, TempSensors, _pluginService, MessageQueue);

            // Both factories get the same services plus this view model; the synchronizers below
            // call them for each new domain curve or sensor.
            _fanCurveViewModelFactory = new FanCurveViewModelFactory(context, windowSettings, _state, _applicationClock, this, _dialogService, _logger, fanCurveFactory);
            _customSensorViewModelFactory = new CustomSensorViewModelFactory(context, windowSettings, _state, _applicationClock, this, _dialogService, _logger, customSensorFactory);

            // These collections must exist before the synchronizers, which receive them as their
            // target collections.
            FanSensors = new System.Collections.ObjectModel.ObservableCollection<FanSensorViewModel>();
            Controls = new Views.Utilities.ExtendedObservableCollection<ControlViewModel>();
            FanCurves = new Views.Utilities.ExtendedObservableCollection<IFanCurveViewModel>();
            CustomSensors = new Views.Utilities.ExtendedObservableCollection<ISensorSourceViewModel>();

            // The synchronizers match domain objects to view models by id and keep the bound
            // collections in step with the engine.
            _fanCurveSynchronizer = new CollectionSynchronizer<IConfiguredFanCurve<IFanCurveConfig>, IFanCurveViewModel>(fanControl.FanCurves, FanCurves, (domainCurve) =>
            {
                // The lambda reads _fanCurveViewModelFactory when it runs, not when it is created,
                // so assigning the factory above keeps it non-null even if the synchronizer builds
                // view models at once.
                return _fanCurveViewModelFactory.CreateViewModel(domainCurve);
            }, new DomainObjectComparerById<IConfiguredFanCurve<IFanCurveConfig>, IFanCurveId>());

            // This synchronizer fills CustomSensors, which the temperature synchronizer below
            // takes as an input.
            _customSensorSynchronizer = new CollectionSynchronizer<IConfigured<ISensorConfig>, ISensorSourceViewModel>(fanControl.CustomSensors, CustomSensors, (domainSensor) =>
            {
                return _customSensorViewModelFactory.CreateViewModel(domainSensor);
            }, new DomainObjectComparerById<IConfigured<ISensorConfig>, ISensorId>());

            // FanCurves and FanSensors must exist first, because each ControlViewModel is given
            // them as sources to choose from.
            _controlSynchronizer = new CollectionSynchronizer<IConfigurableControl, ControlViewModel>(fanControl.Controls, Controls, (domainControl) =>
            {
                // Each control gets its own ControlUtilities, built over the shared FanSensors and
                // Controls collections, so the helper works on the same instances this view model
                // exposes.
                return new ControlViewModel(domainControl, FanCurves, FanSensors, _applicationClock, new Utilities.ControlUtilities(_context, _state, _dialogService, FanSensors, Controls, _logger), _context);
            }, new DomainObjectComparerById<IConfigurableControl, IControlId>());

            // Besides hardware temperatures, the custom sensors also appear in TempSensors so they
            // can drive curves.
            _temperatureSynchronizer = new TemperatureAndCustomSensorsCollectionSynchronizer<ISensorSourceViewModel>(fanControl.Temperatures, CustomSensors, TempSensors, (domainSensor) =>
            {
                // Every temperature view model shares the unit provider of WindowSettings, so they
                // all show temperatures in the same unit.
                return new TemperatureSensorViewModel(_context, domainSensor, _applicationClock, WindowSettings.TemperatureUnitProvider);
            }, _context);

            // FanSensors is filled here, after the controls were wired up; the control view models
            // hold this same collection instance, so they also see the sensors added now.
            _fanSpeedSynchronizer = new CollectionSynchronizer<IConfigurableSensor<ISensorConfig>, FanSensorViewModel>(fanControl.SpeedSensors, FanSensors, (domainSensor) =>
            {
                return new FanSensorViewModel(_context, domainSensor, _applicationClock);
            }, new DomainObjectComparerById<IConfigurableSensor<ISensorConfig>, ISensorId>());

            // The drop handler gets the engine and the four bound collections.
            DropHandler = new DropHandler(_engine, Controls, FanSensors, FanCurves, CustomSensors);

            CreateNewConfigCommand = new Commands.CreateNewConfigCommand(_state, _dialogService, MessageQueue, context).AsCommand();
            SaveConfigCommand = new SaveCommand(_state, MessageQueue, _dialogService, context).AsCommand();
            SaveConfigAsCommand = new SaveAsCommand(_dialogService, _state, MessageQueue, context).AsCommand();
            // LoadCommand and SaveAndRefreshCommand receive AskForSaveIfChanged as a delegate, so
            // each decides when to call it.
            LoadConfigCommand = new LoadCommand(AskForSaveIfChanged, _state, _dialogService, context).AsCommand();
            ImportConfigDialogCommand = new ImportConfigCommand(_state, _engine, _dialogService, context).AsCommand();
            // RefreshCommand also gets ShowError as a callback instead of using the message queue.
            RefreshCommand = new SaveAndRefreshCommand(AskForSaveIfChanged, _dialogService, _computerAccessLayer, ShowError).AsCommand();
            PairFanCommand = new Commands.PairFanCommand(Controls, FanSensors, _dialogService, _state, _logger, context).AsCommand();
            FanCalibrationCommand = new Commands.FanCalibrationCommand(Controls, ShowError, _dialogService, _state, _logger, context).AsCommand();
            IdentifyCommand = new IdentifyFansCommand(_dialogService, _state, Controls, FanSensors, ShowError, context).AsCommand();
            // AsyncCommand wraps the async methods; the updater service is reached only through
            // the method group below, and no field keeps it.
            AssistedSetupCommand = new AsyncCommand(RunAssistedSetup);
            ExitApplicationCommand = new AsyncCommand(ExitUI);
            CheckForUpdateCommand = new AsyncCommand(updaterService.CheckForUpdateAsync);
            // The command can run only while _logger.HasLog is true.
            OpenErrorLogCommand = new Command(_logger.OpenLog, () => _logger.HasLog);
            // The URL comes in as the command parameter.
            OpenUrlCommand = new Command<string>(OpenURLDelegate);
            OpenDonationUrlCommand = new Command(() => OpenDonationUrl());
            OpenGitHubSponsorCommand = new Command(OpenGitHubSponsor);
            OpenEULACommand = new Command(OpenEULA);
            // The parameter is where the popup comes from (Bootstrap: "periodic_dialog"/"update_dialog"; the menu: empty).
            ShowDonationMessageDialogCommand = new AsyncCommand<string>(DonationMessage);
            // Each run of a help command creates a new HelpDialogs over the context and dialog
            // service.
            ShowControlsHelpDialogCommand = new AsyncCommand(() => new Utilities.HelpDialogs(context, _dialogService).Controls());
            ShowSpeedsHelpDialogCommand = new AsyncCommand(() => new Utilities.HelpDialogs(context, _dialogService).Speeds());
            ShowCurvesHelpDialogCommand = new AsyncCommand(() => new Utilities.HelpDialogs(context, _dialogService).Curves());
            ShowSensorsHelpDialogCommand = new AsyncCommand(() => new Utilities.HelpDialogs(context, _dialogService).CustomSensors());

            // The handlers are instance methods of this class, so these services hold a reference
            // to this view model from here on.
            _computerAccessLayer.InternalRefresh += ComputerAccessLayer_InternalRefresh;
            _state.CurrentConfigFileNameChanged += State_CurrentConfigFileNameChanged;
            _applicationClock.EnabledChanged += ApplicationClock_EnabledChanged;
            _engine.ConfigLoaded += Engine_ConfigLoaded;
            _logger.OnLog += Logger_OnLog;
        }
    }
}

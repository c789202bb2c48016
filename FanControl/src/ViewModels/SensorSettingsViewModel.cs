/*
 * Backs the sensor settings dialog. It holds editable settings for the LibreHardwareMonitor, NvApi
 * wrapper and Adlx wrapper backends, one zero-RPM override flag and an enable switch per loaded
 * plugin. RestoreConfig fills these from saved startup settings, and SerializeSensorSettings turns
 * them back into the saved form. OpenSensorSettingsDialog first snapshots the current values, then
 * shows the dialog and puts the snapshot back if the user cancels. On OK it pushes the values to
 * the access layer. If any setter reports a possible change, it offers to save the fan
 * configuration, asks for confirmation, then saves the sensor section and refreshes the backend
 * under a progress dialog.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using FanControl.Domain;
using FanControl.Models;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Views;
using MaterialDesignThemes.Wpf;
using LibreHardwareMonitor.Hardware;
using FanControl.ViewModels.Utilities;
using SensorSettings = FanControl.Resources.SensorSettings;

namespace FanControl.ViewModels
{
    public partial class SensorSettingsViewModel : ViewModel
    {
        /// <summary>
        /// Partial-config key under which the serialized sensor settings are overwritten and saved
        /// just before a refresh.
        /// </summary>
        public const string SENSOR_KEY = "Sensors";

        private LibreHardwareMonitorSettingsViewModel _libreHardwareMonitorSettings;
        private NvApiWrapperSettingsViewModel _nvApiWrapperSettings;
        private AdlxWrapperSettingsViewModel _adlxWrapperSettings;

        private IDialogService _dialogService;
        private readonly IApplicationContext _applicationContext;
        private IComputerAccessLayer _computerAccessLayer;
        private IApplicationState _state;
        private readonly IPluginService _pluginService;
        private readonly ISnackbarMessageQueue? _snackbarMessageQueue;

        private TemperatureSensorViewModel? _selectedTempSensor;
        private PluginViewModel? _selectedPlugin;
        private readonly CollectionViewSource _collectionViewSource;

        /// <summary>
        /// Starts true until RestoreConfig replaces it. The one flag feeds both the
        /// LibreHardwareMonitor and NvApi settings, while Adlx takes none.
        /// </summary>
        private bool _zeroRPMOverride = true;

        /// <summary>
        /// Empty until RestoreConfig runs, so DisabledPlugins yields nothing and the plugin list is
        /// blank before a config is restored.
        /// </summary>
        private IEnumerable<PluginViewModel> _plugins = Array.Empty<PluginViewModel>();

        public SensorSettingsViewModel
        (
            IDialogService dialogService,
            IApplicationContext applicationContext,
            IComputerAccessLayer computerAccessLayer,
            IApplicationState state,
            IEnumerable<ISensorSource> tempSensors,
            IPluginService pluginService,
            ISnackbarMessageQueue? snackbarMessageQueue = null
        ) : base(applicationContext)
        {
            // Default backend view models exist from construction so the properties are never null
            // before RestoreConfig swaps them out.
            _libreHardwareMonitorSettings = new LibreHardwareMonitorSettingsViewModel(applicationContext);
            _nvApiWrapperSettings = new NvApiWrapperSettingsViewModel(applicationContext);
            _adlxWrapperSettings = new AdlxWrapperSettingsViewModel(applicationContext);

            _dialogService = dialogService;
            _applicationContext = applicationContext;
            _computerAccessLayer = computerAccessLayer;
            _state = state;
            _pluginService = pluginService;
            _collectionViewSource = new();
            _collectionViewSource.Source = tempSensors;
            // Filter is set on the view, so only TemperatureSensorViewModel items from the
            // supplied sources are listed; other ISensorSource kinds stay hidden.
            TempSensors.Filter = obj => obj is TemperatureSensorViewModel;
            _snackbarMessageQueue = snackbarMessageQueue;

            OpenSensorSettingsDialogCommand = new MVVM.AsyncCommand(OpenSensorSettingsDialog);
            // Needs a selected sensor; it sets the nickname back to the sensor's Name.
            ResetNicknameCommand = new MVVM.Command(() => { SelectedTempSensor!.NickName = SelectedTempSensor.Name; });

            CopyReportToClipboardCommand = new MVVM.Command(CopyReportToClipboard);
            InstallPluginCommand = new MVVM.AsyncCommand(InstallPluginDialog);

            // Version of the assembly that defines Computer, read once; the null-forgiving
            // operator assumes that assembly carries a version.
            LHMLibVersion = typeof(Computer).Assembly.GetName().Version!.ToString();
        }

        public string LHMLibVersion { get; }

        private void CopyReportToClipboard()
        {
            // The report text from the access layer goes to the clipboard; the confirmation only
            // shows when a snackbar queue was passed in.
            _applicationContext.SetClipboard(_computerAccessLayer.GetReport());

            _snackbarMessageQueue?.Enqueue(SensorSettings.LHMLogCopied);
        }

        public ICommand CopyReportToClipboardCommand { get; }

        /// <summary>
        /// Same four pieces that OpenSensorSettingsDialog snapshots; ZeroRPMOverride is written
        /// into both the LHM and NvApi sections.
        /// </summary>
        public SerializableStartupSettings SerializeSensorSettings() =>
            new()
            {
                LibreHardwareMonitorSettings = LibreHardwareMonitorSettings.ToSettings(ZeroRPMOverride),
                AdlxWrapperSettings = AdlxWrapperSettings.ToSettings(),
                NvAPIWrapperSettings = NvApiWrapperSettings.ToSettings(ZeroRPMOverride),
                DisabledPlugins = DisabledPlugins.ToArray()
            };

        public LibreHardwareMonitorSettingsViewModel LibreHardwareMonitorSettings
        {
            get => _libreHardwareMonitorSettings;
            set => SetProperty(ref _libreHardwareMonitorSettings, value);
        }

        public NvApiWrapperSettingsViewModel NvApiWrapperSettings
        {
            get => _nvApiWrapperSettings;
            set => SetProperty(ref _nvApiWrapperSettings, value);
        }

        public AdlxWrapperSettingsViewModel AdlxWrapperSettings
        {
            get => _adlxWrapperSettings;
            set => SetProperty(ref _adlxWrapperSettings, value);
        }

        public bool ZeroRPMOverride
        {
            get => _zeroRPMOverride;
            set => SetProperty(ref _zeroRPMOverride, value);
        }

        public PluginViewModel? SelectedPlugin
        {
            get => _selectedPlugin;
            set => SetProperty(ref _selectedPlugin, value);
        }

        public IEnumerable<PluginViewModel> Plugins
        {
            get => _plugins;
            private set => SetProperty(ref _plugins, value);
        }

        /// <summary>
        /// Recomputed on every read from the current IsEnabled flags, so dialog toggles show up at
        /// once; yields plugin names, the key used when saving and restoring.
        /// </summary>
        public IEnumerable<string> DisabledPlugins => Plugins.Where(x => !x.IsEnabled).Select(x => x.Name);

        public ICommand InstallPluginCommand { get; }
        public ICommand OpenSensorSettingsDialogCommand { get; }

        public ICommand ResetNicknameCommand { get; }

        public TemperatureSensorViewModel? SelectedTempSensor
        {
            get => _selectedTempSensor;
            set => SetProperty(ref _selectedTempSensor, value);
        }

        public ICollectionView TempSensors => _collectionViewSource.View;

        /// <summary>
        /// Three paragraphs: parts 1–2 joined by newlines, parts 3–5 joined by newlines, and part 6
        /// on its own.
        /// </summary>
        public string ZeroRPMOverrideHelpToolTip
            => TextFormatter.Paragraphs(TextFormatter.Join(Environment.NewLine, SensorSettings.ZeroRPMOverrideHelpPart1, SensorSettings.ZeroRPMOverrideHelpPart2), TextFormatter.Join(Environment.NewLine, SensorSettings.ZeroRPMOverrideHelpPart3, SensorSettings.ZeroRPMOverrideHelpPart4, SensorSettings.ZeroRPMOverrideHelpPart5), SensorSettings.ZeroRPMOverrideHelpPart6);

        public void RestoreConfig(SerializableStartupSettings state)
        {
            LibreHardwareMonitorSettings = new(_applicationContext, state.LibreHardwareMonitorSettings);
            NvApiWrapperSettings = new(_applicationContext, state.NvAPIWrapperSettings);
            AdlxWrapperSettings = new(_applicationContext, state.AdlxWrapperSettings);

            // One flag stands for both backends, so it is on if either saved copy was on. Example:
            // NvApi false and LHM true gives true.
            ZeroRPMOverride = state.NvAPIWrapperSettings.ZeroRPMOverride || state.LibreHardwareMonitorSettings.ZeroRPMOverride;
            // A plugin is enabled unless its exact name appears in the saved DisabledPlugins list,
            // so a renamed plugin comes back enabled.
            IEnumerable<PluginViewModel> plugins = _computerAccessLayer.LoadedPlugins.Select(plugin => new PluginViewModel(plugin.PluginName, plugin.SensorProvider, !state.DisabledPlugins.Contains(plugin.PluginName), _applicationContext));
            Plugins = new ObservableCollection<PluginViewModel>(plugins);
            // Falls to null when no plugins are loaded.
            SelectedPlugin = Plugins.FirstOrDefault();
        }

        /// <summary>
        /// Shows a progress dialog titled Refreshing, waits one second, then runs Refresh on the
        /// thread pool; the token can cancel both the wait and the start of the task. Unlike the
        /// dialog path, it saves no settings first.
        /// </summary>
        private async Task RefreshWithProgressDialog()
        {
            await _dialogService.ProgressDialog<IResult<InitializationResult>>(async (progress, token) =>
            {
                progress.Title = Common.Refreshing;
                await Task.Delay(TimeSpan.FromSeconds(1), token);
                return await Task.Run(_computerAccessLayer.Refresh, token);
            });
        }

        /// <summary>
        /// Returns false when either dialog is cancelled, after rolling settings back. Returns true
        /// when OK changed nothing or after the refresh has run.
        /// </summary>
        public async Task<bool> OpenSensorSettingsDialog()
        {
            // Save current settings, in case we need to reset them
            SerializableLibreHardwareMonitorSettings lhmSettings = LibreHardwareMonitorSettings.ToSettings(ZeroRPMOverride);
            SerializableNvApiWrapperSettings nvSettings = NvApiWrapperSettings.ToSettings(ZeroRPMOverride);
            SerializableAdlxWrapperSettings adlxSettings = AdlxWrapperSettings.ToSettings();
            string[] disabledPlugins = DisabledPlugins.ToArray();
            bool zeroRPMOverride = ZeroRPMOverride;

            // A static local function, so the instance is passed in explicitly. After rebuilding
            // the view models from the snapshot, it also pushes the restored values to the access
            // layer. This undoes values already applied when the user backs out at the second,
            // yes/no prompt.
            static void ResetSettings(SensorSettingsViewModel settings, SerializableLibreHardwareMonitorSettings lhmSettings, SerializableNvApiWrapperSettings nvSettings, SerializableAdlxWrapperSettings adlxSettings, string[] disabledPlugins, bool zeroRPMOverride)
            {
                settings.LibreHardwareMonitorSettings = new LibreHardwareMonitorSettingsViewModel(settings._applicationContext, lhmSettings);
                settings.NvApiWrapperSettings = new NvApiWrapperSettingsViewModel(settings._applicationContext, nvSettings);
                settings.AdlxWrapperSettings = new AdlxWrapperSettingsViewModel(settings._applicationContext, adlxSettings);
                settings.ZeroRPMOverride = zeroRPMOverride;

                foreach (PluginViewModel plugin in settings.Plugins)
                {
                    // Plugin entries are flipped in place rather than rebuilt, so the existing
                    // instances and SelectedPlugin survive a cancel.
                    plugin.IsEnabled = !disabledPlugins.Contains(plugin.Name);
                }

                // Reset settings in setting manager
                settings._computerAccessLayer.SetLHMSettings(settings.LibreHardwareMonitorSettings.ToSettings(settings.ZeroRPMOverride));
                settings._computerAccessLayer.SetNvAPIWrapperSettings(settings.NvApiWrapperSettings.ToSettings(settings.ZeroRPMOverride));
                settings._computerAccessLayer.SetAdlxWrapperSettings(settings.AdlxWrapperSettings.ToSettings());
                settings._computerAccessLayer.SetDisabledPlugins(settings.DisabledPlugins.ToArray());
            }

            MessageViewModel vm = new(_applicationContext, _dialogService)
            {
                Title = SensorSettings.SensorSettingsText,
                CancelVisible = true,
                Alignment = System.Windows.TextAlignment.Center,
                Icon = PackIconKind.Gear
            };

            // The inner view is bound to this instance, so edits land directly in its properties;
            // the outer dialog is bound to vm only for title, icon and buttons.
            MessageDialog dialog = new(new Views.SensorSettings { DataContext = this }) { DataContext = vm };

            await _dialogService.ShowDialog(dialog);

            if (!vm.OkPressed)
            {
                ResetSettings(this, lhmSettings, nvSettings, adlxSettings, disabledPlugins, zeroRPMOverride);
                return false;
            }

            // Each setter reports whether it might have changed anything. Compound OR, rather than
            // short-circuit, makes all four setters run even after one returns true.
            bool mightHaveChanged = false;
            mightHaveChanged |= _computerAccessLayer.SetLHMSettings(LibreHardwareMonitorSettings.ToSettings(ZeroRPMOverride));
            mightHaveChanged |= _computerAccessLayer.SetNvAPIWrapperSettings(NvApiWrapperSettings.ToSettings(ZeroRPMOverride));
            mightHaveChanged |= _computerAccessLayer.SetAdlxWrapperSettings(AdlxWrapperSettings.ToSettings());
            mightHaveChanged |= _computerAccessLayer.SetDisabledPlugins(DisabledPlugins.ToArray());

            if (!mightHaveChanged)
                return true;

            // Ask if user wants to save fan settings before refreshing
            await AskForSaveFanControlEngine();

            // The warning says the application will refresh, missing sensors will be reported, and
            // asks whether to continue.
            string message = TextFormatter.Paragraphs(SensorSettings.ApplicationWillRefresh, SensorSettings.MissingSensorWillThrow, SensorSettings.WantToContinue);
            MessageViewModel viewModel = new(_applicationContext, _dialogService)
            {
                Title = Common.Warning,
                Text = message,
                CancelVisible = true,
                CancelText = Common.No,
                OkText = Common.Yes,
                Icon = PackIconKind.Warning
            };

            await _dialogService.ShowDialog<MessageDialog>(viewModel);

            // No here rolls back both this view model and the access layer, and no refresh runs.
            if (!viewModel.OkPressed)
            {
                ResetSettings(this, lhmSettings, nvSettings, adlxSettings, disabledPlugins, zeroRPMOverride);
                return false;
            }

            await _dialogService.ProgressDialog<IResult<InitializationResult>>(async (progress, token) =>
            {
                progress.Title = Common.Refreshing;
                await Task.Delay(TimeSpan.FromSeconds(1), token);

                // Overwrite changed sensor settings so that, if we refresh, it'll use the correct settings for the refreshed backend
                _state.OverrideAndSavePartialConfig(SENSOR_KEY, SerializeSensorSettings());
                // The cache is written as well before the refresh is started on the thread pool.
                _state.SaveCache();
                return await Task.Run(_computerAccessLayer.Refresh, token);
            });
            // The IResult from the progress dialog is not examined, so true only means the
            // settings were applied and a refresh was run.
            return true;
        }

        private async Task AskForSaveFanControlEngine()
        {
            bool isNew;
            // Nothing is asked when HasChanged returns false. A configuration whose file does not
            // exist yet (isNew) is saved without a prompt. The prompt only appears when an existing
            // file differs.
            if (_state.HasChanged("FanControl", out isNew))
            {
                if (isNew)
                {
                    _state.SavePartialConfig("FanControl");
                    return;
                }

                MessageViewModel viewModel = new(_applicationContext, _dialogService)
                {
                    Title = Common.Warning,
                    Icon = PackIconKind.Warning,
                    Text = SensorSettings.BeforeRefreshingConfigurationChanged,
                    CancelVisible = true,
                    OkText = Common.Yes,
                    CancelText = Common.No
                };

                await _dialogService.ShowDialog<MessageDialog>(viewModel);
                // Answering No leaves the changed fan configuration unsaved, and the caller still
                // goes on to the refresh warning.
                if (viewModel.OkPressed)
                    _state.SavePartialConfig("FanControl");
            }
        }

        /// <summary>
        /// One loaded plugin: its name, an enable switch bound in the dialog, and the sensors its
        /// provider listed at construction.
        /// </summary>
        public class PluginViewModel : ViewModel
        {
            private bool _isEnabled;

            public PluginViewModel(string name, ISensorProvider sensorProvider, bool isEnabled, IDispatcher dispatcher) : base(dispatcher)
            {
                Name = name;
                _isEnabled = isEnabled;
                // ToArray takes the provider's sensors once; sensors it lists later do not appear
                // in this entry.
                Sensors = sensorProvider.AllSensors.Select(x => new PluginSensorViewModel(x, dispatcher)).ToArray();
            }

            public string Name { get; }

            public bool IsEnabled
            {
                get => _isEnabled;
                set => SetProperty(ref _isEnabled, value);
            }

            public IEnumerable<PluginSensorViewModel> Sensors { get; }
        }

        /// <summary>
        /// Display row for one plugin sensor: its name and an icon picked from its backend type,
        /// both fixed at construction.
        /// </summary>
        public class PluginSensorViewModel : ViewModel
        {
            public PluginSensorViewModel(ISensorSource sensor, IDispatcher dispatcher) : base(dispatcher)
            {
                Type = GetIcon(sensor.Type);
                Name = sensor.Name;
            }

            public string Name { get; }

            public PackIconKind Type { get; }

            /// <summary>
            /// RPM, Temperature and Control each get their own icon; any other type value falls
            /// back to a question mark.
            /// </summary>
            private static PackIconKind GetIcon(BackendSensorType type) => type switch
            {
                BackendSensorType.RPM => PackIconKind.FanSpeed1,
                BackendSensorType.Temperature => PackIconKind.Thermometer,
                BackendSensorType.Control => PackIconKind.SlidersHorizontal,
                _ => PackIconKind.QuestionMark
            };
        }
    }
}

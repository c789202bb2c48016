/*
 * Runs a guided setup as a chain of dialogs: an intro prompt, a settings page, fan naming, sensor
 * settings, automatic pairing and calibration in a progress dialog, and a final step that gets the
 * names and settings. Each stage returns early if the user cancels or the stage fails, so later
 * stages never start on partial input. Only the two progress-dialog stages show an error message
 * when they fail. Application state is held during naming and during the automatic tests, and the
 * tests write pairing, visibility and calibration straight onto the shared control view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FanControl.Domain;

using FanControl.Models;
using FanControl.MVVM;
using FanControl.Serializable;
using FanControl.Views;
using MaterialDesignThemes.Wpf;


namespace FanControl.ViewModels.Utilities
{
    public class AssistedSetup
    {
        private readonly IDialogService _dialogService;
        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly IApplicationContext _applicationContext;
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly IApplicationState _state;

        /// <summary>
        /// Shared view model collections; RunAutomaticTests changes the controls in place, so the
        /// rest of the app sees the new pairings and calibrations.
        /// </summary>
        private readonly IEnumerable<ControlViewModel> _controls;
        private readonly IEnumerable<FanSensorViewModel> _rpms;
        private readonly IEnumerable<TemperatureSensorViewModel> _temps;
        private readonly IWindowConfig _windowConfig;

        public AssistedSetup(
            IDialogService dialogService,
            IApplicationState applicationState,
            IComputerAccessLayer computerAccessLayer,
            IApplicationContext applicationContext,
            ILogger logger,
            IPluginService pluginService,
            IEnumerable<ControlViewModel> controls,
            IEnumerable<FanSensorViewModel> rpms,
            IEnumerable<TemperatureSensorViewModel> temps,
            IWindowConfig windowConfig)
        {
            _dialogService = dialogService;
            _state = applicationState;
            _computerAccessLayer = computerAccessLayer;
            _applicationContext = applicationContext;
            _logger = logger;
            _pluginService = pluginService;
            _controls = controls;
            _rpms = rpms;
            _temps = temps;
            _windowConfig = windowConfig;
        }

        /// <summary>
        /// Each await waits for a dialog to close before the next stage starts, so the stages
        /// always run in this order.
        /// </summary>
        public async Task Run()
        {
            var message = new MessageViewModel(_applicationContext, _dialogService)
            {
                Icon = PackIconKind.OnlineInstance,
                Title = Resources.AssistedSetup.AssistedSetupTitle,
                OkText = Resources.Common.Next,
                CancelText = Resources.Common.NotNow,
                CancelVisible = true,
                OkVisible = true,
                Alignment = System.Windows.TextAlignment.Center,
                Text = Resources.AssistedSetup.AssistedSetupDescription
            };
            await _dialogService.ShowDialog<MessageDialog>(message);

            // Choosing "Not now" ends the wizard before anything is changed.
            if (message.CancelPressed)
            {
                return;
            }

            var settingsResult = await GetSettings();
            if (!settingsResult.IsSuccess)
            {
                return;
            }

            var settings = settingsResult.Content;


            // A null dictionary means naming was abandoned and ends the run; single entries may
            // still hold null names, and those are filtered out further down.
            var identificationResult = await GetIdentifiedNames();
            if (identificationResult == null)
            {
                return;
            }

            var resultSensorSettings = await RunSensorSettings();
            if (!resultSensorSettings.IsSuccess)
            {
                return;
            }

            // The progress dialog supplies the progress sink and cancellation token that
            // RunAutomaticTests needs.
            var resultTasks = await _dialogService.ProgressDialog(RunAutomaticTests);
            if (!resultTasks.IsSuccess)
            {
                await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_applicationContext, _dialogService, Resources.AssistedSetup.ExceptionDuringSetup));
                return;
            }

            // Controls left without a name are dropped before the final step, e.g. {A: "CPU", B:
            // null} becomes {A: "CPU"}.
            var identification = identificationResult
                .Where(x => x.Value != null)
                .ToDictionary(x => x.Key, x => x.Value);

            var resultFinalize = await _dialogService.ProgressDialog(new FinalSetupUtility(identification, _computerAccessLayer, _dialogService, _pluginService, settings, _windowConfig).Run);
            if (!resultFinalize.IsSuccess)
            {
                await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_applicationContext, _dialogService, Resources.AssistedSetup.ExceptionDuringSetup));
                return;
            }
            await _dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_applicationContext, _dialogService)
            {
                Title = Resources.AssistedSetup.AllDone,
                Icon = PackIconKind.PartyPopper,
                Items =
                {
                    new TextViewModel
                    {
                        Text = Resources.AssistedSetup.AssistedSetupAllComplete,
                        Alignment = System.Windows.TextAlignment.Center,
                    }
                }
            });
        }
        /// <summary>
        /// The page is prefilled from the current window config, so pressing OK without edits keeps
        /// the existing values. Only OK counts as success; any other way of closing fails the
        /// wizard.
        /// </summary>
        private async Task<IResult<AssistedSetupSettingsViewModel>> GetSettings()
        {
            var viewModel = new AssistedSetupSettingsViewModel(_applicationContext)
            {
                HideFanSpeedCards = _windowConfig.HideFanSpeedCards,
                StartMinimized = _windowConfig.StartMinimized,
                ShowHiddenCards = _windowConfig.ShowHiddenCards,
                StartupWindows = _windowConfig.StartupWindows,
            };

            var message = new MessageViewModel(_applicationContext, _dialogService)
            {
                Icon = PackIconKind.SettingsCog,
                Title = Resources.AssistedSetup.Settings,
                Alignment = System.Windows.TextAlignment.Center,
                CancelVisible = true,
                Items =
                {
                    viewModel
                }
            };

            await _dialogService.ShowDialog<MessageDialog>(message);
            if (message.OkPressed)
            {
                return Result.Success(viewModel);
            }
            else
            {
                return Result.Fail<AssistedSetupSettingsViewModel>();
            }
        }
        private async Task<IDictionary<ControlViewModel, string>> GetIdentifiedNames()
        {
            using (_state.Hold())
            {
                // Only controls that already have a paired fan sensor are offered for naming, and
                // the state hold lasts until the awaited dialog returns.
                return await new FanIdentificationUtility(_applicationContext, _controls.Where(x => x.PairedFanSensor != null)).Run(_dialogService);
            }
        }
        private async Task<IResult> RunSensorSettings()
        {
            var viewModel = new SensorSettingsViewModel(_dialogService, _applicationContext, _computerAccessLayer, _state, _temps, _pluginService);

            // A saved "Sensors" section is loaded into the dialog when one exists, so the user
            // edits the current setup instead of starting empty.
            if (_state.TryLoadFromCurrentConfig("Sensors", out SerializableStartupSettings ss))
            {
                viewModel.RestoreConfig(ss);
            }

            var sensorSuccess = await viewModel.OpenSensorSettingsDialog();
            return sensorSuccess ? Result.Success() : Result.Fail();
        }
        /// <summary>
        /// Pairs and then calibrates inside one state hold, then writes the results onto every
        /// control. The method only returns success; a failure reaching the caller can only come
        /// from an exception surfacing through the progress dialog.
        /// </summary>
        private async Task<IResult> RunAutomaticTests(IProgress progress, System.Threading.CancellationToken cancellationToken)
        {
            var pairs = new Dictionary<ControlViewModel, FanSensorViewModel>();
            var calibrations = new Dictionary<ControlViewModel, Calibration>();
            using (_state.Hold())
            {
                pairs.AddRange(await RunFanPairing(progress, cancellationToken));
                // Pairings must be on the controls before calibration runs, because
                // RunFanCalibration selects controls by PairedFanSensor. ToList is needed because
                // the dictionary has no ForEach of its own.
                pairs.ToList().ForEach(kv => kv.Key.PairedFanSensor = kv.Value);
                calibrations.AddRange(await RunFanCalibration(progress, cancellationToken));
            }
            // Every control is reset here: paired controls get their sensor and are shown,
            // unpaired ones are hidden, and start, stop and calibration are cleared, so a control
            // with no new calibration ends with none.
            foreach (var control in _controls)
            {
                if (pairs.TryGetValue(control, out var fanSensor))
                {
                    control.PairedFanSensor = fanSensor;
                    control.IsHidden = false;
                }
                else
                {
                    control.IsHidden = true;
                }

                control.SelectedStop = 0;
                control.SelectedStart = 0;
                control.Calibration = null;

                if (calibrations.TryGetValue(control, out var calibration))
                {
                    control.Calibration = calibration.Map;
                    control.SelectedStart = calibration.Start.RoundToInt32();
                    var stop = calibration.Stop.RoundToInt32();
                    // Stop is capped at start after rounding, e.g. start 30.4 and stop 35.6 round
                    // to 30 and 36, and stop becomes 30.
                    if (stop > control.SelectedStart)
                    {
                        stop = control.SelectedStart;
                    }

                    control.SelectedStop = stop;
                }
            }

            return Result.Success();
        }
        private async Task<IDictionary<ControlViewModel, FanSensorViewModel>> RunFanPairing(IProgress progress, System.Threading.CancellationToken cancellationToken)
        {
            progress.Title = Resources.AssistedSetup.ControlSpeedPairing;
            // The single-fan pairing in ControlUtilities passes one control first and the full
            // list second; here every control is passed in both places.
            return await new FanControlPairingUtility(_controls, _controls, _rpms).Run(progress, cancellationToken);
        }
        private async Task<IDictionary<ControlViewModel, Calibration>> RunFanCalibration(IProgress progress, System.Threading.CancellationToken cancellationToken)
        {
            progress.Title = Resources.AssistedSetup.ControlSpeedCalibration;
            // By this point the filter includes the pairings just made, and ToArray fixes the
            // selection before the calibration runs.
            return await new FanCalibrationUtility(_controls.Where(c => c.PairedFanSensor is not null).ToArray()).Run(progress, cancellationToken);
        }
    }
}

/*
 * Provides the per-control dialogs for pairing a fan-speed sensor and for calibration, each
 * offering an automatic or a manual mode, plus the force-apply prompt and an invalid-calibration
 * error. The automatic modes run a pairing or calibration utility in a progress dialog while
 * application state is held, log a failure's exception and show a generic error. The manual modes
 * first switch the control to enabled manual output and then open an editing dialog. When the user
 * cancels a choice or editing dialog, the control's current sensor or calibration is returned, so
 * callers can assign the result directly.
 */
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using FanControl.Domain;
using FanControl.Models;
using FanControl.MVVM;
using FanControl.Serializable;

using FanControl.Serializable.Interfaces;
using FanControl.Views;

namespace FanControl.ViewModels.Utilities
{
    public class ControlUtilities : IControlUtilities
    {
        /// <summary>
        /// Fixed output percentage used for manual pairing, and as the starting manual value when a
        /// control reports no value.
        /// </summary>
        private const int MANUAL_CONTROL_VALUE = 50;
        private readonly IDispatcher _dispatcher;
        private readonly IApplicationState _state;
        private readonly IDialogService _dialogService;
        private readonly IEnumerable<FanSensorViewModel> _sensors;
        private readonly IEnumerable<ControlViewModel> _controls;
        private readonly ILogger _logger;

        public ControlUtilities(IDispatcher dispatcher, IApplicationState state, IDialogService dialogService, IEnumerable<FanSensorViewModel> sensors, IEnumerable<ControlViewModel> controls, ILogger logger)
        {
            _dispatcher = dispatcher;
            _state = state;
            _dialogService = dialogService;
            _sensors = sensors;
            _controls = controls;
            _logger = logger;
        }
        /// <summary>
        /// Returns the sensor matched to this one control, or null when pairing fails, is cancelled
        /// or finds no match. The first argument limits the test to this control, while the full
        /// control and sensor lists go alongside.
        /// </summary>
        public async Task<ISensorSource> AutomaticPairSingleFan(ControlViewModel controlViewModel)
        {
            var pairingUtility = new FanControlPairingUtility(new[] { controlViewModel }, _controls, _sensors);
            //Run pairing task

            using (_state.Hold())
            {
                // The state hold covers both the progress dialog and any error dialog shown after
                // it.
                var result = await _dialogService.ProgressDialog(pairingUtility.Run);


                if (result.IsSuccess)
                {
                    if (result.Content.TryGetValue(controlViewModel, out var fs))
                    {
                        return fs;
                    }
                }
                else {
                    LogResultIfFailed(result, "Pair single fan");
                    await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_dispatcher, _dialogService, Resources.AssistedSetup.ExceptionDuringSetup));
                }
            }
            return null;
        }
        /// <summary>
        /// A failure is logged and reported and is still returned to the caller. On success the
        /// value of the first dictionary entry is taken, which with a single control is that
        /// control's calibration, or the default value if the dictionary is empty.
        /// </summary>
        public async Task<IResult<Calibration>> AutomaticCalibration(ControlViewModel controlViewModel)
        {
            var result = await new FanCalibrationUtility(new[] { controlViewModel })
                .HoldStateAndRunInProgressDialog(_dialogService, _state);

            if (!result.IsSuccess)
            {
                LogResultIfFailed(result, "Fan calibration");
                await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_dispatcher, _dialogService, Resources.AssistedSetup.ExceptionDuringSetup));
            }

            return result.Map(x => x.FirstOrDefault().Value);
        }
        /// <summary>
        /// The checkbox starts from the control's current ForceApply. There is no cancel button, so
        /// the method always returns the checkbox state as it was when the dialog closed.
        /// </summary>
        public async Task<bool> ShowForceApplyDialog(ControlViewModel controlViewModel)
        {
            var forceApplyCheckbox = new CheckboxViewModel(_dispatcher)
            {
                Text = Resources.ControlCard.ForceApply + " (!)",
                IsChecked = controlViewModel.ForceApply
            };
            // The manual value is shown with no decimals, e.g. 42.7 is shown as "43"; otherwise
            // the selected curve's name is shown.
            var setValue = controlViewModel.ManualControl
                ? string.Format(Resources.ControlCard.DiscrepancyManualValue, $"{controlViewModel.ManualControlValue:F0}")
                : string.Format(Resources.ControlCard.DiscrepancyFanCurve, controlViewModel.SelectedFanCurve.Name);

            MessageViewModel message = new MessageViewModel(_dispatcher, _dialogService)
            {
                Title = Resources.Common.Info,
                Items = { forceApplyCheckbox },
                OkText = Resources.Common.Ok,
                CancelVisible = false,
                Text = TextFormatter.Paragraphs(
                    string.Format(Resources.ControlCard.DiscrepancyPart1, controlViewModel.NickName),
                    string.Format(Resources.ControlCard.DiscrepancyPart2, setValue),
                    Resources.ControlCard.DiscrepancyPart3,
                    TextFormatter.BulletPoints(
                        string.Format(Resources.ControlCard.DiscrepancyPart4, $"{controlViewModel.Value:F0}"),
                        Resources.ControlCard.DiscrepancyPart5,
                        Resources.ControlCard.DiscrepancyPart6,
                        Resources.ControlCard.DiscrepancyPart7
                    ),
                    Resources.ControlCard.DiscrepancyPart8
                ),
                Icon = PackIconKind.InformationBox,
            };

            await _dialogService.ShowDialog<MessageDialog>(message);


            return forceApplyCheckbox.IsChecked;
        }
        /// <summary>
        /// With suggestAuto, OK runs automatic pairing and Cancel keeps the current sensor. The
        /// optional "Manual" button sets neither flag, so it falls through to the manual flow,
        /// which is also where a call without suggestAuto starts.
        /// </summary>
        public async Task<ISensorSource> PairSingleFanDialog(ControlViewModel controlToTest, bool suggestAuto)
        {
            if (suggestAuto)
            {
                var suggestionDialog = new MessageViewModel(_dispatcher, _dialogService)
                {
                    Title = Resources.ControlCard.MatchSpeedSensor,
                    Icon = PackIconKind.ChartTimelineVariantShimmer,
#pragma warning disable WPF0001 // Fixed
                    Alignment = TextAlignment.Center,
#pragma warning restore WPF0001 // Fixed
                    OkText = Resources.ControlCard.Auto,
                    OptionalText = Resources.ControlCard.Manual,
                    CancelVisible = true,
                };

                await _dialogService.ShowDialog<MessageDialog>(suggestionDialog);

                if (suggestionDialog.OkPressed)
                {
                    //Start single fan pairing task if auto is selected
                    return await AutomaticPairSingleFan(controlToTest);
                }
                else if (suggestionDialog.CancelPressed)
                {
                    return controlToTest.PairedFanSensor;
                }
            }

            using (_state.Hold())
            {
                // Before the picker opens, the control is forced into enabled manual output at
                // MANUAL_CONTROL_VALUE, with up and down step limits of 50. These settings stay on
                // the control after the dialog closes.
                controlToTest.Enable = true;
                controlToTest.ForceApply = false;

                controlToTest.ManualControl = true;
                controlToTest.ManualControlValue = MANUAL_CONTROL_VALUE;

                controlToTest.SelectedCommandStepUp = 50f;
                controlToTest.SelectedCommandStepDown = 50f;

                var manualPairViewModel = new ManualPairSingleFanViewModel(controlToTest, _sensors, _dispatcher);

                var manualPairDialog = new MessageViewModel(_dispatcher, _dialogService)
                {
                    Title = Resources.ControlCard.ManualPairSingleFanDescription,
                    Icon = PackIconKind.HandPoint,
#pragma warning disable WPF0001 // Fixed
                    Alignment = TextAlignment.Center,
#pragma warning restore WPF0001 // Fixed
                    OkText = Resources.Common.Ok,
                    CancelVisible = true,
                    Items = { manualPairViewModel }
                };

                await _dialogService.ShowDialog<MessageDialog>(manualPairDialog);

                if (manualPairDialog.CancelPressed)
                {
                    return controlToTest.PairedFanSensor;
                }
                else
                {
                    // OK returns whatever sensor the picker holds; Cancel returns the existing
                    // pairing.
                    return manualPairViewModel.SelectedFanSensor;
                }
            }
        }
        /// <summary>
        /// Follows the same auto, manual and cancel split as PairSingleFanDialog. A failed
        /// automatic run falls back to the existing calibration map, so the caller always gets a
        /// usable value.
        /// </summary>
        public async Task<CalibrationPoint[]> EditFanCalibration(ControlViewModel controlViewModel, bool suggestAuto)
        {
            if (suggestAuto)
            {
                var suggestionDialog = new MessageViewModel(_dispatcher, _dialogService)
                {
                    Title = Resources.ControlCard.Calibrate,
                    Icon = PackIconKind.Cog,
#pragma warning disable WPF0001 // Fixed
                    Alignment = TextAlignment.Center,
#pragma warning restore WPF0001 // Fixed
                    OkText = Resources.ControlCard.Auto,
                    OptionalText = Resources.ControlCard.Manual,
                    CancelVisible = true,
                };

                await _dialogService.ShowDialog<MessageDialog>(suggestionDialog);

                if (suggestionDialog.OkPressed)
                {
                    var result = await AutomaticCalibration(controlViewModel);
                    return result.IsSuccess ? result.Content.Map : controlViewModel.Calibration;
                }
                else if (suggestionDialog.CancelPressed)
                {
                    return controlViewModel.Calibration;
                }
            }

            // Scope order matters: the batch of config changes closes before the dialog opens, the
            // state hold on this control's sensor ends once the dialog closes, and the calibration
            // view model is disposed only after its result has been read.
            using (var calibration = new FanCalibrationViewModel(_dispatcher, _dialogService, controlViewModel))
            {
                using (_state.Hold(controlViewModel.ControlSensor))
                {
                    using (controlViewModel.BatchConfigChanges())
                    {
                        // Manual output starts from the current value rounded, e.g. 37.6 becomes
                        // 38, or from MANUAL_CONTROL_VALUE when Value is null.
                        controlViewModel.ManualControlValue = controlViewModel.Value?.RoundToInt32() ?? MANUAL_CONTROL_VALUE;

                        controlViewModel.ForceApply = false;
                        controlViewModel.Enable = true;
                        controlViewModel.ManualControl = true;
                        // Start, stop, minimum, offset and force-apply are cleared so that these
                        // settings don't reshape the manual output while the calibration dialog
                        // runs.
                        controlViewModel.SelectedStop = 0;
                        controlViewModel.SelectedStart = 0;
                        controlViewModel.MinimumPercent = 0;
                        controlViewModel.SelectedOffset = 0f;

                        // We need the pwm to make full steps, so it can overshoot
                        controlViewModel.SelectedCommandStepDown = 100f;
                        controlViewModel.SelectedCommandStepUp = 100f;
                    }

                    await _dialogService.ShowDialog<MessageDialog>(calibration);
                }
                // Only OK returns the new calibration points; any other close keeps the existing
                // calibration.
                if (calibration.OkPressed)
                {
                    return calibration.GetCalibration();
                }
                else
                {
                    return controlViewModel.Calibration;
                }
            }
        }
        public Task ShowInvalidCalibrationDialog(IControlConfig controlViewModel, IFanCurveId fanCurveCommand)
        {
            // The error names both the control and the fan curve that hit the invalid calibration.
            var message = string.Format(Resources.ControlCard.InvalidCalibrationError, controlViewModel.NickName, fanCurveCommand.Name);
            var viewModel = MessageViewModel.Error(_dispatcher, _dialogService, message);
            return _dialogService.ShowDialog<MessageDialog>(viewModel);
        }

        private void LogResultIfFailed(IResult result, string context)
        {
            // Only failed results that carry an exception are logged; a failure with no exception,
            // such as a plain cancel, writes nothing.
            if (!result.IsSuccess && result.Exception != null)
            {
                _logger.Log(result.Exception, context);
            }
        }
    }
}

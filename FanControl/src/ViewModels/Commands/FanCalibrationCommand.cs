/*
 * Runs fan calibration for the controls that have a paired fan sensor, then writes the results
 * back to those controls. Execute filters the controls, shows an info dialog the user may cancel,
 * and runs FanCalibrationUtility through a progress dialog, passing the dialog service and
 * application state. Each non-null calibration then sets its control's curve, start and stop. A
 * failure that carries an exception is logged and reported in an error dialog.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.ViewModels.Utilities;
using FanControl.Views;
using MaterialDesignThemes.Wpf;
using AssistedSetup = FanControl.Resources.AssistedSetup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Commands
{
    class FanCalibrationCommand : AsyncCommandBuilder
    {
        /// <summary>
        /// The sequence is enumerated again on each Execute, so each run filters the controls as
        /// they are at that moment.
        /// </summary>
        private readonly IEnumerable<ControlViewModel> _controls;
        private readonly Func<string, Task> _showErrorMessage;
        private readonly IDialogService _dialogService;
        private readonly IApplicationState _applicationState;
        private readonly ILogger _logger;
        private readonly IDispatcher _dispatcher;

        public FanCalibrationCommand(IEnumerable<ControlViewModel> controls, Func<string, Task> showErrorMessage, IDialogService dialogService, IApplicationState applicationState, ILogger logger, IDispatcher dispatcher)
        {
            _controls = controls;
            _showErrorMessage = showErrorMessage;
            _dialogService = dialogService;
            _applicationState = applicationState;
            _logger = logger;
            _dispatcher = dispatcher;
        }

        protected override async Task Execute()
        {
            // Only controls paired with a fan sensor can be measured, so with none the user gets
            // an error.
            var controls = _controls.Where(c => c.PairedFanSensor is not null).ToArray();

            if (controls.Length == 0)
            {
                await _showErrorMessage(AssistedSetup.NoSensor);
                return;
            }

            var message = new MessageViewModel(_dispatcher, _dialogService)
            {
                Icon = PackIconKind.Information,
                Title = Common.Info,
                Text = AssistedSetup.PairedControlsOnly
            };

            await _dialogService.ShowDialog<MessageDialog>(message);

            // The user can still back out after being told only paired controls are calibrated.
            if (message.CancelPressed)
                return;

            // The calibration utility gets only the filtered array, and its result pairs each of
            // those controls with a calibration or null.
            var result = await new FanCalibrationUtility(controls).HoldStateAndRunInProgressDialog(_dialogService, _applicationState);

            if (result.IsSuccess)
            {
                foreach (var pair in result.Content)
                {
                    var control = pair.Key;
                    var calibration = pair.Value;

                    // A null calibration leaves that control's settings as they were.
                    if (calibration is not null)
                    {
                        // The calibration map replaces the control's existing one rather than
                        // merging with it.
                        control.Calibration = calibration.Map;
                        // Start and stop are cast to int, which drops any fraction.
                        control.SelectedStart = (int)calibration.Start;
                        control.SelectedStop = (int)calibration.Stop;
                    }
                }
            }
            else if (result.Exception is not null)
            {
                // A failed result with no exception skips this branch, so nothing is logged or
                // shown and the controls stay unchanged.
                _logger.Log(result.Exception, "Fan calibration");

                await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_dispatcher, _dialogService, AssistedSetup.ExceptionDuringSetup));
            }
        }
    }
}

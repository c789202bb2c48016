/*
 * Runs automatic pairing of fan controls with fan speed sensors in a progress dialog and applies
 * the result. GetPairs holds the application state while the pairing utility runs and releases it
 * once the dialog finishes. Execute then assigns each paired sensor to its control. Failures that
 * carry an exception are logged and reported in an error dialog.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Models;
using FanControl.Resources;
using FanControl.ViewModels.Utilities;
using FanControl.Views;
using AssistedSetup = FanControl.Resources.AssistedSetup;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Commands
{
    class PairFanCommand : AsyncCommandBuilder
    {
        private readonly IEnumerable<ControlViewModel> _controls;
        private readonly IEnumerable<ControlViewModel> _controlsToTest;
        private readonly IEnumerable<FanSensorViewModel> _sensors;
        private readonly IDialogService _dialogService;
        private readonly IApplicationState _state;
        private readonly ILogger _logger;
        private readonly IDispatcher _dispatcher;

        /// <summary>
        /// Tests every control, using the same list both as the controls to test and as the full
        /// set.
        /// </summary>
        public PairFanCommand(IEnumerable<ControlViewModel> controls, IEnumerable<FanSensorViewModel> sensors,
            IDialogService dialogService, IApplicationState state, ILogger logger, IDispatcher dispatcher)
            : this(controls, controls, sensors, dialogService, state, logger)
        {
            this._dispatcher = dispatcher;
        }

        /// <summary>
        /// Lets a caller give the controls to test separately from the full list handed to the
        /// pairing utility.
        /// </summary>
        public PairFanCommand(IEnumerable<ControlViewModel> controls, IEnumerable<ControlViewModel> controlsToTest,
            IEnumerable<FanSensorViewModel> sensors, IDialogService dialogService, IApplicationState state, ILogger logger)
        {
            this._controls = controls;
            this._controlsToTest = controlsToTest;
            this._sensors = sensors;
            this._dialogService = dialogService;
            this._state = state;
            this._logger = logger;
        }

        protected override async Task Execute()
        {
            IResult<IDictionary<ControlViewModel, FanSensorViewModel>> result = await GetPairs();

            if (result.IsSuccess)
            {
                foreach (var pair in result.Content)
                {
                    pair.Key.PairedFanSensor = pair.Value;

                    // A control that gets a sensor is made visible again, so no paired control
                    // stays hidden.
                    if (pair.Key.IsHidden)
                    {
                        pair.Key.IsHidden = false;
                    }
                }
            }
            else if (result.Exception != null)
            {
                // A failed result with no exception ends the command silently; only results that
                // carry an exception are logged and shown.
                this._logger.Log(result.Exception, "Pair fans");
                await this._dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(this._dispatcher, this._dialogService, AssistedSetup.ExceptionDuringSetup));
            }
        }

        private async Task<IResult<IDictionary<ControlViewModel, FanSensorViewModel>>> GetPairs()
        {
            var utility = new FanControlPairingUtility(this._controlsToTest, this._controls, this._sensors);
            // The hold is released when the awaited dialog completes, before Execute applies the
            // pairs.
            using (this._state.Hold())
            {
                return await this._dialogService.ProgressDialog(utility.Run);
            }
        }
    }
}

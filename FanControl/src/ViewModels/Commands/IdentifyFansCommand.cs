namespace FanControl.ViewModels.Commands
{
    using MaterialDesignThemes.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using FanControl.MVVM;
    using FanControl.Domain;
    using FanControl.Resources;
    using FanControl.ViewModels.Utilities;
    using AssistedSetup = FanControl.Resources.AssistedSetup;

    /// <summary>
    /// Lets the user spin each paired fan and name its control. The names are applied after the
    /// dialog, once the state hold that undoes the test speeds has been released.
    /// </summary>
    class IdentifyFansCommand : AsyncCommandBuilder
    {
        private readonly IDialogService _dialogService;
        private readonly IApplicationState _applicationState;
        /// <summary>
        /// The controls and speed sensors are held as the enumerables passed in, not copied, so
        /// later changes in those sequences are visible here.
        /// </summary>
        private readonly IEnumerable<ControlViewModel> _controls;
        private readonly IEnumerable<FanSensorViewModel> _speeds;
        private readonly Func<string, Task> _showErrorMessage;
        private readonly IDispatcher _dispatcher;

        public IdentifyFansCommand(IDialogService dialogService, IApplicationState applicationState, IEnumerable<ControlViewModel> controls, IEnumerable<FanSensorViewModel> speeds, Func<string, Task> showErrorMessage, IDispatcher dispatcher)
        {
            this._dialogService = dialogService;
            this._applicationState = applicationState;
            this._controls = controls;
            this._speeds = speeds;
            this._showErrorMessage = showErrorMessage;
            this._dispatcher = dispatcher;
        }

        protected override async Task Execute()
        {
            // Only controls paired with a fan sensor can be identified by their fan spinning.
            var controls = this._controls.Where(c => c.PairedFanSensor is not null).ToArray();

            if (controls.Length == 0)
            {
                await this._showErrorMessage(AssistedSetup.NoControlPairedSensor);
                return;
            }

            IDictionary<ControlViewModel, string> names;
            using (this._applicationState.Hold())
            {
                names = await new FanIdentificationUtility(this._dispatcher, controls).Run(this._dialogService);
            }

            // Empty when the dialog was cancelled, so nothing is renamed.
            foreach (var pair in names)
            {
                pair.Key.NickName = pair.Value;
            }
        }
    }
}

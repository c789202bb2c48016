namespace FanControl.ViewModels.Commands
{
    using MaterialDesignThemes.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using FanControl.MVVM;
    using FanControl.Domain;
    using FanControl.Resources;
    using FanControl.Views;
    using FanControl.ViewModels.Utilities;
    using FanControl.Models;

    /// <summary>
    /// Holds the dialogs, application state, controls, fan speed sensors, error callback and
    /// dispatcher for the fan identification flow. Only the constructor is part of this class here,
    /// so no behaviour beyond storing these dependencies follows from it.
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
    }
}

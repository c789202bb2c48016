namespace FanControl.ViewModels.Commands
{
    using FanControl.Domain;
    using FanControl.MVVM;
    using FanControl.Models;
    using FanControl.Resources;
    using FanControl.Views;
    using LibreHardwareMonitor.Hardware;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Offers to save changes and then re-runs hardware detection behind a progress dialog.
    /// </summary>
    class SaveAndRefreshCommand : AsyncCommandBuilder
    {
        private readonly AskForSaveIfChangedDelegate _askForSaveIfChanged;
        private readonly IDialogService _dialogService;
        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly Func<string, Task> _showError;

        public SaveAndRefreshCommand(AskForSaveIfChangedDelegate askForSaveIfChanged, IDialogService dialogService,
            IComputerAccessLayer computerAccessLayer, Func<string, Task> showError)
        {
            this._askForSaveIfChanged = askForSaveIfChanged;
            this._dialogService = dialogService;
            this._computerAccessLayer = computerAccessLayer;
            this._showError = showError;
        }

        /// <summary>
        /// The one-second delay lets the progress dialog render, and it can be cancelled. The token
        /// is passed to Task.Run, so a cancel requested before Refresh starts prevents the refresh.
        /// </summary>
        private async Task<IResult<InitializationResult>> RefreshHardware(IProgress progress, CancellationToken token)
        {
            progress.Title = Common.Refreshing;
            await Task.Delay(TimeSpan.FromSeconds(1), token);

            return await Task.Run(this._computerAccessLayer.Refresh, token);
        }
    }
}

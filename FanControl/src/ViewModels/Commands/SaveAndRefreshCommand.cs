/*
 * Re-reads the hardware after offering to save unsaved changes, showing a one-second pause and the
 * refresh itself in a progress dialog. RefreshHardware is the work passed to that dialog, and
 * Execute decides from its result whether to report an error.
 */
namespace FanControl.ViewModels.Commands
{
    using FanControl.Domain;
    using FanControl.Domain.Utilities;
    using FanControl.MVVM;
    using FanControl.Models;
    using FanControl.Resources;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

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
        /// Cancel in the save prompt refreshes nothing. A refresh cancelled in its progress dialog
        /// shows no error; a failed one, or one where a backend failed, shows why.
        /// </summary>
        protected override async Task Execute()
        {
            var saveResult = await this._askForSaveIfChanged(false);

            if (saveResult == SaveResult.Cancel)
            {
                return;
            }

            var result = (await this._dialogService.ProgressDialog<IResult<InitializationResult>>(RefreshHardware)).Unwrap();

            // A cancelled refresh surfaces as an OperationCanceledException in the result and ends
            // the command without a message.
            if (result.Exception is OperationCanceledException)
            {
                return;
            }

            if (!IResultExtensions.IsSuccess(result))
            {
                await this._showError(result.GetMessage());
            }
        }

        private async Task<IResult<InitializationResult>> RefreshHardware(IProgress progress, CancellationToken token)
        {
            progress.Title = Common.Refreshing;
            // Cancelling during this pause ends the refresh before Refresh is started. The token
            // passed to Task.Run only stops the refresh if it is cancelled before the work is
            // scheduled.
            await Task.Delay(TimeSpan.FromSeconds(1), token);

            return await Task.Run(this._computerAccessLayer.Refresh, token);
        }
    }
}

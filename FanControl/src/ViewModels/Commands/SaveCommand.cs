/*
 * Saves the configuration and, only if that succeeds, the cache, then shows the saved file name in
 * a snackbar. Unlike the other commands it runs synchronously, so both saves are done before
 * Execute returns.
 */
using MaterialDesignThemes.Wpf;
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Views;

namespace FanControl.ViewModels.Commands
{
    public class SaveCommand : CommandBuilder
    {
        private readonly IApplicationState _state;
        private readonly ISnackbarMessageQueue _queue;
        private readonly IDialogService _dialogService;
        private readonly IDispatcher _dispatcher;

        public SaveCommand(IApplicationState state, ISnackbarMessageQueue queue, IDialogService dialogService,
            IDispatcher dispatcher)
        {
            this._state = state;
            this._queue = queue;
            this._dialogService = dialogService;
            this._dispatcher = dispatcher;
        }

        protected override void Execute()
        {
            bool success = this._state.SaveAllConfig();

            // The error dialog is not awaited; when saving the configuration failed, the cache save
            // and the "saved as" message are skipped.
            if (!success)
            {
                this._dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(this._dispatcher, this._dialogService, ConfigDialogs.ConfigCouldNotBeSaved));
                return;
            }

            this._state.SaveCache();
            // The snackbar shows CurrentConfigFileName as read after both saves.
            this._queue.Enqueue(string.Format(ConfigDialogs.ConfigSavedAs, this._state.CurrentConfigFileName));
        }
    }
}

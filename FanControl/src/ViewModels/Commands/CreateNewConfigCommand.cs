/*
 * Asks the user for a new configuration name in a modal input dialog and, if they confirm, has the
 * application state create that configuration and reports the saved file name in a snackbar.
 * Execute awaits the dialog before it reads the view model's OkPressed and Input, so the result is
 * taken from the closed dialog.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Views;
using MaterialDesignThemes.Wpf;
using HomePage = FanControl.Resources.HomePage;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Commands
{
    internal class CreateNewConfigCommand : AsyncCommandBuilder
    {
        private readonly IApplicationState _applicationState;
        private readonly IDialogService _dialogService;
        private readonly ISnackbarMessageQueue _queue;
        private readonly IDispatcher _dispatcher;

        public CreateNewConfigCommand(IApplicationState applicationState, IDialogService dialogService, ISnackbarMessageQueue queue, IDispatcher dispatcher)
        {
            _applicationState = applicationState;
            _dialogService = dialogService;
            _queue = queue;
            _dispatcher = dispatcher;
        }

        protected override async Task Execute()
        {
            // The dialog text shows the config folder, and the title drops every trailing period
            // from the home-page label, so "Create new config..." becomes "Create new config".
            var viewModel = new InputDialogViewModel(_dispatcher, _dialogService)
            {
                CancelVisible = true,
                Icon = PackIconKind.ContentSaveOutline,
                Text = string.Format(ConfigDialogs.Location, _applicationState.ConfigFolder),
                Title = HomePage.CreateNewConfig.TrimEnd('.'),
                OkText = ConfigDialogs.Create
            };
            await _dialogService.ShowDialog(new MessageDialog(new InputDialog())
            {
                DataContext = viewModel
            });
            // Cancelling leaves the state unchanged and shows no message.
            if (viewModel.OkPressed)
            {
                _applicationState.CreateNewConfig(viewModel.Input);
                // The file name is read from the state after creation, not taken from the raw
                // input.
                _queue.Enqueue(string.Format(ConfigDialogs.ConfigSavedAs, _applicationState.CurrentConfigFileName));
            }
        }
    }
}

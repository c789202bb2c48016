/*
 * Asks the user for a JSON file path that starts in the config folder, saves the current
 * configuration there, and then shows a snackbar message naming the file. If the dialog returns a
 * null or empty path, such as on cancel, nothing is saved.
 */
using FanControl.Domain;
using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels.Commands
{
    class SaveAsCommand : FanControl.MVVM.AsyncCommandBuilder
    {
        private readonly IDialogService _dialogService;
        private readonly IApplicationState _state;
        private readonly ISnackbarMessageQueue _queue;
        private readonly IDispatcher _dispatcher;

        public SaveAsCommand(IDialogService dialogService, IApplicationState applicationState, ISnackbarMessageQueue queue, IDispatcher dispatcher)
        {
            _dialogService = dialogService;
            _state = applicationState;
            _queue = queue;
            _dispatcher = dispatcher;
        }

        protected override async System.Threading.Tasks.Task Execute()
        {
            // The title resource has any trailing dots trimmed.
            string path = _dialogService.SaveFileDialog(Resources.HomePage.SaveConfigAs.TrimEnd('.'), "JSON files (*.json)|*.json", "json", _state.ConfigFolder);
            if (!string.IsNullOrEmpty(path))
            {
                _state.SaveConfigToPath(path);
                // The file name is read only after SaveConfigToPath returns.
                _queue.Enqueue(string.Format(Resources.ConfigDialogs.ConfigSavedAs, _state.CurrentConfigFileName), false);
            }
        }
    }
}

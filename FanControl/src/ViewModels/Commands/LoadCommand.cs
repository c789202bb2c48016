/*
 * Loads a different configuration after giving the user the chance to save unsaved changes. The
 * flow stops at each cancel point: the save prompt, the load dialog, and a browse dialog left
 * without a file. GetConfigFilePath turns the dialog's button state into a path, and the load
 * itself runs inside a progress dialog.
 */
namespace FanControl.ViewModels.Commands
{
    using FanControl.Domain;
    using FanControl.MVVM;
    using FanControl.Resources;
    using FanControl.Views;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal class LoadCommand : AsyncCommandBuilder
    {
        private readonly AskForSaveIfChangedDelegate _askForSaveIfChanged;
        private readonly IApplicationState _applicationState;
        private readonly IDialogService _dialogService;
        private readonly IDispatcher _dispatcher;

        public LoadCommand(AskForSaveIfChangedDelegate askForSaveIfChanged,
            IApplicationState applicationState, IDialogService dialogService,
            IDispatcher dispatcher)
        {
            this._askForSaveIfChanged = askForSaveIfChanged;
            this._applicationState = applicationState;
            this._dialogService = dialogService;
            this._dispatcher = dispatcher;
        }

        protected override async Task Execute()
        {
            // Cancel in the save prompt leaves the current configuration untouched and shows no
            // load dialog.
            var saveResult = await this._askForSaveIfChanged.Invoke(false);

            if (saveResult == SaveResult.Cancel)
            {
                return;
            }

            var viewModel = new LoadConfigDialogViewModel(_dispatcher, _applicationState, _dialogService);
            await this._dialogService.ShowDialog(new MessageDialog(new LoadConfigDialog())
            {
                DataContext = viewModel,
            });

            if (viewModel.CancelPressed)
            {
                return;
            }

            var configFilePath = GetConfigFilePath(viewModel);

            // A null path here comes from a cancelled browse dialog, or from a dialog closed
            // without OK, Cancel or Browse.
            if (configFilePath == null)
            {
                return;
            }

            // The token only cancels the half-second delay; once LoadFromPath has started on the
            // thread pool, it is not stopped.
            async Task<bool> Load(IProgress progress, CancellationToken token)
            {
                progress.Title = ConfigDialogs.Loading;
                progress.Text = configFilePath;
                await Task.Delay(500, token);

                return await Task.Run(() => this._applicationState.LoadFromPath(configFilePath));
            }

            await this._dialogService.ProgressDialog(Load);
        }

        /// <summary>
        /// Browse is checked first, so it takes precedence even if OK was also recorded. OK without
        /// a selected entry yields null, which Execute treats as nothing to load.
        /// </summary>
        public string GetConfigFilePath(LoadConfigDialogViewModel viewModel)
        {
            if (viewModel.OptionalPressed)
            {
                // The browse dialog opens in the config folder.
                return _dialogService.OpenFileDialog("Select Configuration File", "JSON files (*.json)|*.json", "json", _applicationState.ConfigFolder, true);
            }
            else if (viewModel.OkPressed && viewModel.SelectedConfig != null)
            {
                return viewModel.SelectedConfig.ConfigName;
            }
            else
            {
                return null;
            }
        }
    }
}

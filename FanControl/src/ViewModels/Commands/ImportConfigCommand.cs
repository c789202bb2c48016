/*
 * Imports custom sensors and fan curves from a chosen JSON config into the running engine,
 * skipping the ones it already has. The file picked in the open dialog is loaded, and its items
 * are split into those the engine already has and new ones. Sensors are matched by Identifier and
 * curves by Name. Only the new items are offered in a selection dialog, with the existing matches
 * listed as name conflicts in its text, and the selected items are imported only after OK.
 */
namespace FanControl.ViewModels.Commands
{
    using System;
    using FanControl.Domain;
    using FanControl.Domain.Engine;
    using FanControl.MVVM;
    using FanControl.Resources;
    using FanControl.Serializable;
    using FanControl.Views;
    using System.Linq;
    using System.IO;
    using System.Threading.Tasks;
    using FanControl.Domain.Interfaces;
    using FanControl.Serializable.Interfaces;
    using FanControl.ViewModels.Utilities;
    using MaterialDesignThemes.Wpf;
    using System.Collections.Generic;

    internal class ImportConfigCommand : AsyncCommandBuilder
    {
        private readonly IApplicationState _applicationState;
        private readonly IFanControlEngine _fanControlEngine;
        private readonly IDialogService _dialogService;
        private readonly IDispatcher _dispatcher;

        public ImportConfigCommand(IApplicationState applicationState, IFanControlEngine fanControlEngine,
            IDialogService dialogService, IDispatcher dispatcher)
        {
            this._applicationState = applicationState;
            this._fanControlEngine = fanControlEngine;
            this._dialogService = dialogService;
            this._dispatcher = dispatcher;
        }

        protected override async Task Execute()
        {
            string configFilePath =
                this._dialogService.OpenFileDialog(
                    fileTypeFilter: "Config file | *.json",
                    fileExtension: ".json",
                    location: this._applicationState.ConfigFolder,
                    invokeOpenExplorerCommand: true);

            // An empty or null path means the open dialog was left without choosing a file, so
            // nothing happens.
            if (string.IsNullOrEmpty(configFilePath))
            {
                return;
            }

            // A file that cannot be loaded as this config type ends the command with nothing
            // imported.
            if (!this._applicationState.TryLoadFromFile<SerializableFanControlConfig>(configFilePath, "FanControl", out var config))
            {
                return;
            }

            var customSensors = config.CustomSensors.ToArray();
            var fanCurves = config.FanCurves.ToArray();

            // These queries are deferred, so they are run against the engine again at the Except
            // calls and again when the conflict list is built.
            IEnumerable<ISensorConfig> customSensorExists = customSensors.Where(x => 
                this._fanControlEngine.CustomSensors.Any(y => y.Identifier == x.Identifier));
            IEnumerable<IFanCurveId> fanCurveExists = fanCurves.Where(x =>
                 this._fanControlEngine.FanCurves.Any(y => y.Name == x.Name));

            var customSensorDoNotExist = customSensors.Except(customSensorExists).ToArray();
            var fanCurveDoNotExist = fanCurves.Except(fanCurveExists).ToArray();

            // Example: a file with two sensors the engine already has and one new fan curve gives
            // 0 + 1 = 1, so the selection dialog opens with that curve and lists the two sensors
            // as conflicts. This warning is shown instead only when every item in the file already
            // exists.
            if (customSensorDoNotExist.Length + fanCurveDoNotExist.Length == 0)
            {
                await this._dialogService.ShowDialog<MessageDialog>(new MessageViewModel(this._dispatcher, this._dialogService)
                {
                    CancelVisible = false,
                    Text = string.Format(ConfigDialogs.NothingToImportIn, Path.GetFileName(configFilePath)),
                    Title = Common.Warning,
                    Icon = PackIconKind.Error
                });

                return;
            }

            string[] existingItems = customSensorExists.Select(x => $"{x.NickName} ({ConfigDialogs.CustomSensors})")
                .Concat(fanCurveExists.Select(x => $"{x.Name} ({ConfigDialogs.FanCurves})")).ToArray();
            // With no conflicts the dialog gets an empty string; otherwise the heading and the
            // comma-separated names go through TextFormatter.Paragraphs.
            string nameConflicts = existingItems.Length == 0 ? "" : TextFormatter.Paragraphs(ConfigDialogs.NameConflicts, string.Join(", ", existingItems));

            var viewModel = new ImportConfigViewModel(Path.GetFileName(configFilePath), customSensorDoNotExist, fanCurveDoNotExist, this._dispatcher, this._dialogService, nameConflicts);
            await this._dialogService.ShowDialog<MessageDialog>(viewModel);

            if (!viewModel.OkPressed)
            {
                return;
            }

            // Sensors are imported before curves, and items left unselected in either list are not
            // imported.
            var importUserSensors = viewModel.CustomSensors.Where(x => x.Selected).Select(x => x.Item).ToList();
            this._fanControlEngine.ImportCustomSensors(importUserSensors);

            var importFanCurves = viewModel.FanCurves.Where(x => x.Selected).Select(x => x.Item).ToList();
            this._fanControlEngine.ImportFanCurves(importFanCurves);
        }
    }
}

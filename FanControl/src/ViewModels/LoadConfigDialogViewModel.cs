/*
 * Drives the config file picker. It shows the configs that IApplicationState reports as
 * ConfigViewModel entries and puts the config folder into Text. Ok stays disabled until a config
 * is selected. Each entry gets a callback that runs OkCommand and a callback that deletes the
 * config through the state and rebuilds the list. When the state raises AvailableConfigsChanged,
 * the folder, list and text are refreshed and the selection is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using FanControl.Domain;
using FanControl.MVVM;
using MaterialDesignThemes.Wpf;
using ConfigDialogs = FanControl.Resources.ConfigDialogs;
using Common = FanControl.Resources.Common;

namespace FanControl.ViewModels
{
    public class LoadConfigDialogViewModel : MessageViewModel
    {
        public LoadConfigDialogViewModel(IDispatcher dispatcher, IApplicationState state, IDialogService dialogService) : base(dispatcher, dialogService)
        {
            _state = state;
            _dialogService = dialogService;

            Title = ConfigDialogs.SelectConfigFile;
            Icon = PackIconKind.ApplicationOpen;
            OkText = Common.Load;
            // A non-empty OptionalText makes the base class show the third button, which is used
            // here for browsing.
            OptionalText = Resources.Common.Browse;
            CancelVisible = true;
            CurrentDirectory = _state.ConfigFolder;
            // This is a deferred LINQ query, so each time the view enumerates AvailableConfigs it
            // builds fresh ConfigViewModel instances.
            AvailableConfigs = _state.GetAvailableConfigs().Select(c => new ConfigViewModel(c, () => OkCommand.Execute(null), DeleteCallback));

            Text = string.Format(ConfigDialogs.Location, CurrentDirectory);
            // The handler is attached after the first list is built from GetAvailableConfigs, so
            // later refreshes come from the config names carried by the event.
            _state.AvailableConfigsChanged += a => OnAvailableConfigsChanged(a);
        }

        private void OnAvailableConfigsChanged(IEnumerable<string> configs)
        {
            CurrentDirectory = _state.ConfigFolder;
            AvailableConfigs = configs.Select(c => new ConfigViewModel(c, () => OkCommand.Execute(null), DeleteCallback));
            Text = string.Format(ConfigDialogs.Location, CurrentDirectory);
            // The old selection belongs to the replaced list, so it is cleared; the SelectedConfig
            // setter then disables Ok again.
            SelectedConfig = null;
        }

        public string CurrentDirectory { get => _currentDirectory; set => SetProperty(ref _currentDirectory, value); }

        public IEnumerable<ConfigViewModel> AvailableConfigs { get => _availableConfigs; set => SetProperty(ref _availableConfigs, value); }

        /// <summary>
        /// Setting a selection calls RaiseOkCommandCanExecuteChanged, so the Ok button re-checks
        /// OkCommandCanExecute and turns on or off.
        /// </summary>
        public ConfigViewModel SelectedConfig { get => _selectedConfig; set => SetPropertyAndDo(ref _selectedConfig, value, RaiseOkCommandCanExecuteChanged); }

        protected override bool OkCommandCanExecute() => SelectedConfig != null;

        /// <summary>
        /// Reloads the list from the state after deleting. Unlike OnAvailableConfigsChanged, it
        /// leaves SelectedConfig and Text untouched.
        /// </summary>
        private void DeleteCallback(string config)
        {
            _state.Delete(config);
            AvailableConfigs = _state.GetAvailableConfigs().Select(c => new ConfigViewModel(c, () => OkCommand.Execute(null), DeleteCallback));
        }

        private readonly IApplicationState _state;

        private readonly IDialogService _dialogService;

        private IEnumerable<ConfigViewModel> _availableConfigs;

        private ConfigViewModel _selectedConfig;

        private string _currentDirectory;
    }
}

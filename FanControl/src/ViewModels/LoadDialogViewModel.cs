/*
 * Backs a dialog that lists the configs available from the application state and lets the user
 * pick one to load. Each config is wrapped in a ConfigViewModel given two callbacks: one runs the
 * OK command, and DeleteCallback deletes through the state and rebuilds the list. OK is enabled
 * only while a config is selected.
 */
using FanControl.Domain;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.ViewModels
{
    public class LoadDialogViewModel : OkCancelDialogViewModel
    {
        private readonly IApplicationState _state;
        private IEnumerable<ConfigViewModel> _availableConfigs;
        private ConfigViewModel _selectedConfig;
        private string _currentDirectory;

        public LoadDialogViewModel(IApplicationState state)
        {
            _state = state;
            CancelVisible = true;
            CurrentDirectory = _state.CurrentDirectory;
            // The Select is lazy, so each enumeration of the list builds fresh ConfigViewModel
            // wrappers.
            AvailableConfigs = _state.GetAvailableConfigs().Select(c => new ConfigViewModel(c, () => { OkCommand.Execute(null); }, DeleteCallback));
        }

        public string CurrentDirectory
        {
            get => _currentDirectory;
            set => SetProperty(ref _currentDirectory, value);
        }

        public IEnumerable<ConfigViewModel> AvailableConfigs
        {
            get => _availableConfigs;
            set => SetProperty(ref _availableConfigs, value);
        }

        public ConfigViewModel SelectedConfig
        {
            get => _selectedConfig;
            // Re-evaluates whether OK can run, since OkCommandCanExecute depends on this value.
            set => SetPropertyAndDo(ref _selectedConfig, value, RaiseOkCommandCanExecuteChanged);
        }

        protected override bool OkCommandCanExecute() => SelectedConfig != null;

        private void DeleteCallback(string config)
        {
            _state.Delete(config);
            AvailableConfigs = _state.GetAvailableConfigs().Select(c => new ConfigViewModel(c, () => { OkCommand.Execute(null); }, DeleteCallback));
        }
    }
}

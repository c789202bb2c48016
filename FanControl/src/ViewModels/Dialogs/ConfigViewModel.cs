using System;
using System.Windows.Input;

using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// One entry in the saved-configuration list: loading it (e.g. on double click) and deleting
    /// its file.
    /// </summary>
    public class ConfigViewModel
    {
        public ConfigViewModel(string configName, Action load, Action<string> delete)
        {
            ConfigName = configName;
            LoadConfigCommand = new Command(load);
            // Passes this entry's name to the delete callback.
            DeleteConfigCommand = new Command(() => delete(ConfigName));
        }

        public string ConfigName { get; }

        public ICommand LoadConfigCommand { get; }

        public ICommand DeleteConfigCommand { get; }

        public override string ToString() => ConfigName;
    }
}

/*
 * Wraps one saved configuration name for a list entry, with a command that passes that name back
 * to the delete callback the owner supplied.
 */
using System;
using System.Windows.Input;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    public class LoadConfigViewModel
    {
        public string ConfigName { get; }
        public ICommand DeleteConfigCommand { get; }
        
        public LoadConfigViewModel(string configName, Action<string> deleteCallBack)
        {
            ConfigName = configName;
            DeleteConfigCommand = new Command(() => deleteCallBack(ConfigName));
        }
    }
}

#nullable enable

using System.Threading.Tasks;

using FanControl.Views;

using SensorSettings = FanControl.Resources.SensorSettings;

namespace FanControl.ViewModels
{
    public partial class SensorSettingsViewModel
    {
        /// <summary>
        /// Installs a plugin picked from a file (a zip with the plugin, or its dll) into the plugin
        /// folder. It is loaded with the next refresh of the sensors; a failed install shows why.
        /// </summary>
        private async Task InstallPluginDialog()
        {
            var filePath = _dialogService.OpenFileDialog(SensorSettings.InstallPlugin, "Plugin (*.zip;*.dll)|*.zip;*.dll", ".zip");

            // A cancelled picker installs nothing.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var result = await Task.Run(() => _pluginService.InstallPlugin(filePath!));

            if (!result.IsSuccess)
            {
                await _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_applicationContext, _dialogService, result.Exception?.Message ?? filePath!));
                return;
            }

            _snackbarMessageQueue?.Enqueue($"{SensorSettings.PluginInstalledSuccess}: {result.Content}");
        }
    }
}

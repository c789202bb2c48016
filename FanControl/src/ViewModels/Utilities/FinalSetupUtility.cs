/*
 * Finishes assisted setup in one synchronous pass. It copies each chosen name onto its control's
 * NickName, then copies four window options from the setup settings into the window config. It
 * returns an already completed task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain;
using FanRes = FanControl.Resources.AssistedSetup;

namespace FanControl.ViewModels.Utilities
{
    /// <summary>
    /// Last step of assisted setup: gives each identified control its name and applies the window
    /// options chosen at the start of the setup.
    /// </summary>
    public class FinalSetupUtility
    {
        private readonly IDictionary<ControlViewModel, string> _identification;
        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly IDialogService _dialogService;
        private readonly IPluginService _pluginService;
        private readonly AssistedSetupSettingsViewModel _settings;
        private readonly IWindowConfig _windowConfig;

        public FinalSetupUtility(
            IDictionary<ControlViewModel, string> identification,
            IComputerAccessLayer computerAccessLayer,
            IDialogService dialogService,
            IPluginService pluginService,
            AssistedSetupSettingsViewModel settings,
            IWindowConfig windowConfig)
        {
            _identification = identification;
            _computerAccessLayer = computerAccessLayer;
            _dialogService = dialogService;
            _pluginService = pluginService;
            _settings = settings;
            _windowConfig = windowConfig;
        }

        public Task Run(IProgress progress, CancellationToken cancellationToken)
        {
            progress.Title = FanRes.AssistedSetupTitle;
            // The progress shows the done text before the work starts, and the work then runs
            // without yielding.
            progress.Text = FanRes.Done;

            foreach (var identification in _identification)
            {
                // Cancellation is checked before each rename. Cancelling midway leaves the earlier
                // controls renamed and throws before any window option is copied.
                cancellationToken.ThrowIfCancellationRequested();
                identification.Key.NickName = identification.Value;
            }

            // Runs after the renames, and also when the dictionary is empty, so the window options
            // are applied unless the run was cancelled.
            _windowConfig.HideFanSpeedCards = _settings.HideFanSpeedCards;
            _windowConfig.StartMinimized = _settings.StartMinimized;
            _windowConfig.ShowHiddenCards = _settings.ShowHiddenCards;
            _windowConfig.StartupWindows = _settings.StartupWindows;

            return Task.CompletedTask;
        }
    }
}

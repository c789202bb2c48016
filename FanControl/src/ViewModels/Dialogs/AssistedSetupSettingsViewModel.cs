using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// The window options asked for at the start of assisted setup; they are applied to the window
    /// settings only when setup finishes.
    /// </summary>
    public class AssistedSetupSettingsViewModel : ViewModel, IWindowConfig
    {
        public AssistedSetupSettingsViewModel(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        public bool HideFanSpeedCards { get => _hideFanSpeedCards; set => SetProperty(ref _hideFanSpeedCards, value); }

        public bool StartMinimized { get => _startMinimized; set => SetProperty(ref _startMinimized, value); }

        public bool ShowHiddenCards { get => _showHiddenCards; set => SetProperty(ref _showHiddenCards, value); }

        public bool StartupWindows { get => _startupWindows; set => SetProperty(ref _startupWindows, value); }

        private bool _hideFanSpeedCards;

        private bool _startMinimized;

        private bool _showHiddenCards;

        private bool _startupWindows;
    }
}

/*
 * Edits the one enabled flag of the AMD library settings. The flag is copied in from a settings
 * object at construction, or from a new default one if none is given. ToSettings copies it into a
 * new object, so the object passed in is never written to.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Holds only the enabled switch for the AMD graphics card library.
    /// </summary>
    public class AdlxWrapperSettingsViewModel : ViewModel
    {
        private bool _enabled;

        public AdlxWrapperSettingsViewModel(IDispatcher dispatcher)
            : this(dispatcher, new SerializableAdlxWrapperSettings())
        {
        }

        public AdlxWrapperSettingsViewModel(IDispatcher dispatcher, SerializableAdlxWrapperSettings adlxWrapperSettings)
            : base(dispatcher)
        {
            _enabled = adlxWrapperSettings.Enabled;
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public SerializableAdlxWrapperSettings ToSettings()
        {
            return new SerializableAdlxWrapperSettings
            {
                Enabled = Enabled
            };
        }
    }
}

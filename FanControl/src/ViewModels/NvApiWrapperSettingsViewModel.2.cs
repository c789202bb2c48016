/*
 * Bindable enabled flag for NvApiWrapper settings, seeded from a serialized settings object (a new
 * default one when none is given). ToSettings converts it back into a new settings object.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable;

namespace FanControl.ViewModels
{
    public class NvApiWrapperSettingsViewModel : ViewModel
    {
        private bool _enabled;

        public NvApiWrapperSettingsViewModel(IDispatcher dispatcher) : this(dispatcher, new SerializableNvApiWrapperSettings())
        { 
        }

        public NvApiWrapperSettingsViewModel(IDispatcher dispatcher, SerializableNvApiWrapperSettings nvAPIWrapperSettings) : base(dispatcher)
        {
            _enabled = nvAPIWrapperSettings.Enabled;
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        /// <summary>
        /// ZeroRPMOverride is not kept here; the caller passes it on each call.
        /// </summary>
        public SerializableNvApiWrapperSettings ToSettings(bool zeroRPMOverride)
        {
            return new SerializableNvApiWrapperSettings() { Enabled = Enabled, ZeroRPMOverride = zeroRPMOverride };
        }
    }
}

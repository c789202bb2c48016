/*
 * Keeps the enabled flag of the wrapper settings as a bindable property, read from serialized
 * settings or defaults, and writes it back together with a caller-supplied zero-RPM override.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable;

namespace FanControl.ViewModels
{
	public class NvApiWrapperSettingsViewModel : ViewModel
	{
		private bool _enabled;

		/// <summary>
		/// Starts from a freshly created default settings object.
		/// </summary>
		public NvApiWrapperSettingsViewModel(IDispatcher dispatcher)
			: this(dispatcher, new SerializableNvApiWrapperSettings())
		{
		}

		public NvApiWrapperSettingsViewModel(IDispatcher dispatcher, SerializableNvApiWrapperSettings nvAPIWrapperSettings)
			: base(dispatcher)
		{
			_enabled = nvAPIWrapperSettings.Enabled;
		}

		public bool Enabled
		{
			get => _enabled;
			set => SetProperty(ref _enabled, value);
		}

		public SerializableNvApiWrapperSettings ToSettings(bool zeroRPMOverride)
		{
			return new SerializableNvApiWrapperSettings
			{
				Enabled = Enabled,
				ZeroRPMOverride = zeroRPMOverride
			};
		}
	}
}

using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Editable hysteresis and response time of a curve. The curve that owns it listens to PropertyChanged and
    /// pushes its config on every edit. A curve that has only a response time uses the two response time values.
    /// </summary>
    public class HysteresisConfigViewModel : ViewModel, IHysteresisConfig
    {
        private double _hysteresisValueUp;
        private double _hysteresisValueDown;
        private bool _ignoreHysteresisAtLimits;
        private int _responseTimeUp;
        private int _responseTimeDown;

        public HysteresisConfigViewModel(IHysteresisConfig config)
            : this((IResponseTimeConfig)config)
        {
            if (config != null)
            {
                _hysteresisValueUp = config.HysteresisValueUp;
                _hysteresisValueDown = config.HysteresisValueDown;
                _ignoreHysteresisAtLimits = config.IgnoreHysteresisAtLimits;
            }
        }

        public HysteresisConfigViewModel(IResponseTimeConfig config)
        {
            if (config != null)
            {
                _responseTimeUp = config.ResponseTimeUp;
                _responseTimeDown = config.ResponseTimeDown;
            }
        }

        public double HysteresisValueUp
        {
            get => _hysteresisValueUp;
            set => SetProperty(ref _hysteresisValueUp, value);
        }

        public double HysteresisValueDown
        {
            get => _hysteresisValueDown;
            set => SetProperty(ref _hysteresisValueDown, value);
        }

        public bool IgnoreHysteresisAtLimits
        {
            get => _ignoreHysteresisAtLimits;
            set => SetProperty(ref _ignoreHysteresisAtLimits, value);
        }

        public int ResponseTimeUp
        {
            get => _responseTimeUp;
            set => SetProperty(ref _responseTimeUp, value);
        }

        public int ResponseTimeDown
        {
            get => _responseTimeDown;
            set => SetProperty(ref _responseTimeDown, value);
        }
    }
}

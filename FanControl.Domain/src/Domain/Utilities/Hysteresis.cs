using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Utilities
{
    /// <summary>
    /// Decides when a new reading may replace the one last applied: a rise must reach
    /// HysteresisValueUp and last ResponseTimeUp calls, a fall must reach HysteresisValueDown and
    /// last ResponseTimeDown calls. At the ends of a curve's range, IgnoreHysteresisAtLimits lets
    /// any change through at once. The first reading is always applied.
    /// </summary>
    public class Hysteresis
    {
        private readonly ResponseTime _up = new ResponseTime();
        private readonly ResponseTime _down = new ResponseTime();
        private IHysteresisConfig _config;
        private float? _appliedValue;

        public IHysteresisConfig Config
        {
            get => _config;
            set
            {
                _config = value;
                _up.Value = value?.ResponseTimeUp ?? 0;
                _down.Value = value?.ResponseTimeDown ?? 0;
                Reset();
            }
        }

        public bool Trigger(float value, bool isOutsideLimits)
        {
            if (_appliedValue is null || _config is null)
            {
                _appliedValue = value;
                return true;
            }

            var delta = value - _appliedValue.Value;
            bool trigger;

            if (delta != 0 && isOutsideLimits && _config.IgnoreHysteresisAtLimits)
            {
                trigger = true;
            }
            else if (delta > 0 && delta >= _config.HysteresisValueUp)
            {
                _down.Reset();
                trigger = _up.Trigger();
            }
            else if (delta < 0 && -delta >= _config.HysteresisValueDown)
            {
                _up.Reset();
                trigger = _down.Trigger();
            }
            else
            {
                // Back inside the band: the wait starts over.
                _up.Reset();
                _down.Reset();
                trigger = false;
            }

            if (trigger)
            {
                _appliedValue = value;
                _up.Reset();
                _down.Reset();
            }

            return trigger;
        }

        public void Reset()
        {
            _appliedValue = null;
            _up.Reset();
            _down.Reset();
        }
    }
}

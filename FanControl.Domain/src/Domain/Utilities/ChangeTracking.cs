/*
 * Decides whether a new sensor reading should replace the last accepted one, so that small changes
 * are filtered out. OneWayHysteresis accepts any rise at once, but it lets a fall through only
 * when the fall is at least HysteresisValue and its down ResponseTime object's Trigger agrees.
 * TwoWayHysteresis applies the same size threshold and Trigger check in both directions. Each
 * class keeps the last accepted reading in _previousValue, and Trigger returns true when it stores
 * the new one.
 */
namespace FanControl.Domain.Utilities
{
    public class OneWayHysteresis : IHysteresis
    {
        private readonly ResponseTime _down = new(true);
        private double _previousValue = double.MinValue;

        public int ResponseTime
        {
            get => _down.Value;
            set => _down.Value = value;
        }

        public double HysteresisValue { get; set; }

        /// <summary>
        /// Example with HysteresisValue 2 and 50 stored: 51 is stored and true is returned at once.
        /// Next, 50 is a drop of 1, so the down state is reset and false is returned. Then 48 is a
        /// drop of 3 and is stored only if _down.Trigger() returns true.
        /// </summary>
        public bool Trigger(float _currentValue, bool _forceTrigger = false)
        {
            var up = false;
            var down = false;

            if (_forceTrigger)
            {
                down = _down.Trigger();
            }
            else if (_currentValue > _previousValue)
            {
                up = true;
                // A rise restarts the down state, so a later drop must satisfy Trigger again from
                // the start.
                _down.Reset();
            }
            else if (_previousValue - _currentValue >= HysteresisValue)
            {
                down = _down.Trigger();
            }
            else
            {
                ResetResponseTime();
            }

            if (up || down || _previousValue == float.MinValue)
            {
                _previousValue = _currentValue;

                return true;
            }

            return false;
        }

        public void Reset()
        {
            ResetResponseTime();

            // Setting float.MinValue here means the next reading above it counts as a rise and is
            // accepted.
            _previousValue = float.MinValue;
        }

        private void ResetResponseTime()
        {
            _down.Reset();
        }
    }


    public class TwoWayHysteresis : IHysteresis
    {
        private readonly ResponseTime _up = new(true);
        private readonly ResponseTime _down = new(true);
        private double _previousValue = double.MinValue;

        public int ResponseTime
        {
            get => _up.Value;
            set
            {
                _up.Value = value;
                _down.Value = value;
            }
        }

        public double HysteresisValue { get; set; }

        public bool Trigger(float _currentValue, bool _forceTrigger = false)
        {
            var up = false;
            var down = false;

            if (_forceTrigger)
            {
                up = _up.Trigger();
                down = _down.Trigger();
            }
            else if (_currentValue - _previousValue >= HysteresisValue)
            {
                // Unlike the one-way class, a rise smaller than HysteresisValue falls through to
                // the reset branch and is not accepted.
                up = _up.Trigger();
                _down.Reset();
            }
            else if (_previousValue - _currentValue >= HysteresisValue)
            {
                down = _down.Trigger();
                _up.Reset();
            }
            else
            {
                ResetResponseTime();
            }

            if (up || down || _previousValue == float.MinValue)
            {
                _previousValue = _currentValue;

                return true;
            }

            return false;
        }

        public void Reset()
        {
            ResetResponseTime();

            _previousValue = float.MinValue;
        }

        private void ResetResponseTime()
        {
            _up.Reset();
            _down.Reset();
        }
    }
}

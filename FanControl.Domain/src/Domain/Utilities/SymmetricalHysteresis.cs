namespace FanControl.Domain.Utilities
{
    // theory of operation for current implementation:
    // - There must be an up/down flip in order to change the temp
    // - If there is no flip, then the last changed temp is latched and sustained
    public class SymmetricalHysteresis
        : IHysteresis
    {
        /// <summary>
        /// Separate timers for each direction; a move in one direction restarts the other.
        /// </summary>
        private readonly ResponseTime _up = new (triggerOnce: true);
        private readonly ResponseTime _down = new (triggerOnce: true);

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

        /// <summary>
        /// A change of at least HysteresisValue in either direction must persist for the response
        /// time. For example, with a hysteresis of 2 from 50, a reading of 51 is ignored and 52
        /// counts toward a rise.
        /// </summary>
        public bool Trigger(float _currentValue, bool _forceTrigger = false)
        {
            bool up = false;
            bool down = false;

            // Forcing advances both timers, so whichever completes first lets the value through.
            if (_forceTrigger)
            {
                up = _up.Trigger();
                down = _down.Trigger();
            }
            else
            {
                // reset response time to zero if direction changed
                if (_currentValue - _previousValue >= HysteresisValue)
                {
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
                    // otherwise, reset the response times to zero
                    ResetResponseTime();
                }
            }

            // On the first reading after construction _previousValue is double.MinValue, so the
            // rise branch accepts it.
            if (up | down || _previousValue == float.MinValue)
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

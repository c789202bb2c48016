namespace FanControl.Domain.Utilities
{
    // theory of operation for current implementation:
    // - There must be an up/down flip in order to change the temp
    // - If there is no flip, then the last changed temp is latched and sustained
    public class DownOnlyHysteresis
        : IHysteresis
    {
        /// <summary>
        /// Only drops need the response time; rises are applied immediately.
        /// </summary>
        private readonly ResponseTime _down = new(triggerOnce: true);

        private double _previousValue = double.MinValue;

        public int ResponseTime
        {
            get => _down.Value;
            set => _down.Value = value;
        }

        public double HysteresisValue { get; set; }

        /// <summary>
        /// Any rise passes at once. A drop passes only when it is at least HysteresisValue and the
        /// response time has elapsed; smaller drops restart the wait.
        /// </summary>
        public bool Trigger(float _currentValue, bool _forceTrigger = false)
        {
            var up = false;
            var down = false;

            // A forced trigger still waits out the down response time.
            if (_forceTrigger)
            {
                down = _down.Trigger();
            }
            else
            {
                // reset response time to zero if direction changed
                if (_currentValue > _previousValue)
                {
                    up = true;
                    _down.Reset();
                }

                else if (_previousValue - _currentValue >= HysteresisValue)
                {
                    down = _down.Trigger();
                }

                else
                {
                    // otherwise, reset the response times to zero
                    ResetResponseTime();
                }
            }

            // The sentinel check compares against float.MinValue, but the field starts at
            // double.MinValue; the first reading is still accepted because anything is greater
            // than it.
            if (up | down || _previousValue == float.MinValue)
            {
                _previousValue = _currentValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// After Reset the next reading is always accepted, because no real value equals
        /// float.MinValue.
        /// </summary>
        public void Reset()
        {
            ResetResponseTime();
            _previousValue = float.MinValue;
        }

        private void ResetResponseTime()
        {
            _down.Reset();
        }
    }
}

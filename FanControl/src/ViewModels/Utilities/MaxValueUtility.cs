/*
 * Reports whether a reading has stopped rising. Each new maximum is stored and resets the
 * ResponseTime counter, while any other reading returns that counter's trigger result.
 */
using FanControl.Domain.Utilities;

namespace FanControl.ViewModels.Utilities
{
    public class MaxValueUtility
    {
        public MaxValueUtility(int minimumConsecutiveMaxCount)
        {
            _responseTime.Value = minimumConsecutiveMaxCount;
        }
        /// <summary>
        /// 当当前值连续若干次为最大值时，返回 true
        /// </summary>
        /// <param name="value">当前值</param>
        /// <returns></returns>
        public bool IsStable(float value)
        {
            if (value > _maxValue)
            {
                _maxValue = value;
                _responseTime.Reset();
                return false;
            }
            return _responseTime.Trigger();
        }

        public float CurrentMaxValue => _maxValue;
        /// <summary>
        /// Starts at -1, so the first reading of zero or more becomes the maximum.
        /// </summary>
        private float _maxValue = -1;
        private readonly ResponseTime _responseTime = new ResponseTime(true);
    }
}

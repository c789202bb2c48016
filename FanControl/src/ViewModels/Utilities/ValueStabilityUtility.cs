/*
 * Decides whether a stream of readings has settled by feeding each reading to a linear-regression
 * trend. A Neutral trend stores the value and lets ResponseTime, whose Value is minStableCount,
 * decide the answer, while any other trend clears the stored values and resets ResponseTime.
 */
using FanControl.Domain.Utilities;
using System.Collections.Generic;

namespace FanControl.ViewModels.Utilities
{
    public class ValueStabilityUtility
    {
        private readonly LinearRegressionTrend _trend;

        private readonly ResponseTime _responseTime = new ResponseTime(false);

        private List<float> _stableValues = new List<float>();

        public ValueStabilityUtility(int minStableCount, int windowSize, float tolerance)
        {
            _responseTime.Value = minStableCount;
            _trend = new LinearRegressionTrend(windowSize, tolerance);
        }

        public bool IsStable(float? value)
        {
            // A missing reading returns false without touching the trend or the stored values.
            if (!value.HasValue)
                return false;

            if (_trend.Update(value.Value) == Trend.Neutral)
            {
                _stableValues.Add(value.Value);

                return _responseTime.Trigger();
            }

            _stableValues.Clear();
            _responseTime.Reset();

            return false;
        }

        public IReadOnlyCollection<float> StableValues
        {
            get => _stableValues;
        }

        /// <summary>
        /// Only ResponseTime is reset; the stored stable values and the trend window are kept.
        /// </summary>
        public void Reset()
        {
            _responseTime.Reset();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using FanControl.Domain.Utilities;

namespace FanControl.ViewModels.Utilities
{
    /// <summary>
    /// The direction of the last readings: the slope of a least-squares line through the last
    /// windowSize values, one step apart. A slope within the tolerance (value units per reading) is
    /// flat; until the window is full the trend is unknown.
    /// </summary>
    public class LinearRegressionTrend
    {
        private readonly int _windowSize;
        private readonly float _tolerance;
        private readonly Queue<float> _values = new Queue<float>();

        public LinearRegressionTrend(int windowSize, float tolerance)
        {
            if (windowSize < 2)
                throw new ArgumentOutOfRangeException(nameof(windowSize));

            _windowSize = windowSize;
            _tolerance = tolerance;
        }

        /// <summary>
        /// Adds a reading and returns the trend of the window that ends with it.
        /// </summary>
        public Trend Update(float value)
        {
            _values.Enqueue(value);

            while (_values.Count > _windowSize)
                _values.Dequeue();

            if (_values.Count < _windowSize)
                return Trend.Unknown;

            var slope = Slope(_values.ToArray());

            if (Math.Abs(slope) <= _tolerance)
                return Trend.Neutral;

            return slope > 0 ? Trend.Up : Trend.Down;
        }

        private static double Slope(float[] values)
        {
            var n = values.Length;
            var meanX = (n - 1) / 2.0;
            var meanY = values.Average();

            double covariance = 0;
            double variance = 0;
            for (int i = 0; i < n; i++)
            {
                covariance += (i - meanX) * (values[i] - meanY);
                variance += (i - meanX) * (i - meanX);
            }

            return covariance / variance;
        }
    }
}

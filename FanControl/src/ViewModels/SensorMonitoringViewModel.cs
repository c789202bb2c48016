/*
 * Keeps a running minimum, maximum and mean of sensor readings for binding. Each statistic starts
 * accumulating only after its property has first been read. Until any of the three getters runs,
 * Update simply overwrites all three with the latest reading. Afterwards only the statistics that
 * have been read advance and raise change notifications.
 */
using FanControl.MVVM;

namespace FanControl.ViewModels
{
	public interface ISensorMonitoring : System.ComponentModel.INotifyPropertyChanged
	{
		float MinValue { get; }
		float MaxValue { get; }
		float AverageValue { get; }
	}

	public class SensorMonitoringViewModel : ViewModel, ISensorMonitoring
	{
		private float _minValue;
		private float _maxValue;
		private float _averageValue;

		private bool _computeMinValue;
		private bool _computeMaxValue;
		private bool _computeAverageValue;

		private long _averageCount;

		public float MinValue
		{
			get
			{
				_computeMinValue = true;
				return _minValue;
			}
		}
		public float MaxValue
		{
			get
			{
				_computeMaxValue = true;
				return _maxValue;
			}
		}
		public float AverageValue
		{
			get
			{
				_computeAverageValue = true;
				return _averageValue;
			}
		}

		public void Update(float newValue)
		{
			if (!_computeMinValue && !_computeMaxValue && !_computeAverageValue)
			{
				_minValue = newValue;
				_maxValue = newValue;
				_averageValue = newValue;

				return;
			}

			if (_computeMinValue && newValue < _minValue)
			{
				_minValue = newValue;
				RaisePropertyChanged(nameof(MinValue));
			}

			if (_computeMaxValue && newValue > _maxValue)
			{
				_maxValue = newValue;
				RaisePropertyChanged(nameof(MaxValue));
			}

			if (_computeAverageValue)
			{
				_averageValue = UpdateAverage(ref _averageCount, _averageValue, newValue);
				RaisePropertyChanged(nameof(AverageValue));
			}
		}

		/// <summary>
		/// Incremental mean: the count starts at zero, so the first accumulating update replaces
		/// the seeded value. For example, readings 20 then 30 give 20, then 20 + (30 − 20)/2 = 25.
		/// </summary>
		private static float UpdateAverage(ref long currentCount, float currentAverage, float newValue)
		{
			var count = ++currentCount;

			return currentAverage + (newValue - currentAverage) / count;
		}
	}
}

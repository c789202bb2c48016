/*
 * Exposes an observable collection of sensor items as sensor sources by mapping each item through
 * a selector. Collection changes are relayed as AvailableSensorsChanged until Dispose
 * unsubscribes. The single-type form passes an identity selector for items that already are
 * sources.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FanControl.ViewModels.Utilities
{
	public class SensorRepository<T> : SensorRepository<T, T> where T : ISensorSource
	{
		public SensorRepository(ObservableCollection<T> sensors) : base(sensors, x => x)
		{

		}
	}

	public class SensorRepository<T, U> : ISensorRepository, IDisposable
		where T : ISensorId where U : ISensorSource
	{
		private ObservableCollection<T> _sensors;
		private readonly Func<T, U> _selector;

		public SensorRepository(ObservableCollection<T> sensors, Func<T, U> selector)
		{
			_sensors = sensors;
			_selector = selector;

			_sensors.CollectionChanged += FanSensors_CollectionChanged;
		}

		private void FanSensors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			AvailableSensorsChanged?.Invoke();
		}

		public event Action? AvailableSensorsChanged;

		public void Dispose()
		{
			_sensors.CollectionChanged -= FanSensors_CollectionChanged;
		}

		public U? Get(ISensorId id)
		{
			// Matches by reference identity, so only the exact instance in the collection is
			// found, not an equal copy.
			var sensor = _sensors.FirstOrDefault(x => ReferenceEquals(x, id));

			if (sensor == null)
			{
				return default;
			}

			return _selector(sensor);
		}

		public IEnumerable<U> GetAll()
		{
			// Deferred: the selector reruns on every enumeration against the current collection
			// contents.
			return _sensors.Select(_selector);
		}

		ISensorSource? ISensorRepository.Get(ISensorId id)
		{
			return Get(id);
		}

		IEnumerable<ISensorSource> ISensorRepository.GetAll()
		{
			return GetAll().Cast<ISensorSource>();
		}
	}
}

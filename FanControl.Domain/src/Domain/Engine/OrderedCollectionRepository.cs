/*
 * Lookup over an ordered collection of sensors that matches by Identifier and raises
 * AvailableEntitiesChanged on any collection change. MixSensor and OffsetSensor re-resolve their
 * sources on that event. SensorRepository is the concrete form for configured sensors.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static FanControl.Domain.Utilities.Extensions;

namespace FanControl.Domain.Engine
{
    public class OrderedCollectionRepository<T> : ISensorRepository<T> where T : IConfiguredSensor<ISensorConfig>
    {
        #region private fields

        protected readonly IReadOnlyOrderedCollection<T> _sensors;

        #endregion

        #region constructor

        public OrderedCollectionRepository(IReadOnlyOrderedCollection<T> sensors)
        {
            _sensors = sensors ?? throw new ArgumentNullException(nameof(sensors));
            _sensors.CollectionChanged += OnCollectionChanged;
        }

        #endregion

        public event Action AvailableEntitiesChanged;

        private void OnCollectionChanged(OrderedCollectionChangedEventArgs args)
        {
            // The event args are ignored, so additions, removals and reorders all raise the event.
            AvailableEntitiesChanged?.Invoke();
        }

        public T Get(ISensorId id)
        {
            if (id == null)
                return default;
            // Matches on Identifier. Custom sensors derive it from their type and nickname, so
            // after a rename the old id no longer resolves. The first match wins, and the result
            // is default, null for these types, when the id is null or nothing matches.
            return _sensors.FirstOrDefault(s => s.Identifier == id.Identifier);
        }

        public IEnumerable<T> GetAll()
        {
            // The array copy lets callers enumerate while the collection changes.
            return _sensors.ToArray();
        }

        public void Dispose()
        {
            _sensors.CollectionChanged -= OnCollectionChanged;
        }
    }

    public class SensorRepository : OrderedCollectionRepository<IConfiguredSensor<ISensorConfig>>
    {
        public SensorRepository(IReadOnlyOrderedCollection<IConfiguredSensor<ISensorConfig>> sensors) : base(sensors)
        {
        }
    }
}

/*
 * Presents an observable collection as a sensor repository and forwards every collection change to
 * AvailableEntitiesChanged. The two-type form stores id entities and turns a matching one into a
 * sensor through the selector. The one-type form stores the sensors themselves and uses an
 * identity selector.
 */
using FanControl.Domain;
using FanControl.Domain.Utilities;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace FanControl.ViewModels.Utilities
{
    public class ObservableSensorRepository<TSensor> : ObservableSensorRepository<TSensor, TSensor>
        where TSensor : ISensorSource
    {
        public ObservableSensorRepository(ObservableCollection<TSensor> sensors)
            : base(sensors, x => x)
        {

        }
    }

    public class ObservableSensorRepository<TSensor, TId> : ISensorRepository<TSensor>
        where TSensor : ISensorSource
        where TId : ISensorId
    {
        private readonly Func<TId, TSensor> _selector;
        private ObservableCollection<TId> _sensors;

        public ObservableSensorRepository(ObservableCollection<TId> sensors, Func<TId, TSensor> selector)
        {
            _sensors = sensors;
            _selector = selector;
            _sensors.CollectionChanged += Sensors_CollectionChanged;
        }

        private void Sensors_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            AvailableEntitiesChanged?.Invoke();
        }

        public event Action? AvailableEntitiesChanged;

        public void Dispose()
        {
            _sensors.CollectionChanged -= Sensors_CollectionChanged;
        }

        /// <summary>
        /// The first entity that IsEquivalentTo the id wins. With no match, default is returned and
        /// the selector is not called.
        /// </summary>
        public TSensor? Get(ISensorId id)
        {
            var idEntity = _sensors.FirstOrDefault(x => x.IsEquivalentTo(id));

            if (idEntity == null)
                return default;

            return _selector(idEntity);
        }

        public IEnumerable<TSensor> GetAll()
        {
            // This is a lazy projection: the selector runs again on each enumeration over the
            // collection's current contents. Changing the collection during an enumeration throws.
            return _sensors.Select(_selector);
        }
    }
}

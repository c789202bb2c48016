/*
 * Adapts observable collections to repository interfaces. Each repository subscribes to its
 * collection's CollectionChanged in the constructor, raises AvailableEntitiesChanged on every
 * change, and unsubscribes in Dispose. The sensor repository looks items up by UniqueId and turns
 * stored items into sensors through a selector; the single-type variant uses the identity
 * selector.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace FanControl.ViewModels.Utilities
{
    /// <summary>
    /// Repository that implements IFanCurveRepository interface using observable collection
    /// </summary>
    partial class ObservableFanCurveRepository : IFanCurveRepository<IFanCurveCommand>
    {
        ObservableCollection<IFanCurveViewModel> _fanCurves;
        public ObservableFanCurveRepository(ObservableCollection<IFanCurveViewModel> fanCurves)
        {
            _fanCurves = fanCurves;
            // The collection holds a reference to this handler, so until Dispose runs the
            // repository stays reachable from the collection and keeps raising events.
            _fanCurves.CollectionChanged += FanCurves_CollectionChanged;
        }

        private void FanCurves_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            AvailableEntitiesChanged?.Invoke();
        }

        public event Action? AvailableEntitiesChanged;

        public void Dispose()
        {
            _fanCurves.CollectionChanged -= FanCurves_CollectionChanged;
        }

        /// <summary>
        /// The live collection is returned rather than a copy, so callers see later additions.
        /// </summary>
        public IEnumerable<IFanCurveCommand> GetAll() => _fanCurves;
    }

    /// <summary>
    /// Repository that implements ISensorRepository interface using observable collection
    /// </summary>
    public class ObservableSensorRepository<TSensor> : ObservableSensorRepository<TSensor, TSensor> where TSensor : ISensorSource
    {
        public ObservableSensorRepository(ObservableCollection<TSensor> sensors) : base(sensors, x => x) { }
    }

    public class ObservableSensorRepository<TSensor, TId> : ISensorRepository<TSensor> where TSensor : ISensorSource where TId : ISensorId
    {
        ObservableCollection<TId> _sensors;
        private readonly Func<TId, TSensor> _selector;

        public ObservableSensorRepository(ObservableCollection<TId> sensors, Func<TId, TSensor> selector)
        {
            _sensors = sensors;
            _selector = selector;
            _sensors.CollectionChanged += FanSensors_CollectionChanged;
        }

        private void FanSensors_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            AvailableEntitiesChanged?.Invoke();
        }

        public event Action? AvailableEntitiesChanged;

        public void Dispose()
        {
            _sensors.CollectionChanged -= FanSensors_CollectionChanged;
        }

        public TSensor? Get(ISensorId id)
        {
            // The first match by UniqueId wins, so later duplicates are never returned. A missing
            // id gives default, which is null when TSensor is a reference type.
            var element = _sensors.FirstOrDefault(x => x.UniqueId == id.UniqueId);

            if (element == null)
                return default;

            return _selector(element);
        }

        /// <summary>
        /// Projects each stored item through the selector lazily, on every enumeration.
        /// </summary>
        public IEnumerable<TSensor> GetAll() => _sensors.Select(_selector);
    }
}

/*
 * Merges several sensor repositories into one lookup. Get asks each added repository in the order
 * it was added and returns the first non-null sensor, while GetAll joins all of their sensors into
 * one array built at call time. The AvailableEntitiesChanged event of each added repository is
 * raised again through this object's own event. Collections passed to AddCollection are wrapped in
 * a SensorRepository that this class owns and disposes, and Dispose unsubscribes from every source
 * and empties both lists.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Engine
{
    public class CompositeSensorRepository : ISensorRepository<IConfiguredSensor<ISensorConfig>>, IDisposable
    {
        private readonly List<ISensorRepository<IConfiguredSensor<ISensorConfig>>> _repositories = new List<ISensorRepository<IConfiguredSensor<ISensorConfig>>>();
        /// <summary>
        /// Holds only the wrappers built by AddCollection, so Dispose disposes those and leaves
        /// repositories passed in from outside alone.
        /// </summary>
        private readonly List<SensorRepository> _internalRepositories = new List<SensorRepository>();

        private Action? _AvailableEntitiesChanged;
        public event Action? AvailableEntitiesChanged
        {
            add
            {
                _AvailableEntitiesChanged += value;
            }
            remove
            {
                _AvailableEntitiesChanged -= value;
            }
        }

        public void AddRepository(ISensorRepository<IConfiguredSensor<ISensorConfig>> repository)
        {
            if (repository == null)
                return;

            _repositories.Add(repository);

            repository.AvailableEntitiesChanged += OnSourceChanged;
        }

        private void OnSourceChanged()
        {
            _AvailableEntitiesChanged?.Invoke();
        }

        public IConfiguredSensor<ISensorConfig>? Get(ISensorId id)
        {
            if (id == null) return null;

            // The order of addition is the priority: if two repositories know the same id, the one
            // added first wins.
            foreach (var r in _repositories)
            {
                var s = r.Get(id);
                if(s != null)
                    return s;
            }

            return null;
        }

        public IEnumerable<IConfiguredSensor<ISensorConfig>> GetAll()
        {
            // ToArray takes a snapshot, so later changes in a source do not show up in a result
            // already returned.
            return _repositories.SelectMany(r => r.GetAll()).ToArray();
        }

        internal void AddCollection(Interfaces.IReadOnlyOrderedCollection<IConfiguredSensor<ISensorConfig>> tempSensors)
        {
            var r = new SensorRepository(tempSensors);
            AddRepository(r);

            _internalRepositories.Add(r);
        }

        public void Dispose()
        {
            foreach (var r in _repositories)
                r.AvailableEntitiesChanged -= OnSourceChanged;
            _repositories.Clear();

            foreach (var r in _internalRepositories)
                r.Dispose();
            _internalRepositories.Clear();
        }
    }
}

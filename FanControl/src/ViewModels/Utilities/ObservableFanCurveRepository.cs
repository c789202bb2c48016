/*
 * Exposes an observable collection of fan curve view models as a fan curve repository.
 * AvailableEntitiesChanged is raised on any add, remove, move, replace or reset of the collection.
 * Get returns the first curve that IsEquivalentTo the id. GetAll returns the collection itself, so
 * callers see later changes.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using FanControl.Domain.Utilities;

namespace FanControl.ViewModels.Utilities
{
    internal class ObservableFanCurveRepository : IFanCurveRepository<IFanCurveCommand>
    {
        private ObservableCollection<IFanCurveViewModel> _fanCurves;

        public ObservableFanCurveRepository(ObservableCollection<IFanCurveViewModel> fanCurves)
        {
            _fanCurves = fanCurves;
            _fanCurves.CollectionChanged += FanCurves_CollectionChanged;
        }

        private void FanCurves_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            AvailableEntitiesChanged?.Invoke();
        }

        public event Action? AvailableEntitiesChanged;

        /// <summary>
        /// Unsubscribing stops the collection from keeping this repository alive and from raising
        /// its event.
        /// </summary>
        public void Dispose()
        {
            _fanCurves.CollectionChanged -= FanCurves_CollectionChanged;
        }

        /// <summary>
        /// The curve with the same name, or null when there is none.
        /// </summary>
        public IFanCurveCommand Get(IFanCurveId id)
        {
            return _fanCurves.FirstOrDefault(x => x.IsEquivalentTo(id));
        }

        public IEnumerable<IFanCurveCommand> GetAll()
        {
            return _fanCurves;
        }
    }
}

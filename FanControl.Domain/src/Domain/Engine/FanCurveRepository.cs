/*
 * Lookup over the ordered collection of fan curves. Any change to the collection is forwarded as
 * AvailableEntitiesChanged, so dependents can re-resolve their references. Curves are matched by
 * Name, and GetAll returns an array copy.
 */
using FanControl.Domain.FanCurves;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static FanControl.Domain.Utilities.Extensions;

namespace FanControl.Domain.Engine
{
    public class FanCurveRepository : IFanCurveRepository<IConfiguredFanCurve<IFanCurveConfig>>
    {
        private OrderedCollection<BaseFanCurve> _fanCurves;

        public event Action AvailableEntitiesChanged;

        public FanCurveRepository(OrderedCollection<BaseFanCurve> fanCurves)
        {
            _fanCurves = fanCurves ?? throw new ArgumentNullException(nameof(fanCurves));
            _fanCurves.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// The event args are ignored, so every kind of collection change raises the event.
        /// </summary>
        private void OnCollectionChanged(OrderedCollectionChangedEventArgs args)
        {
            AvailableEntitiesChanged?.Invoke();
        }

        public IConfiguredFanCurve<IFanCurveConfig> Get(IFanCurveId selectedFanCurve)
        {
            if (selectedFanCurve == null)
                return null;
            // Returns the first curve, in collection order, whose Name equals the id's name, or
            // null if none matches.
            return _fanCurves.FirstOrDefault(fc => fc.Name == selectedFanCurve.Name);
        }

        public IEnumerable<IConfiguredFanCurve<IFanCurveConfig>> GetAll()
        {
            // ToArray copies the collection, so later changes to it do not alter the returned
            // sequence.
            return _fanCurves.ToArray();
        }

        public void Dispose()
        {
            // Detaches the handler so the collection no longer calls this repository.
            _fanCurves.CollectionChanged -= OnCollectionChanged;
        }
    }
}

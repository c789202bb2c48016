/*
 * Holds the current fan curves, which UpdateFanCurves replaces as a whole before raising
 * AvailableFanCurveChanged. Get matches by Name and returns the first hit, or null if none
 * matches.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain
{
    public class FanCurveRepository : IFanCurveRepository
    {
        /// <summary>
        /// Null until UpdateFanCurves runs, so Get and GetAll throw on this null source before the
        /// first update.
        /// </summary>
        private IReadOnlyCollection<IFanCurveCommand> _fanCurves = null;

        public event Action AvailableFanCurveChanged;

        public IFanCurveCommand Get(IFanCurveId selectedFanCurve)
        {
            return _fanCurves
                .FirstOrDefault(fc => fc.Name == selectedFanCurve.Name);
        }

        public IEnumerable<IFanCurveId> GetAll()
        {
            return _fanCurves.ToArray();
        }

        public void UpdateFanCurves(IReadOnlyCollection<IFanCurveCommand> fanCurves)
        {
            _fanCurves = fanCurves;

            AvailableFanCurveChanged?.Invoke();
        }
    }
}

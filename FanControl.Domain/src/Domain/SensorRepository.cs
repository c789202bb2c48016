/*
 * Holds the latest backend sensor list, which UpdateSensors replaces as a whole before raising
 * AvailableSensorsChanged. Get looks sensors up by Identifier.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain
{
    public class SensorRepository : ISensorRepository
    {
        /// <summary>
        /// Null until UpdateSensors runs, so Get and GetAll throw before the first update.
        /// </summary>
        private IReadOnlyCollection<IBackendSensor> _sensors = null;

        public event System.Action AvailableSensorsChanged;

        public ISensorSource Get(ISensorId id)
        {
            return _sensors
                .FirstOrDefault(s => s.Identifier == id.Identifier);
        }

        public IEnumerable<ISensorSource> GetAll()
        {
            return _sensors.ToArray();
        }

        public void UpdateSensors(IReadOnlyCollection<IBackendSensor> sensors)
        {
            _sensors = sensors;

            AvailableSensorsChanged?.Invoke();
        }
    }
}

using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Utilities
{
    /// <summary>
    /// Works out which hardware sensors a saved config expects, so that a start or refresh can
    /// wait for them.
    /// </summary>
    public static class SensorExpectationUtility
    {
        public static IReadOnlyCollection<ISensorId> GetNonCustomSensorsUsedByCurrentConfig(SerializableFanControlConfig config)
        {
            return BuildSensorSet(config.GetAllSensorIdentifiers(), config.CustomSensors);
        }

        /// <summary>
        /// The used identifiers once each, leaving out empty ones and those of custom sensors,
        /// which no hardware provides.
        /// </summary>
        public static IReadOnlyCollection<ISensorId> BuildSensorSet(IEnumerable<ISensorId> usedSensors, IEnumerable<ISensorId> customSensors)
        {
            var custom = customSensors.Where(c => c != null).ToArray();
            return usedSensors
                .Where(s => !string.IsNullOrEmpty(s?.Identifier) && !custom.Any(c => c.IsEquivalentTo(s)))
                .GroupBy(s => s.Identifier)
                .Select(g => g.First())
                .ToArray();
        }
    }
}

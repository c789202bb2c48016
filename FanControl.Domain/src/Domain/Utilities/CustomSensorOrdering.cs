/*
 * Orders sensor configs by descending weight. Each identifier starts at zero, and
 * UpdateWeightsRecursive adjusts the weights once for every config. Duplicate identifiers make
 * ToDictionary throw an ArgumentException.
 */
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Utilities
{
    public static partial class CustomSensorOrdering
    {
        public static IEnumerable<ISensorConfig> OrderBySensorDependencies(IEnumerable<ISensorConfig> sensorConfigs)
        {
            var weights = sensorConfigs.ToDictionary(x => x.Identifier, _ => 0);
            foreach (var sensorConfig in sensorConfigs)
            {
                UpdateWeightsRecursive(weights, sensorConfig, sensorConfigs, 1);
            }

            // OrderByDescending is stable, so configs with equal weights keep their input order;
            // the result is evaluated lazily.
            return sensorConfigs.OrderByDescending(x => weights[x.Identifier]);
        }
    }
}

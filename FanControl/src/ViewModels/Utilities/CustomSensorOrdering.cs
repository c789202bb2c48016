/*
 * Orders sensor configs by dependency weight, highest first, with weights raised by a recursive
 * helper.
 */
using System.Collections.Generic;
using System.Linq;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels.Utilities
{
    public static partial class CustomSensorOrdering
    {
        public static IEnumerable<ISensorConfig> OrderBySensorDependencies(IEnumerable<ISensorConfig> sensorConfigs)
        {
            // Every identifier starts at weight 0; duplicate identifiers make ToDictionary throw
            // ArgumentException.
            var weights = sensorConfigs.ToDictionary(x => x.Identifier, _ => 0);

            foreach (var sensorConfig in sensorConfigs)
            {
                UpdateWeightsRecursive(weights, sensorConfig, sensorConfigs, 1);
            }

            // OrderByDescending is stable, so configs with equal weight keep their input order.
            return sensorConfigs.OrderByDescending(x => weights[x.Identifier]);
        }
    }
}

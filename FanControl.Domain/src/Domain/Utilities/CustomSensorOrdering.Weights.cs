using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Utilities
{
    public static partial class CustomSensorOrdering
    {
        /// <summary>
        /// Raises every sensor the config reads from, directly or through other custom sensors, to
        /// at least the given weight, so a source comes before the sensors built on it. Sources
        /// that are not custom sensors of the list are skipped; a loop stops once the weight passes
        /// the number of sensors.
        /// </summary>
        private static void UpdateWeightsRecursive(Dictionary<string, int> weights, ISensorConfig sensorConfig, IEnumerable<ISensorConfig> sensorConfigs, int weight)
        {
            if (weight > weights.Count)
                return;

            foreach (var source in GetSources(sensorConfig))
            {
                var dependency = sensorConfigs.FirstOrDefault(x => x.Identifier == source?.Identifier);
                if (dependency == null)
                    continue;

                weights[dependency.Identifier] = Math.Max(weights[dependency.Identifier], weight);
                UpdateWeightsRecursive(weights, dependency, sensorConfigs, weight + 1);
            }
        }

        private static IEnumerable<ISensorId> GetSources(ISensorConfig sensorConfig) => sensorConfig switch
        {
            ITempSource tempSource => new[] { tempSource.SelectedTempSource },
            IMixSensorConfig mix => mix.SelectedSensors ?? Enumerable.Empty<ISensorId>(),
            _ => Enumerable.Empty<ISensorId>(),
        };
    }
}

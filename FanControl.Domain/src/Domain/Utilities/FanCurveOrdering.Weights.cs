using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Utilities
{
    public static partial class FanCurveOrdering
    {
        /// <summary>
        /// Raises every curve a mix curve reads from, directly or through other mix curves, to at
        /// least the given weight, so a curve comes before the mixes built on it. Names that match
        /// no curve of the list are skipped; a loop stops once the weight passes the number of
        /// curves.
        /// </summary>
        private static void UpdateWeightsRecursive(Dictionary<string, int> weights, IFanCurveId fanCurve, IEnumerable<IFanCurveId> fanCurves, int weight)
        {
            if (weight > weights.Count)
                return;

            foreach (var source in GetSources(fanCurve))
            {
                var dependency = fanCurves.FirstOrDefault(x => x.Name == source?.Name);
                if (dependency == null)
                    continue;

                var name = dependency.Name ?? string.Empty;
                weights[name] = Math.Max(weights[name], weight);
                UpdateWeightsRecursive(weights, dependency, fanCurves, weight + 1);
            }
        }

        private static IEnumerable<IFanCurveId> GetSources(IFanCurveId fanCurve) => fanCurve switch
        {
            IMixFanCurveConfig mix => mix.SelectedFanCurves ?? Enumerable.Empty<IFanCurveId>(),
            IMixFanCurveLegacy legacyMix => new[] { legacyMix.SelectedFanCurveA, legacyMix.SelectedFanCurveB },
            _ => Enumerable.Empty<IFanCurveId>(),
        };
    }
}

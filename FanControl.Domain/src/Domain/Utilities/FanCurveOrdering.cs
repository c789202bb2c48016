using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Utilities
{
    public static partial class FanCurveOrdering
    {
        public static IEnumerable<IFanCurveId> OrderByFanCurveDependencies(IEnumerable<IFanCurveId> fanCurves)
        {
            // A missing name counts as empty, so two unnamed curves collide and ToDictionary
            // throws.
            var weights = fanCurves.ToDictionary(x => x.Name ?? string.Empty, _ => 0);

            foreach (var fanCurve in fanCurves)
            {
                UpdateWeightsRecursive(weights, fanCurve, fanCurves, 1);
            }

            // Curves with higher weight, the ones others depend on, come out first.
            return fanCurves.OrderByDescending(x => weights[x.Name ?? string.Empty]);
        }
    }
}

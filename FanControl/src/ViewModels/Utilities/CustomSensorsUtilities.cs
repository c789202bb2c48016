/*
 * Walks a sensor's source chain, recursing into each mix sensor's selected sensors and each
 * temperature source's selected source, and returns true once any identifier along it equals the
 * root's.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels.Utilities
{
    public static class CustomSensorsUtilities
    {
        public static bool SensorContainsLoop(ISensorId sensor, ISensorId root)
        {
            if (sensor is IMixSensorConfig mix)
            {
                if (mix.Identifier == root.Identifier) return true;
                foreach (var s in mix.SelectedSensors)
                    if (SensorContainsLoop(s, root)) return true;
            }
            else if (sensor is ISensorConfig s && s is ITempSource tmpSrc)
            {
                if (s.Identifier == root.Identifier) return true;
                else return SensorContainsLoop(tmpSrc.SelectedTempSource, root);
            }
            // Sensors of any other kind end the walk without a match.
            return false;
        }
    }
}

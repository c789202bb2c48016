using System.Collections.Generic;
using System.Linq;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;

namespace FanControl.ViewModels.Utilities
{
    public static partial class DonationUsageCounter
    {
        /// <summary>
        /// Adds the curves an enabled control uses (its curve, the curves a mix curve takes in and, through a
        /// sync curve, the curves of the control it follows) and the sensors they read (through custom sensors
        /// down to the sensors these read). Each control, curve, custom sensor and sensor is counted once.
        /// </summary>
        private static void CountCurvesAndSensors(ControlViewModel control, ref HashSet<ControlViewModel> visitedControls, List<IFanCurveViewModel> curves, List<ISensorId> sources, List<ISensorId> visitedCustomSensors)
        {
            if (!control.Enable || !visitedControls.Add(control))
                return;

            CountCurve(control.SelectedFanCurve, control, ref visitedControls, curves, sources, visitedCustomSensors);
        }

        private static void CountCurve(IFanCurveId fanCurve, ControlViewModel control, ref HashSet<ControlViewModel> visitedControls, List<IFanCurveViewModel> curves, List<ISensorId> sources, List<ISensorId> visitedCustomSensors)
        {
            // A mix curve may hold the curve by its name only.
            var curve = fanCurve as IFanCurveViewModel ?? control.FanCurves.FirstOrDefault(x => x.Name == fanCurve?.Name);
            if (curve == null || curves.Contains(curve))
                return;

            curves.Add(curve);

            switch (curve)
            {
                case ITempSource tempSource:
                    CountSensor(tempSource.SelectedTempSource, sources, visitedCustomSensors);
                    break;
                case IMixFanCurveConfig mix:
                    foreach (var mixed in mix.SelectedFanCurves)
                        CountCurve(mixed, control, ref visitedControls, curves, sources, visitedCustomSensors);
                    break;
                case ISyncFanCurveConfig sync when sync.SelectedControl is ControlViewModel followed:
                    CountCurvesAndSensors(followed, ref visitedControls, curves, sources, visitedCustomSensors);
                    break;
            }
        }

        private static void CountSensor(ISensorId sensor, List<ISensorId> sources, List<ISensorId> visitedCustomSensors)
        {
            if (sensor?.Identifier == null)
                return;

            switch (sensor)
            {
                case ITempSource custom:
                    if (Visit(sensor, visitedCustomSensors))
                        CountSensor(custom.SelectedTempSource, sources, visitedCustomSensors);
                    break;
                case IMixSensorConfig mix:
                    if (Visit(sensor, visitedCustomSensors))
                        foreach (var mixed in mix.SelectedSensors)
                            CountSensor(mixed, sources, visitedCustomSensors);
                    break;
                default:
                    Visit(sensor, sources);
                    break;
            }
        }

        private static bool Visit(ISensorId sensor, List<ISensorId> visited)
        {
            if (visited.Any(x => x.Identifier == sensor.Identifier))
                return false;

            visited.Add(sensor);
            return true;
        }
    }
}

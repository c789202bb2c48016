/*
 * Counts how much of a configuration is in use. Each non-null, distinct control is passed to
 * CountCurvesAndSensors along with one shared set of collections, so curves and sources gather
 * across all controls. The first tuple item comes from the controls themselves, the second from
 * the gathered curves and the third from the gathered sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;

namespace FanControl.ViewModels.Utilities
{
    public static partial class DonationUsageCounter
    {
        public static (int sensorCount, int linearCurves, int pidCurvesCount) Count(IEnumerable<ControlViewModel> controls)
        {
            if (controls is null) throw new ArgumentNullException(nameof(controls));

            var visitedControls = new HashSet<ControlViewModel>();
            var curves = new List<IFanCurveViewModel>();
            var sources = new List<ISensorId>();
            var visitedCustomSensors = new List<ISensorId>();

            var configControls = controls.Where(c => c != null).Distinct().ToArray();

            foreach (var control in configControls)
            {
                CountCurvesAndSensors(control, ref visitedControls, curves, sources, visitedCustomSensors);
            }

            // Enabled controls that share an identifier count once, and each enabled control
            // without one counts on its own. For example, enabled controls with ids A, A and B
            // plus two with null ids give 2 + 2 = 4.
            int controlSensorCount =
                configControls.Where(control => control.Enable && control.Identifier != null).Select(control => control.Identifier).Distinct().Count()
                + configControls.Count(control => control.Enable && control.Identifier == null);

            return (controlSensorCount, curves.Count, sources.Count);
        }
    }
}

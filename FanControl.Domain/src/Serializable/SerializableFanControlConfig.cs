/*
 * Root configuration that holds lists of fan curves, controls, fan sensors, custom sensors and
 * temperature sensors, each starting empty. GetAllSensorIdentifiers collects the sensor
 * identifiers the configuration refers to and drops nulls.
 */
using System.Collections.Generic;
using FanControl.Serializable.Interfaces;
using System.Linq;

namespace FanControl.Serializable;

public class SerializableFanControlConfig : IFanControlConfig
{
    public IReadOnlyList<IFanCurveId> FanCurves { get; set; } = new List<IFanCurveId>();

    public IReadOnlyList<IControlConfig> Controls { get; set; } = new List<IControlConfig>();

    public IReadOnlyList<ISensorConfig> FanSensors { get; set; } = new List<ISensorConfig>();

    public IReadOnlyList<ISensorConfig> CustomSensors { get; set; } = new List<ISensorConfig>();

    public IReadOnlyList<ISensorConfig> TemperatureSensors { get; set; } = new List<ISensorConfig>();

    public IReadOnlyList<ISensorId> GetAllSensorIdentifiers()
        => GetAllSensorIdentifiersForValidationInternal().Where(x => x != null).ToList();

    private IEnumerable<ISensorId> GetAllSensorIdentifiersForValidationInternal()
    {
        foreach (var item in FanCurves)
        {
            // Only curves that expose a temperature source contribute; a curve type without one,
            // such as the flat curve, adds nothing.
            if (item is ITempSource temp)
            {
                yield return temp.SelectedTempSource;
            }
        }

        // Controls and fan sensors are yielded as identifiers themselves, while custom sensors
        // below contribute only the sensors they refer to.
        foreach (var item in Controls)
        {
            yield return item;
        }

        foreach (var item in FanSensors)
        {
            yield return item;
        }

        foreach (var item in CustomSensors)
        {
            if (item is ITempSource temp)
            {
                yield return temp.SelectedTempSource;
                // A custom sensor with a temperature source reports only that source, even if it
                // is also a mix sensor.
                continue;
            }

            if (item is IMixSensorConfig mix)
            {
                // A mix sensor with no selected list is skipped rather than enumerated.
                if (mix.SelectedSensors != null)
                {
                    foreach (var subSensor in mix.SelectedSensors)
                    {
                        yield return subSensor;
                    }
                }
            }
        }
    }
}

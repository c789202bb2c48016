/*
 * A sensor source that combines several selected sensors by average, maximum or minimum.
 */
using System.Collections.Generic;

namespace FanControl.Serializable.Interfaces;

public enum SensorMixFunction
{
    Average,
    Max,
    Min
}

public interface IMixSensor : ISensorSource
{
    SensorMixFunction SelectedMixFunction { get; set; }
    IEnumerable<ISensorSource> SelectedSensors { get; }
}

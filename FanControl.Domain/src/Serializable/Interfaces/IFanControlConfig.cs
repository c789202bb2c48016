/*
 * The top-level serializable config. It holds temperature and fan sensor configs, fan curves by
 * id, controls and custom sensors, each as a settable read-only list.
 */
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;

namespace FanControl.Serializable.Interfaces
{
    public interface IFanControlConfig
    {
        IReadOnlyList<ISensorConfig> TemperatureSensors { get; set; }
        IReadOnlyList<ISensorConfig> FanSensors { get; set; }
        IReadOnlyList<IFanCurveId> FanCurves { get; set; }
        IReadOnlyList<IControlConfig> Controls { get; set; }
        IReadOnlyList<ISensorConfig> CustomSensors { get; set; }
    }
}

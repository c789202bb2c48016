/*
 * Time average and offset sensor configs, each built on a selected temperature source with its own
 * time or offset setting.
 */
using System;

namespace FanControl.Serializable.Interfaces
{
    public interface ITimeAverageSensorConfig : ITempSource, ISensorConfig, ISensorId, IHidden
    {
        int SelectedTime { get; }
    }

    public interface IOffsetSensorConfig : ITempSource, ISensorConfig, ISensorId, IHidden
    {
        double Offset { get; }
        bool Proportional { get; }
    }
}

/*
 * Sensor configuration that adds a reference to a selected temperature source.
 */
namespace FanControl.Serializable.Interfaces;

public interface ITempSourceCustomSensor : ISensorConfig, ISensorId, IHidden
{
    ISensorId SelectedTempSource { get; }
}

/*
 * Sensor configuration whose only added setting is a file name.
 */
namespace FanControl.Serializable.Interfaces;

public interface IFileSensorConfigLegacy : ISensorConfig, ISensorId, IHidden
{
    string FileName { get; }
}

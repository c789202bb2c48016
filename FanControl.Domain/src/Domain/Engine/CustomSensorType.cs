/*
 * The custom sensor kinds the engine can create.
 */
namespace FanControl.Domain.Engine
{
    public enum CustomSensorType
    {
        Mix,
        TimeAverage,
        File,
        Offset
    }
}

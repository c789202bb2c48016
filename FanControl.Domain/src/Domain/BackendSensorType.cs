/*
 * Sensor kinds a backend can expose. Unsupported is the first value, so it is the default.
 */
namespace FanControl.Domain
{
    public enum BackendSensorType
    {
        Unsupported,
        Control,
        RPM,
        Temperature,
        UsagePercent,
        Frequency,
        Voltage,
        Power,
        Data
    }
}

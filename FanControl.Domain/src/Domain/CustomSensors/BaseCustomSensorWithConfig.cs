/*
 * Keeps a typed configuration for custom sensors; UpdateConfig swaps it, runs a subclass hook,
 * then refreshes through Update.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.CustomSensors;

public abstract class BaseCustomSensorWithConfig<TConfig> :
    BaseCustomSensor,
    IConfigurableCustomSensor<TConfig>
    where TConfig : ISensorConfig
{
    public BaseCustomSensorWithConfig(TConfig sensorConfig)
        : base(sensorConfig)
    {
        Config = sensorConfig;
    }

    public new TConfig Config { get; private set; }

    public void UpdateConfig(TConfig value)
    {
        // Set first so the hook and Update both read the new config.
        Config = value;

        OnUpdateConfig(value);
        Update();
    }

    protected virtual void OnUpdateConfig(TConfig config)
    {
        Update();
    }
}

/*
 * Presents a fan sensor as a configurable sensor whose values are shown in RPM, loading its
 * settings from the sensor's config and returning itself as that config when serialized.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class FanSensorViewModel : ConfigurableSensorViewModel<ISensorConfig>
{
    public FanSensorViewModel(IDispatcher dispatcher, IConfigurableSensor<ISensorConfig> sensor, IApplicationClock applicationClock)
        : base(dispatcher, sensor, applicationClock)
    {
        UpdateFromConfig(sensor.Config);
    }

    protected override string Unit => "RPM";

    protected override ISensorConfig SerializeConfig()
    {
        return this;
    }
}

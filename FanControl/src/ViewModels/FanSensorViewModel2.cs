/*
 * Presents a configurable fan sensor through the shared sensor view model, labelling its readings
 * in RPM.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public class FanSensorViewModel2 : ConfigurableSensorViewModel<ISensorConfig>
{
    public FanSensorViewModel2(IDispatcher dispatcher, IConfigurableSensor<ISensorConfig> sensor, IApplicationClock applicationClock)
        : base(dispatcher, sensor, applicationClock) { }

    protected override string Unit => "RPM";

    protected override ISensorConfig SerializeConfig()
    {
        // The view model itself serves as the config object handed back.
        return this;
    }
}

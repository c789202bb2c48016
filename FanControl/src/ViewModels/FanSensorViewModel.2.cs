/*
 * Presents a fan sensor as an RPM view model that loads its state from the sensor's config on
 * construction and serializes by returning itself.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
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
            // This compiles only because the class inherits or implements ISensorConfig.
            return this;
        }
    }
}

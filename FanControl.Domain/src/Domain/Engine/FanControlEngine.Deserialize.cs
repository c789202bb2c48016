using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain.Engine
{
    public partial class FanControlEngine
    {
        /// <summary>
        /// Applies each saved fan sensor config to the live sensor with its identifier; a saved
        /// sensor the hardware no longer has is reported, and live sensors not in the config get
        /// default settings.
        /// </summary>
        private IEnumerable<Error> DeserializeFans(IReadOnlyList<ISensorConfig> fanSensors)
        {
            var errors = new List<Error>();

            foreach (var fanSensorConfig in fanSensors)
            {
                var fanSensor = _speedSensors.FirstOrDefault(s => s.Identifier == fanSensorConfig.Identifier);

                if (fanSensor == null)
                    errors.Add(new Error(ErrorType.MissingFanSensor, fanSensorConfig.Identifier, fanSensorConfig.NickName));
                else
                    fanSensor.UpdateConfig(fanSensorConfig);
            }

            SetOtherSensorsToDefaultConfig<Sensor, ISensorConfig, SerializableSensorConfig>(_speedSensors, fanSensors);

            return errors;
        }

        /// <summary>
        /// Applies each saved control config to the live control with its identifier, reporting a
        /// control the hardware no longer has, and a selected curve or paired fan sensor that
        /// cannot be found; live controls not in the config get default settings.
        /// </summary>
        private IEnumerable<Error> DeserializeControls(IReadOnlyList<IControlConfig> controls)
        {
            var errors = new List<Error>();
            var val = new ConfigValidation();

            foreach (var controlConfig in controls)
            {
                var control = _controls.FirstOrDefault(c => c.Identifier == controlConfig.Identifier);

                if (control == null)
                {
                    errors.Add(new Error(ErrorType.MissingControlSensor, controlConfig.Identifier, controlConfig.NickName));
                    continue;
                }

                errors.AddRange(val.ValidateControl(controlConfig, _fanCurvesRepository, _fanSensorRepository));
                control.UpdateConfig(controlConfig);
            }

            SetOtherSensorsToDefaultConfig<Control, IControlConfig, SerializableControlConfig>(_controls, controls);

            return errors;
        }
    }
}

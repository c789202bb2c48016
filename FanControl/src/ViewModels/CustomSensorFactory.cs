/*
 * Builds the card view model for a configured custom sensor by testing which configuration
 * interface it implements, then passes that card the shared services it needs from the context
 * object. Only the file card goes without the temperature source list.
 */
using System;

using FanControl.Domain.CustomSensors;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Service;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// One card type per domain custom sensor type (the engine's CustomSensorType).
    /// </summary>
    public class CustomSensorFactory : ICustomSensorFactory
    {
        public ISensorSourceViewModel CreateViewModel(IConfigured<ISensorConfig> customSensor, CustomSensorViewModelFactory context)
        {
            // Patterns are tried from top to bottom, so an object that implements more than one of
            // these interfaces gets the card of the first match. A new sensor kind needs its own
            // case here.
            switch (customSensor)
            {
                case IConfigurableMixSensor mix:
                    return new MixSensorViewModel(mix, context.ValidateName, context.Delete, context.DialogService, context.ApplicationClock, context.TemperatureUnitProvider, context.TempSources, context.Dispatcher);
                case IConfigurableSensor<IOffsetSensorConfig> offset:
                    return new OffsetSensorViewModel(offset, context.ValidateName, context.Delete, context.DialogService, context.ApplicationClock, context.TemperatureUnitProvider, context.TempSources, context.Dispatcher);
                case IConfigurableSensor<ITimeAverageSensorConfig> timeAverage:
                    return new TimeAverageSensorViewModel(timeAverage, context.ValidateName, context.Delete, context.DialogService, context.ApplicationClock, context.TemperatureUnitProvider, context.TempSources, context.Dispatcher);
                case IConfigurableSensor<IFileSensorConfig> file:
                    return new FileSensorViewModel(file, context.ValidateName, context.Delete, context.DialogService, context.ApplicationClock, context.TemperatureUnitProvider, context.Dispatcher);
                default:
                    // A null sensor matches no pattern and also lands here, where GetType then
                    // throws NullReferenceException.
                    throw new NotSupportedException(customSensor.GetType().Name);
            }
        }
    }
}

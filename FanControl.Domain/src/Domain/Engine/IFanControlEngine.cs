using FanControl.Domain.CustomSensors;
using FanControl.Domain.FanCurves;
using FanControl.Domain.Interfaces;
using FanControl.Models;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;

namespace FanControl.Domain.Engine
{
    /// <summary>
    /// Owns the ordered lists of fan curves, custom sensors, controls and sensors built from the
    /// loaded configuration.
    /// </summary>
    public interface IFanControlEngine
    {
        /// <summary>
        /// Raises ConfigLoaded with any errors found, an empty collection meaning none.
        /// </summary>
        void LoadConfiguration();

        IReadOnlyOrderedCollection<IConfiguredFanCurve<IFanCurveConfig>> FanCurves { get; }
        event Action<IReadOnlyCollection<Error>> ConfigLoaded;

        /// <summary>
        /// Add a new fan curve.
        /// </summary>
        /// <param name="type">The type of fan curve to create.</param>
        /// <param name="name">The name of the new fan curve.</param>
        IConfiguredFanCurve<IFanCurveConfig> AddFanCurve(FanCurveType type, string name);

        /// <summary>
        /// Remove the fan curve.
        /// </summary>
        /// <param name="id">The fan curve to remove.</param>
        void RemoveFanCurve(IFanCurveId id);

        /// <summary>
        /// Move the fan curve from one position to another.
        /// </summary>
        /// <param name="oldIndex">The current position.</param>
        /// <param name="newIndex">The destination.</param>
        void MoveFanCurve(int oldIndex, int newIndex);

        IReadOnlyOrderedCollection<IConfiguredSensor<ISensorConfig>> CustomSensors { get; }

        /// <summary>
        /// Add a new custom sensor.
        /// </summary>
        /// <param name="type">The type of custom sensor to create.</param>
        /// <param name="name">The name of the new custom sensor.</param>
        IConfiguredSensor<ISensorConfig> AddCustomSensor(CustomSensorType type, string name);

        /// <summary>
        /// Remove the custom sensor.
        /// </summary>
        /// <param name="id">The custom sensor to remove.</param>
        void RemoveCustomSensor(ISensorId id);

        /// <summary>
        /// Move the custom sensor from one position to another.
        /// </summary>
        /// <param name="oldIndex">The current position.</param>
        /// <param name="newIndex">The destination.</param>
        void MoveCustomSensor(int oldIndex, int newIndex);

        IReadOnlyOrderedCollection<IConfigurableControl> Controls { get; }

        /// <summary>
        /// Move the control sensor from one position to another.
        /// </summary>
        /// <param name="oldIndex">The current position.</param>
        /// <param name="newIndex">The destination.</param>
        void MoveControl(int oldIndex, int newIndex);

        IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> SpeedSensors { get; }

        /// <summary>
        /// Move the fan sensor from one position to another.
        /// </summary>
        /// <param name="oldIndex">The current position.</param>
        /// <param name="newIndex">The destination.</param>
        void MoveSpeedSensor(int oldIndex, int newIndex);

        /// <summary>
        /// Import custom sensors from other configurations.
        /// </summary>
        /// <param name="cs">Custom sensors to add</param>
        void ImportCustomSensors(IReadOnlyCollection<ISensorConfig> cs);

        /// <summary>
        /// Import fan curves from other configurations.
        /// </summary>
        /// <param name="fc">Fan curves to add</param>
        void ImportFanCurves(IReadOnlyCollection<IFanCurveId> fc);

        IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> Temperatures { get; }
    }
}

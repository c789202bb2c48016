/*
 * Holds the settings of a trigger fan curve: an idle and a load temperature and speed pair, a
 * temperature source, a response-time config, a command mode and a hidden flag. The parameterless
 * constructor starts from speed 50 at temperature 35 and speed 80 at 70. The second constructor
 * copies another config, and the third converts the legacy layout.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableTriggerFanCurve : SerializableFanCurve, ITriggerFanCurveConfig
    {
        public int LoadFanSpeed { get; set; } = 80;
        public double LoadTemperature { get; set; } = 70;
        public int IdleFanSpeed { get; set; } = 50;
        public double IdleTemperature { get; set; } = 35;

        public SerializableTriggerFanCurve()
        {
            // New curves get their own response-time config, so ResponseTimeConfig is not null
            // before settings load.
            ResponseTimeConfig = new SerializableResponseTimeConfig();
        }

        public SerializableTriggerFanCurve(ITriggerFanCurveConfig config) : base(config)
        {
            CommandMode = config.CommandMode;
            IdleFanSpeed = config.IdleFanSpeed;
            IdleTemperature = config.IdleTemperature;
            IsHidden = config.IsHidden;
            LoadFanSpeed = config.LoadFanSpeed;
            LoadTemperature = config.LoadTemperature;
            SelectedTempSource = config.SelectedTempSource;
            // Assigns the reference, not a clone, so this object and the source share one
            // response-time config.
            ResponseTimeConfig = config.ResponseTimeConfig;
        }

        /// <summary>
        /// Converts an old trigger curve; the bare SelectedResponseTime is wrapped in a
        /// response-time config. IsHidden is kept here, unlike the mix conversion (the old mix has none).
        /// </summary>
        public SerializableTriggerFanCurve(ITriggerFanCurveLegacyConfig triggerFanCurveLegacy)
        {
            // This constructor does not chain to base(config), so Name is set by hand further
            // down.
            CommandMode = triggerFanCurveLegacy.CommandMode;
            IdleFanSpeed = triggerFanCurveLegacy.IdleFanSpeed;
            IdleTemperature = triggerFanCurveLegacy.IdleTemperature;
            IsHidden = triggerFanCurveLegacy.IsHidden;
            LoadFanSpeed = triggerFanCurveLegacy.LoadFanSpeed;
            Name = triggerFanCurveLegacy.Name;
            LoadTemperature = triggerFanCurveLegacy.LoadTemperature;
            SelectedTempSource = triggerFanCurveLegacy.SelectedTempSource;
            ResponseTimeConfig = new SerializableResponseTimeConfig(triggerFanCurveLegacy.SelectedResponseTime);
        }

        public ISensorId SelectedTempSource { get; set; }
        public bool IsHidden { get; set; }
        public CommandMode CommandMode { get; set; }
        public IResponseTimeConfig ResponseTimeConfig { get; set; }
    }
}

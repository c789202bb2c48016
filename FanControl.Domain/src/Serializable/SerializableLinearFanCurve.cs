/*
 * Holds the serializable settings of a linear fan curve: two temperature and speed pairs, a
 * temperature source, a hysteresis config, a command mode and a hidden flag. The parameterless
 * constructor is for new or deserialized curves and starts from speed 50 at temperature 35 up to
 * speed 80 at 70. The second constructor copies another config. The third converts the legacy
 * layout.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableLinearFanCurve : SerializableFanCurve, ILinearFanCurveConfig
    {
        public int MaximumFanSpeed { get; set; } = 80;
        public double MaximumTemperature { get; set; } = 70;
        public int MinimumFanSpeed { get; set; } = 50;
        public double MinimumTemperature { get; set; } = 35;
        public SerializableLinearFanCurve()
        {
            // New curves get their own hysteresis config, so HysteresisConfig is not null before
            // settings load.
            HysteresisConfig = new SerializableHysteresisConfig();
        }

        public SerializableLinearFanCurve(ILinearFanCurveConfig config) : base(config)
        {
            MaximumFanSpeed = config.MaximumFanSpeed;
            MinimumFanSpeed = config.MinimumFanSpeed;
            MinimumTemperature = config.MinimumTemperature;
            MaximumTemperature = config.MaximumTemperature;
            SelectedTempSource = config.SelectedTempSource;
            // Assigns the reference, not a clone, so this object and the source share one
            // hysteresis config.
            HysteresisConfig = config.HysteresisConfig;
            CommandMode = config.CommandMode;
            IsHidden = config.IsHidden;
        }

        /// <summary>
        /// Converts an old curve: the separate hysteresis fields are folded into one config object.
        /// </summary>
        public SerializableLinearFanCurve(ILinearFanCurveConfigLegacy legacyFanCurve)
        {
            // This constructor does not chain to base(config), so it sets Name itself. The other
            // defaults from the initializers are overwritten here.
            Name = legacyFanCurve.Name;
            MaximumFanSpeed = legacyFanCurve.MaximumFanSpeed;
            MinimumFanSpeed = legacyFanCurve.MinimumFanSpeed;
            MinimumTemperature = legacyFanCurve.MinimumTemperature;
            MaximumTemperature = legacyFanCurve.MaximumTemperature;
            SelectedTempSource = legacyFanCurve.SelectedTempSource;
            HysteresisConfig = new SerializableHysteresisConfig(legacyFanCurve);
            CommandMode = legacyFanCurve.CommandMode;
            IsHidden = legacyFanCurve.IsHidden;
        }

        public ISensorId SelectedTempSource { get; set; }
        public bool IsHidden { get; set; }
        public CommandMode CommandMode { get; set; }
        public IHysteresisConfig HysteresisConfig { get; set; }
    }
}

using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Linq;
using System.Windows;

namespace FanControl.Domain.FanCurves
{
    /// <summary>
    /// Maps a temperature onto a command by straight lines between the graph's points (X the
    /// temperature, Y the command); below the first point and above the last the end commands
    /// hold. A hysteresis object decides when a new value may replace the previous command.
    /// </summary>
    public class GraphFanCurve : ConfigurableBaseFanCurve<IGraphFanCurveConfig>, IConfigurableGraphFanCurve, IDisposable
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private IConfiguredSensor<ISensorConfig>? _temperatureSensor;
        private Utilities.Hysteresis? _hysteresis;
        private Point[] _points = Array.Empty<Point>();

        public GraphFanCurve(IGraphFanCurveConfig config, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository) : base(config)
        {
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableEntitiesChanged += UpdateTempSensor;
            OnUpdateConfig(config);
        }

        /// <summary>
        /// The point of the graph the last update computed: the temperature read and the command
        /// it gives.
        /// </summary>
        public Point CurrentGraphPoint { get; private set; }

        protected override void OnUpdateConfig(IGraphFanCurveConfig config)
        {
            _points = config.Points?.OrderBy(p => p.X).ToArray() ?? Array.Empty<Point>();
            UpdateTempSensor();
            _hysteresis = new Utilities.Hysteresis() { Config = config.HysteresisConfig };
            base.OnUpdateConfig(config);
        }

        private void UpdateTempSensor()
        {
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }

            _temperatureSensor = _sensorRepository.Get(Config.SelectedTempSource);

            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged += SelectedSensor_ConfigChanged;
            }
        }

        private void SelectedSensor_ConfigChanged()
        {
            if (Config.SelectedTempSource is not null && !Config.SelectedTempSource.IsEquivalentTo(_temperatureSensor))
            {
                UpdateConfig(new SerializableGraphFanCurve(Config)
                {
                    SelectedTempSource = _temperatureSensor
                });
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            if (!_temperatureSensor.IsValid() || _points.Length == 0)
            {
                return null;
            }

            var temperature = _temperatureSensor!.Value!.Value;
            float command = GetCommandFromTemperature(temperature, out bool isOutsideLimits);

            // The first command is never held back by hysteresis.
            if (_hysteresis!.Trigger(temperature, isOutsideLimits) || !previousCommand.HasValue)
            {
                CurrentGraphPoint = new Point(temperature, command);
                return command;
            }

            return previousCommand;
        }

        private float GetCommandFromTemperature(float temperature, out bool isOutsideLimits)
        {
            var first = _points[0];
            var last = _points[_points.Length - 1];

            if (temperature <= first.X)
            {
                isOutsideLimits = true;
                return first.Y.ToSingle();
            }

            if (temperature >= last.X)
            {
                isOutsideLimits = true;
                return last.Y.ToSingle();
            }

            isOutsideLimits = false;
            // The segment whose end is the first point above the temperature, e.g. points (40, 20)
            // and (80, 80) give 50 at 60 degrees.
            var i = Array.FindIndex(_points, p => p.X > temperature);
            var a = _points[i - 1];
            var b = _points[i];
            return (a.Y + (temperature - a.X) * (b.Y - a.Y) / (b.X - a.X)).ToSingle();
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= UpdateTempSensor;
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }
    }
}

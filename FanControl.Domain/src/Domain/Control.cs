/*
 * Drives one fan control output from its configuration. Each Update runs under a lock and takes a
 * command from the manual value or the selected fan curve, converting RPM curves through the
 * calibration. It then applies the offset, the minimum, avoidance and step limits before writing
 * the result to the control sensor. UpdateConfig swaps the config and re-resolves the paired fan
 * sensor, the fan curve and the calibration only when they changed, and repository and curve
 * events repeat those lookups. When no command applies, the control sensor is reset once.
 */
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain
{
    public class Control : IDisposable, IConfigurableControl, IControl
    {
        private readonly IControlSensorSource _sensor;
        private readonly IFanCurveRepository<IConfiguredFanCurve<IFanCurveConfig>> _fanCurveRepository;
        private readonly ISensorRepository<ISensorSource> _sensorRepository;
        /// <summary>
        /// Holding timer for the start threshold in GetUpdatedCommand; it is reset whenever the
        /// command is not stuck between zero and start.
        /// </summary>
        private readonly ResponseTime _selectedStartTimeout = new ResponseTime(triggerOnce: false) { Value = 6 };

        private IControlConfig _config;
        /// <summary>
        /// Guards config swaps and Update. Monitor locks are reentrant, so UpdateConfig can call
        /// Update while it already holds the lock.
        /// </summary>
        private object _lock = new object();

        private Calibration _calibration;
        private CalibrationCheck _calibrationCheck;
        private CommandCheck _commandCheck;

        private IConfiguredFanCurve<IFanCurveConfig> _currentfanCurve;
        private ISensorSource _currentPairedFanSensor;

        /// <summary>
        /// True while the last Update produced a command. A change from false to true triggers a
        /// Reset, so the stale command and both checks start fresh.
        /// </summary>
        private bool _activated;
        /// <summary>
        /// Enable value of the last applied config, used to detect the change from enabled to
        /// disabled.
        /// </summary>
        private bool _enabled;

        public Control(IControlSensorSource control,
            IControlConfig controlConfig,
            IFanCurveRepository<IConfiguredFanCurve<IFanCurveConfig>> fanCurveRepository,
            ISensorRepository<ISensorSource> sensorRepository)
        {
            _sensor = control;
            _fanCurveRepository = fanCurveRepository;
            _sensorRepository = sensorRepository;

            _calibrationCheck = new CalibrationCheck(criticalDiffCount: 7);
            _commandCheck = new CommandCheck(criticalDiffCount: 10);

            sensorRepository.AvailableEntitiesChanged += UpdatePairedSensor;
            fanCurveRepository.AvailableEntitiesChanged += UpdateFanCurve;

            // _config is still null here, so this resolves the sensor's own paired fan.
            // UpdateConfig then re-resolves it only if the config names a different one.
            UpdatePairedSensor();
            UpdateConfig(controlConfig);
        }

        public IControlSensorSource Sensor => _sensor;

        public IControlConfig Config => _config;

        public void UpdateConfig(IControlConfig config)
        {
            lock (_lock)
            {
                // Computed before _config is replaced, from the enable state that was applied
                // last.
                var isBeingDisabled = _enabled && config?.Enable == false;

                var previousConfig = _config;
                _config = config;

                // Each dependent piece is re-resolved only when its id or inputs actually changed, so an
                // unrelated config edit keeps calibration and curve subscriptions intact.
                if ((config.PairedFanSensor ?? _sensor.PairedFanSensor)?.IsEquivalentTo(_currentPairedFanSensor) != true)
                    UpdatePairedSensor();

                if (config.SelectedFanCurve?.IsEquivalentTo(_currentfanCurve) != true)
                    UpdateFanCurve();

                // The calibration is rebuilt when its map differs from the one in use or when the
                // start or stop values changed, since both feed the Calibration constructor.
                if (config.Calibration?.IsEquivalentTo(_calibration?.Map) != true
                    || previousConfig?.SelectedStart != config.SelectedStart
                    || previousConfig?.SelectedStop != config.SelectedStop)
                    UpdateCalibration();

                // With Enable false, Update finds no command and resets the control if it was
                // active. The output is released immediately instead of at the next periodic
                // update.
                if (isBeingDisabled)
                    Update();

                _enabled = _config.Enable;
            }

            // Raised outside the lock so handlers run without _lock held.
            ConfigChanged?.Invoke();
        }

        public event Action ConfigChanged;

        public void UpdatePairedSensor()
        {
            // The config's paired sensor takes priority. The sensor's own paired sensor is the
            // fallback when no config is set yet or the config names none.
            _currentPairedFanSensor = _sensorRepository.Get(_config?.PairedFanSensor ?? _sensor.PairedFanSensor);
        }

        public void UpdateFanCurve()
        {
            // Unsubscribing from the old curve first means only the selected curve's changes reach
            // this control.
            if (_currentfanCurve != null)
                _currentfanCurve.ConfigChanged -= CurrentFanCurve_ConfigChanged;

            _currentfanCurve = _fanCurveRepository.Get(_config.SelectedFanCurve);

            if (_currentfanCurve != null)
                _currentfanCurve.ConfigChanged += CurrentFanCurve_ConfigChanged;
        }

        private void CurrentFanCurve_ConfigChanged()
        {
            // When the subscribed curve no longer matches the stored selection, a copy of the
            // config pointing at the current curve is applied, so Config stays in step with the
            // curve object.
            if (_config.SelectedFanCurve?.IsEquivalentTo(_currentfanCurve) == false)
            {
                var copy = new SerializableControlConfig(Config);
                copy.SelectedFanCurve = _currentfanCurve;
                UpdateConfig(copy);
            }
        }

        public void UpdateCalibration()
        {
            // Without a valid calibration, _calibration is null. That turns off avoidance and
            // makes RPM-mode curves produce no command.
            if (!_config.Calibration.IsValidCalibration())
            {
                _calibration = null;
                return;
            }

            _calibration = new Calibration(_config.Calibration, _config.SelectedStop, _config.SelectedStart);
        }

        public void Set(float value)
        {
            _sensor.Set(value);
        }

        public float? CurrentCommand { get; private set; }
        public bool ExternalSourceOverride { get; private set; }
        public bool InAvoidMode { get; private set; }

        // IControlSensorSource
        public BackendSensorType Type => BackendSensorType.Control;
        public float? Value => _sensor.Value;
        public string Identifier => _sensor.Identifier;
        public string Name => _sensor.Name;
        public string Origin => _sensor.Origin;
        public ISensorId PairedFanSensor => _currentPairedFanSensor;

        public void Update()
        {
            lock (_lock)
            {
                // With no command, an active control is reset once and stays inactive until a
                // command appears again.
                if (!TryGetFanCurveCommand(out var fanCurveCommand))
                {
                    if (_activated)
                        Reset();

                    _activated = false;
                    return;
                }

                // Resetting on activation clears CurrentCommand, the timer and both checks, so the
                // ramp restarts from the sensor's current value.
                if (!_activated)
                    Reset();

                _activated = true;

                // Override is flagged when the sensor's command looks stuck or when the paired RPM
                // disagrees with the calibration.
                ExternalSourceOverride = _commandCheck.CommandStuck(_sensor, CurrentCommand, _config)
                    || _calibrationCheck.RpmSensorHasDiscrepancy(_calibration, _currentPairedFanSensor, _sensor);

                // With ForceApply set, the tracked command is dropped and the sensor is set again
                // to its own reported value, or reset if it reports none. The command below is
                // then reseeded from what the hardware reports.
                if (_config.ForceApply && ExternalSourceOverride)
                {
                    CurrentCommand = null;

                    if (_sensor.Value != null)
                        _sensor.Set(_sensor.Value.Value);
                    else
                        _sensor.Reset();
                }

                // Example: curve 50, offset 10 and minimum 20 give 60. Curve 95 with offset 10
                // gives 105, which is clamped to 100.
                var commandOffset = fanCurveCommand + _config.SelectedOffset;
                var commandTarget = commandOffset.Clamp(_config.MinimumPercent, COMMAND_MAX);

                if (_calibration != null)
                {
                    var original = commandTarget;
                    commandTarget = _calibration.GetAvoidedCommand(commandTarget, CurrentCommand ?? float.NaN)
                        .Clamp(_config.MinimumPercent, COMMAND_MAX);

                    // Avoid mode is reported only when avoidance moved the target by at least 1.
                    InAvoidMode = Math.Abs(commandTarget - original) >= 1;
                }
                else
                {
                    InAvoidMode = false;
                }

                if (!CurrentCommand.HasValue)
                {
                    // The first command after activation or override starts from the sensor's
                    // reported value. If the sensor reports none, it jumps straight to the target,
                    // so step limits ramp from the real output.
                    CurrentCommand = _sensor.Value ?? commandTarget;
                }

                CurrentCommand = GetUpdatedCommand(commandTarget: commandTarget, previousCommand: CurrentCommand.Value);

                _sensor.Set(CurrentCommand.Value);
            }
        }

        private bool TryGetFanCurveCommand(out float command)
        {
            // The manual value is assigned first so the out parameter is set on every return path.
            // It is the result only in manual mode.
            command = _config.ManualControlValue;
            if (!_config.Enable)
                return false;

            if (_config.ManualControl)
                return true;

            if (_currentfanCurve == null)
                return false;

            var fanCurveCommand = _currentfanCurve.GetCommand();

            if (!fanCurveCommand.HasValue)
                return false;

            command = fanCurveCommand.Value;

            // normalize rpm mode
            if (_currentfanCurve.CommandMode == CommandMode.RPM)
            {
                // RPM curves need the calibration to turn an RPM target into a command; without it
                // no command is produced.
                if (_calibration == null)
                    return false;

                command = _calibration.GetCommand(command);
            }

            return true;
        }

        private float GetUpdatedCommand(float commandTarget, float previousCommand)
        {
            // Threshold at or below which the fan is treated as stopped: 0 without a start value,
            // start minus 1 when stop is unset or equals start, otherwise the stop value. Example:
            // start 30 and stop 0 give 29; start 30 and stop 20 give 20.
            var minimumStart = (
                _config.SelectedStart == 0 ? 0 :
                _config.SelectedStart > 0 && (_config.SelectedStop == 0 || _config.SelectedStop == _config.SelectedStart) ? _config.SelectedStart - 1
                : _config.SelectedStop);

            // time out when stuck between zero and start
            if (minimumStart > 0 && commandTarget > minimumStart &&
                (previousCommand <= minimumStart || _currentPairedFanSensor?.Value == 0 || (_currentPairedFanSensor == null && previousCommand == _config.SelectedStart)))
            {
                // The command holds at the start value until the timer triggers. After that, a
                // paired fan still reading 0 gets the previous command plus 3, bypassing step
                // limits; otherwise normal stepping resumes. Example: previous 35 with the fan at
                // 0 returns 38.
                if (!_selectedStartTimeout.Trigger())
                {
                    return _config.SelectedStart;
                }
                else if (_currentPairedFanSensor?.Value == 0)
                {
                    return (previousCommand + 3).Clamp(COMMAND_MIN, COMMAND_MAX);
                }
            }
            else
            {
                _selectedStartTimeout.Reset();
            }

            // Example: previous 40, target 70, step up 5 and step down 10 give 45. A target of 20
            // gives 30.
            var stepLimitedDelta = (commandTarget - previousCommand).Clamp(-_config.SelectedCommandStepDown, _config.SelectedCommandStepUp);
            var newCommand = (previousCommand + stepLimitedDelta).Clamp(COMMAND_MIN, COMMAND_MAX);

            // allow ramp stop at 0% only
            if (newCommand <= minimumStart)
            {
                return 0;
            }

            return newCommand;
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= UpdatePairedSensor;
            _fanCurveRepository.AvailableEntitiesChanged -= UpdateFanCurve;

            if (_currentfanCurve != null)
                _currentfanCurve.ConfigChanged -= CurrentFanCurve_ConfigChanged;

            // An enabled control is reset so the sensor does not keep the last command after
            // disposal.
            if (_config.Enable)
            {
                Reset();
            }
        }

        public void Reset()
        {
            // Clears all per-activation state. With _activated false, the next Update that has a
            // command resets again before reseeding.
            _sensor.Reset();
            CurrentCommand = null;
            ExternalSourceOverride = false;
            InAvoidMode = false;

            _activated = false;

            _selectedStartTimeout.Reset();
            _calibrationCheck.Reset();
            _commandCheck.Reset();
        }

        /// <summary>
        /// Bounds used when clamping commands.
        /// </summary>
        public const int COMMAND_MIN = 0;
        public const int COMMAND_MAX = 100;
    }
}

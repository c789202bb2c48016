using FanControl.Domain.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl.Domain
{
    /// <summary>
    /// A fan's measured speed at a command. Rpm is null for a command that was set but not
    /// measured.
    /// </summary>
    public class CalibrationPoint
    {
        public CalibrationPoint(int command, float? rpm = null)
        {
            Command = command;
            Rpm = rpm;
        }

        public int Command { get; }
        public float? Rpm { get; }
    }

    /// <summary>
    /// What a control's calibration map says about its fan: the command for a speed, the speed for
    /// a command, and the stopped band of commands that do not turn it.
    /// </summary>
    public class Calibration
    {
        private readonly int _stop;
        private readonly int _start;

        /// <summary>
        /// An empty calibration for the given paired fan sensor, filled through Points.
        /// </summary>
        public Calibration(string pairedFanSensorId)
        {
            PairedFanSensorId = pairedFanSensorId;
        }

        public Calibration(CalibrationPoint[] map, int stop, int start)
        {
            Points.AddRange(map);
            _stop = stop;
            _start = start;
        }

        public string PairedFanSensorId { get; }

        public List<CalibrationPoint> Points { get; } = new List<CalibrationPoint>();

        public CalibrationPoint[] Map => Points.ToArray();

        /// <summary>
        /// Highest command that leaves the fan stopped: the control's stop setting, or the highest
        /// command measured at 0 RPM if that is above it.
        /// </summary>
        public int StopCommand => Math.Max(_stop, Measured.Where(p => p.Rpm <= 0).Select(p => p.Command).DefaultIfEmpty(0).Max());

        /// <summary>
        /// The start the calibration gives the control: the command a stopped fan needs to start.
        /// </summary>
        public float Start => _start;

        /// <summary>
        /// The stop the calibration gives the control: <see cref="StopCommand"/>.
        /// </summary>
        public float Stop => StopCommand;

        public float MaximumRpm => Measured.Select(p => p.Rpm!.Value).DefaultIfEmpty(0).Max();

        private IEnumerable<CalibrationPoint> Measured => Points.Where(p => p.Rpm.HasValue).OrderBy(p => p.Command);

        /// <summary>
        /// Measured points from command 0 (the fan stopped) upward.
        /// </summary>
        private CalibrationPoint[] Curve => Measured.Any(p => p.Command == 0) ? Measured.ToArray() : Measured.Prepend(new CalibrationPoint(0, 0)).ToArray();

        /// <summary>
        /// The command that gives the speed, in straight lines between measured points; a speed
        /// above the highest measured one gives the highest measured command.
        /// </summary>
        public float GetCommand(float rpm)
        {
            var curve = Curve;
            if (rpm <= 0)
                return 0;

            for (int i = 1; i < curve.Length; i++)
            {
                var a = curve[i - 1];
                var b = curve[i];
                if (rpm <= b.Rpm && b.Rpm > a.Rpm)
                    return a.Command + (rpm - a.Rpm!.Value) * (b.Command - a.Command) / (b.Rpm!.Value - a.Rpm!.Value);
            }

            return curve[curve.Length - 1].Command;
        }

        /// <summary>
        /// The speed the fan should turn at for the command, in straight lines between measured
        /// points.
        /// </summary>
        public float GetRpm(float command)
        {
            var curve = Curve;
            for (int i = 1; i < curve.Length; i++)
            {
                var a = curve[i - 1];
                var b = curve[i];
                if (command <= b.Command)
                    return a.Rpm!.Value + (command - a.Command) * (b.Rpm!.Value - a.Rpm!.Value) / (b.Command - a.Command);
            }

            return curve[curve.Length - 1].Rpm!.Value;
        }

        /// <summary>
        /// Keeps the command out of the stopped band (0, StopCommand]: there a fan that turns
        /// (previous command above the band) is held just above it and a stopped one stays at 0.
        /// A NaN previous command counts as stopped.
        /// </summary>
        public float GetAvoidedCommand(float target, float previousCommand)
        {
            var stop = StopCommand;
            if (target <= 0 || target > stop)
                return target;

            return !float.IsNaN(previousCommand) && previousCommand > stop ? Math.Max(stop + 1, _start) : 0;
        }
    }

    public static class CalibrationExtensions
    {
        /// <summary>
        /// A map is usable when at least one of its points measured the fan turning.
        /// </summary>
        public static bool IsValidCalibration(this CalibrationPoint[]? map)
        {
            return map != null && map.Any(p => p != null && p.Rpm > 0);
        }

        public static bool IsEquivalentTo(this CalibrationPoint[]? self, CalibrationPoint[]? other)
        {
            if (self == null || other == null || self.Length != other.Length)
                return false;

            return self.Zip(other, (a, b) => a.Command == b.Command && a.Rpm == b.Rpm).All(x => x);
        }
    }

    /// <summary>
    /// Tells when the paired fan's speed no longer matches what the calibration expects for the
    /// control's value, which means something else drives the fan.
    /// </summary>
    public class CalibrationCheck
    {
        private readonly int _criticalDiffCount;
        private int _count;

        /// <param name="criticalDiffCount">How many updates in a row must disagree.</param>
        public CalibrationCheck(int criticalDiffCount)
        {
            _criticalDiffCount = criticalDiffCount;
        }

        public bool RpmSensorHasDiscrepancy(Calibration calibration, Serializable.Interfaces.ISensorSource pairedFanSensor, Serializable.Interfaces.ISensorSource controlSensor)
        {
            if (calibration == null || pairedFanSensor?.Value == null || controlSensor?.Value == null)
            {
                Reset();
                return false;
            }

            var expected = calibration.GetRpm(controlSensor.Value.Value);
            // A speed more than a quarter of the fan's range away from the expected one disagrees.
            if (Math.Abs(pairedFanSensor.Value.Value - expected) > Constants.CALIBRATION_CHECK_TOLERANCE * calibration.MaximumRpm)
                _count++;
            else
                _count = 0;

            return _count >= _criticalDiffCount;
        }

        public void Reset()
        {
            _count = 0;
        }
    }

    /// <summary>
    /// Tells when a control's reading stays away from the command last set on it, which means
    /// something else writes the control.
    /// </summary>
    public class CommandCheck
    {
        private readonly int _criticalDiffCount;
        private int _count;

        public CommandCheck(int criticalDiffCount)
        {
            _criticalDiffCount = criticalDiffCount;
        }

        public bool CommandStuck(Serializable.Interfaces.ISensorSource controlSensor, float? currentCommand, Serializable.Interfaces.IControlConfig config)
        {
            if (!currentCommand.HasValue || controlSensor?.Value == null)
            {
                Reset();
                return false;
            }

            // Hardware that stores the duty as a byte reads back up to one byte step off.
            var tolerance = Constants.CONTROL_COMMAND_TO_SENSOR_VALUE_TOLERANCE + Constants.BYTE_PERCENT_ROUNDING_ERROR;
            if (Math.Abs(controlSensor.Value.Value - currentCommand.Value) > tolerance)
                _count++;
            else
                _count = 0;

            return _count >= _criticalDiffCount;
        }

        public void Reset()
        {
            _count = 0;
        }
    }
}

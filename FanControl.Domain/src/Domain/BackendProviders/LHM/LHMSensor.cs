/*
 * Adapts a LibreHardwareMonitor sensor to the sensor source interface. Identifier, Origin and Type
 * are computed once in the constructor, while Name and Value are read from the wrapped sensor each
 * time. The identifier drops a zero index after LPC chip names, Origin is the name of the topmost
 * parent hardware, and sensor types map onto backend types.
 */
using System;
using System.Linq;
using FanControl.Serializable.Interfaces;
using LibreHardwareMonitor.Hardware;

namespace FanControl.Domain.BackendProviders.LHM
{
    public class LHMSensor : ISensorSource, ISensorId
    {
        /// <summary>
        /// Protected so subclasses can reach the wrapped sensor, for example its Control.
        /// </summary>
        protected readonly ISensor _sensor;

        public LHMSensor(ISensor sensor)
        {
            _sensor = sensor;
            Identifier = RemoveZeroIndexedLPCIdentifiers(_sensor.Identifier);
            Origin = GetRootHardwareName(_sensor.Hardware);
            Type = GetType(sensor.SensorType);
        }

        public string Identifier { get; }

        public float? Value => _sensor.Value;

        public string Name => _sensor.Name;

        public string Origin { get; }
        public BackendSensorType Type { get; }

        private string GetRootHardwareName(IHardware hardware)
        {
            // Walks up Parent links until it reaches hardware with no parent, so sub-hardware
            // reports its root device's name.
            if (hardware.Parent == null)
            {
                return hardware.Name;
            }

            return GetRootHardwareName(hardware.Parent);
        }

        private static BackendSensorType GetType(SensorType type)
        {
            switch (type)
            {
                case SensorType.Temperature:
                    return BackendSensorType.Temperature;
                case SensorType.Fan:
                    return BackendSensorType.RPM;
                case SensorType.Clock:
                    return BackendSensorType.Frequency;
                case SensorType.Load:
                // Load and Level both map to UsagePercent; any type not listed becomes
                // Unsupported.
                case SensorType.Level:
                    return BackendSensorType.UsagePercent;
                case SensorType.Voltage:
                    return BackendSensorType.Voltage;
                case SensorType.Control:
                    return BackendSensorType.Control;
                case SensorType.Power:
                    return BackendSensorType.Power;
                default:
                    return BackendSensorType.Unsupported;
            }
        }

        private static string RemoveZeroIndexedLPCIdentifiers(Identifier identifier)
        {
            string identifierString = identifier.ToString();
            // Example: "/lpc/chip/0/fan/1" splits into "", "lpc", "chip", "0", "fan", "1". Part 3
            // is 0, so the result is "/lpc/chip/fan/1". A nonzero index, or three or fewer parts,
            // leaves the string unchanged.
            if (identifierString.StartsWith("/lpc"))
            {
                string[] identifierParts = identifierString.Split('/');
                if (identifierParts.Length <= 3)
                {
                    return identifierString;
                }

                if (int.TryParse(identifierParts[3], out int index) && index == 0)
                {
                    return string.Join("/", identifierParts.Where((s, i) => i != 3)); // remove index 0
                }
            }

            return identifierString;
        }
    }
}

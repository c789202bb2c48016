/*
 * Exposes a Libre Hardware Monitor sensor as an ISensor, reading Value and Name live while fixing
 * Identifier and Origin at construction.
 */
using LibreHardwareMonitor.Hardware;

namespace FanControl.Models
{
    public class LHMSensor : ISensor
    {
        protected readonly LibreHardwareMonitor.Hardware.ISensor _sensor;

        public LHMSensor(LibreHardwareMonitor.Hardware.ISensor sensor)
        {
            _sensor = sensor;
            Identifier = _sensor.Identifier.ToString();
            Origin = GetRootHardwareName(_sensor.Hardware);
        }

        public string Identifier { get; }

        public float? Value => _sensor.Value;

        public string Name => _sensor.Name;

        public string Origin { get; }

        /// <summary>
        /// Follows Parent links to the top, so a sub-device's Origin is the name of the hardware at
        /// the root of its chain.
        /// </summary>
        private string GetRootHardwareName(IHardware hardware)
        {
            if (hardware.Parent == null)
            {
                return hardware.Name;
            }
            else
            {
                return GetRootHardwareName(hardware.Parent);
            }
        }
    }
}

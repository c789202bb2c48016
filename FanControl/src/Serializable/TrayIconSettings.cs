/*
 * Settings for one tray icon: its sensor and its colour, blue unless set.
 */
using System.Windows.Media;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class TrayIconSettings
    {
        public ISensorId SensorId { get; set; }
        public Color? Color { get; set; } = Colors.Blue;
    }
}

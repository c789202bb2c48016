using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using FanControl.Serializable.Interfaces;
using MaterialDesignThemes.Wpf;

namespace FanControl.Serializable
{
    /// <summary>
    /// The window and display settings saved in the configuration under "MainWindow". Sensor
    /// settings are saved apart, under "Sensors".
    /// </summary>
    public class SerializableMainWindow
    {
        public bool HorizontalUIOrientation { get; set; }

        /// <summary>
        /// One entry per sensor tray icon, in the order they were added.
        /// </summary>
        public IEnumerable<TrayIconSettings> TrayIcons { get; set; } = Array.Empty<TrayIconSettings>();

        public bool ShowHiddenCards { get; set; }

        public bool HideFanSpeedCards { get; set; }

        public bool HideCalibration { get; set; }

        public BaseTheme SelectedTheme { get; set; }

        public bool SyncThemeWithWindows { get; set; }

        public Color PrimaryColor { get; set; }

        public Color SecondaryColor { get; set; }

        public bool SyncTrayIconColorWithWindows { get; set; }

        /// <summary>
        /// Null when no colour was saved; readers then follow Windows or use white.
        /// </summary>
        public Color? TrayIconColor { get; set; }

        public bool Fahrenheit { get; set; }

        /// <summary>
        /// The sensors these settings refer to: the sensor of each tray icon.
        /// </summary>
        public IReadOnlyList<ISensorId> GetAllSensorIdentifiers()
            => (TrayIcons ?? Enumerable.Empty<TrayIconSettings>()).Select(x => x?.SensorId).Where(x => x != null).ToList();
    }
}

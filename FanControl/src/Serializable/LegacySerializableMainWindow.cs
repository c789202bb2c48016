/*
 * Maps older saved main-window formats onto the current TrayIcons and TrayIconColor properties of
 * SerializableMainWindow. Each subclass adds one older property on top of the one before it. A
 * single selected tray sensor becomes a one-item TrayIcons list, and a tray colour stored as text
 * becomes a Color.
 */
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FanControl.Serializable
{
    /// <summary>
    /// Base of the saved "MainWindow" formats: the current one and the older ones with a single
    /// tray icon or the tray colour as text, read through the same properties.
    /// </summary>
    public class LegacySerializableMainWindow : SerializableMainWindow
    {
    }

    public class CurrentSerializableMainWindow : LegacySerializableMainWindow
    {
    }

    public class LegacySingleTrayIconSerializableMainWindow : LegacySerializableMainWindow
    {
        public bool DisplayTrayIconTemperature { get; set; }
        public ISensorId SelectedTrayIconSensor
        {
            // Reads back the sensor of the first tray icon, or null when the list is empty.
            get => TrayIcons.FirstOrDefault()?.SensorId;
            set
            {
                // A sensor whose Identifier is null counts as no sensor, so TrayIcons becomes an
                // empty array rather than null.
                if (value is { Identifier: not null })
                {
                    TrayIcons = new List<TrayIconSettings>()
                    {
                        new ()
                        {
                            SensorId = value
                        }
                    };
                }
                else
                {
                    TrayIcons = Array.Empty<TrayIconSettings>();
                }
            }
        }
    }

    public class LegacyColorAsTextSerializableMainWindow : LegacySingleTrayIconSerializableMainWindow
    {
        public string SelectedTrayIconColor
        {
            get => ToString(TrayIconColor);
            set
            {
                TrayIconColor = ToColor(value);
            }
        }

        /// <summary>
        /// Any text other than "Light", including null or "Dark", reads as black.
        /// </summary>
        private Color ToColor(string str)
            => str == "Light" ? Colors.White : Colors.Black;

        /// <summary>
        /// A null colour writes "", white writes "Light", and every other colour writes "Dark", so
        /// black round-trips through "Dark".
        /// </summary>
        private string ToString(Color? color)
            => color == null ? "" : color == Colors.White ? "Light" : "Dark";
    }
}

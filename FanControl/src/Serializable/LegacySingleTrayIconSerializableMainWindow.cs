/*
 * Maps the older single tray-sensor setting onto the TrayIcons list, so reading returns only the
 * first icon's sensor.
 */
using System.Collections.Generic;
using System.Linq;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class LegacySingleTrayIconSerializableMainWindow : LegacySerializableMainWindow
    {
        public bool DisplayTrayIconTemperature { get; set; }

        public ISensorId SelectedTrayIconSensor 
        { 
            get => TrayIcons.FirstOrDefault()?.SensorId;
            set 
            {
                // A sensor without an Identifier clears every tray icon, as null does; a valid one
                // replaces the whole list with one icon in the default blue colour.
                if (value != null && value.Identifier != null)
                    TrayIcons = new List<TrayIconSettings>
                    {
                        new TrayIconSettings
                        {
                            SensorId = value
                        }
                    };
                else
                    TrayIcons = System.Array.Empty<TrayIconSettings>();
            }
        }
    }
}

/*
 * Holds startup settings for the hardware libraries and plugins. Every nested settings object and
 * the plugin list start non-null.
 */
namespace FanControl.Serializable
{
    public class SerializableStartupSettings
    {
        public bool DisableStorageSensors
        {
            // An inverted view of LibreHardwareMonitorSettings.Storage, so setting true stores
            // Storage = false. It throws if LibreHardwareMonitorSettings has been set to null.
            get => !LibreHardwareMonitorSettings.Storage;
            set => LibreHardwareMonitorSettings.Storage = !value;
        }

        public SerializableLibreHardwareMonitorSettings LibreHardwareMonitorSettings { get; set; } = new SerializableLibreHardwareMonitorSettings();
        public SerializableNvApiWrapperSettings NvAPIWrapperSettings { get; set; } = new SerializableNvApiWrapperSettings();
        public SerializableAdlxWrapperSettings AdlxWrapperSettings { get; set; } = new SerializableAdlxWrapperSettings();

        /// <summary>
        /// Starts as an empty array, not null, so nothing is disabled by default.
        /// </summary>
        public string[] DisabledPlugins { get; set; } = new string[0];
    }
}

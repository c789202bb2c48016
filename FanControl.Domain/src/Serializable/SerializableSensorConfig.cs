/*
 * Holds per-sensor user settings: a nickname, the sensor identifier and a hidden flag. They come
 * from deserialization, from a copy of another config, or from a live sensor.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableSensorConfig : ISensorConfig
    {
        public SerializableSensorConfig()
        {

        }

        public SerializableSensorConfig(ISensorConfig config)
        {
            NickName = config.NickName;
            Identifier = config.Identifier;
            IsHidden = config.IsHidden;
        }


        /// <summary>
        /// Seeds a config from a live sensor: the nickname is the sensor's name, and the sensor
        /// starts visible.
        /// </summary>
        public static SerializableSensorConfig DefaultConfig(ISensorSource sensor)
        {
            return new SerializableSensorConfig(sensor);
        }

        /// <summary>
        /// Protected, so code outside the class hierarchy builds sensor defaults through
        /// DefaultConfig.
        /// </summary>
        protected SerializableSensorConfig(ISensorSource sensor)
        {
            NickName = sensor.Name;
            Identifier = sensor.Identifier;
            IsHidden = false;
        }

        public string NickName { get; set; }
        public string Identifier { get; set; }
        public bool IsHidden { get; set; }
    }
}

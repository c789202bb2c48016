/*
 * Holds the custom-sensor screens' text behind static read-only properties, each a fresh lookup of
 * the same-named key in a JsonResourceManager private to this class. The Culture passed along is
 * this class's own static property, separate from those of the other resource classes, and is read
 * anew on every access.
 */
using System.Globalization;

namespace FanControl.Resources
{
    public class CustomSensors
    {
        /// <summary>
        /// Constructed once when the type is first touched; its argument names this class's
        /// resource set, and no other class uses this field.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.CustomSensors.CustomSensors.json");
        /// <summary>
        /// Shared by all getters below; a change takes effect on the next property read, since
        /// nothing here keeps earlier results.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        public static string AllowMissingSensor
        {
            get
            {
                return _manager.GetString("AllowMissingSensor", Culture);
            }
        }
        public static string DuplicateIdentifiers
        {
            get
            {
                return _manager.GetString("DuplicateIdentifiers", Culture);
            }
        }
        /// <summary>
        /// Within this class the simple name File binds to this property, so code added here that
        /// wants System.IO.File must spell out the namespace.
        /// </summary>
        public static string File
        {
            get
            {
                return _manager.GetString("File", Culture);
            }
        }
        public static string FileDescription
        {
            get
            {
                return _manager.GetString("FileDescription", Culture);
            }
        }
        public static string FileSensorNotExists
        {
            get
            {
                return _manager.GetString("FileSensorNotExists", Culture);
            }
        }
        /// <summary>
        /// The five Function entries are independent keys; this class offers no member that maps a
        /// chosen function to its key, so that mapping lies outside these properties.
        /// </summary>
        public static string FunctionAverage
        {
            get
            {
                return _manager.GetString("FunctionAverage", Culture);
            }
        }
        public static string FunctionMax
        {
            get
            {
                return _manager.GetString("FunctionMax", Culture);
            }
        }
        public static string FunctionMin
        {
            get
            {
                return _manager.GetString("FunctionMin", Culture);
            }
        }
        public static string FunctionSubtract
        {
            get
            {
                return _manager.GetString("FunctionSubtract", Culture);
            }
        }
        public static string FunctionSum
        {
            get
            {
                return _manager.GetString("FunctionSum", Culture);
            }
        }
        public static string LoopDetected
        {
            get
            {
                return _manager.GetString("LoopDetected", Culture);
            }
        }
        /// <summary>
        /// The Missing entries are returned as stored, with no formatting; a caller that wants
        /// values placed into the text must insert them itself.
        /// </summary>
        public static string MissingSensor
        {
            get
            {
                return _manager.GetString("MissingSensor", Culture);
            }
        }
        public static string MissingSensorsForMix
        {
            get
            {
                return _manager.GetString("MissingSensorsForMix", Culture);
            }
        }
        public static string MissingSensorsForOffset
        {
            get
            {
                return _manager.GetString("MissingSensorsForOffset", Culture);
            }
        }
        public static string MissingSensorsForTimeAverage
        {
            get
            {
                return _manager.GetString("MissingSensorsForTimeAverage", Culture);
            }
        }
        /// <summary>
        /// Mix and MixDescription, like each name and description pair here, are two separate
        /// lookups; nothing ties them, so a key present for one and absent for the other goes
        /// unnoticed here.
        /// </summary>
        public static string Mix
        {
            get
            {
                return _manager.GetString("Mix", Culture);
            }
        }
        public static string MixDescription
        {
            get
            {
                return _manager.GetString("MixDescription", Culture);
            }
        }
        public static string MixLoopDetected
        {
            get
            {
                return _manager.GetString("MixLoopDetected", Culture);
            }
        }
        public static string NameAlreadyTaken
        {
            get
            {
                return _manager.GetString("NameAlreadyTaken", Culture);
            }
        }
        public static string Offset
        {
            get
            {
                return _manager.GetString("Offset", Culture);
            }
        }
        public static string OffsetDescription
        {
            get
            {
                return _manager.GetString("OffsetDescription", Culture);
            }
        }
        public static string SaveSensorFileDialogTitle
        {
            get
            {
                return _manager.GetString("SaveSensorFileDialogTitle", Culture);
            }
        }
        public static string TimeAverage
        {
            get
            {
                return _manager.GetString("TimeAverage", Culture);
            }
        }
        /// <summary>
        /// Getters here run in ordinal key order and each key literal matches its property name;
        /// new entries should keep both patterns.
        /// </summary>
        public static string TimeAverageDescription
        {
            get
            {
                return _manager.GetString("TimeAverageDescription", Culture);
            }
        }
    }
}

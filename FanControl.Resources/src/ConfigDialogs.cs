/*
 * Supplies the configuration dialogs' text, one static read-only property per entry, from a
 * JsonResourceManager owned by this class alone. Each getter forwards its own name as the key
 * along with this class's Culture, so reads are live lookups with no caching. Culture here is
 * independent of the other resource classes: setting it changes only these strings, and it must be
 * set on each class that should switch.
 */
using System.Globalization;

namespace FanControl.Resources
{
    public class ConfigDialogs
    {
        /// <summary>
        /// Initialized once during type initialization, before any getter runs; the argument string
        /// selects this class's resource set and is the only thing that distinguishes it from the
        /// managers in the sibling classes.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.ConfigDialogs.ConfigDialogs.json");
        /// <summary>
        /// Null until a caller assigns it; the value is handed to GetString on every read exactly
        /// as stored, so what GetString does with null decides the result before any assignment.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        /// <summary>
        /// Getters are kept in ordinal key order; each read is a separate GetString call, so
        /// reading a property twice performs two lookups.
        /// </summary>
        public static string Cancel
        {
            get
            {
                return _manager.GetString("Cancel", Culture);
            }
        }
        public static string ConfigChangedQuestion
        {
            get
            {
                return _manager.GetString("ConfigChangedQuestion", Culture);
            }
        }
        public static string ConfigCouldNotBeSaved
        {
            get
            {
                return _manager.GetString("ConfigCouldNotBeSaved", Culture);
            }
        }
        public static string ConfigName
        {
            get
            {
                return _manager.GetString("ConfigName", Culture);
            }
        }
        public static string ConfigRestoreError
        {
            get
            {
                return _manager.GetString("ConfigRestoreError", Culture);
            }
        }
        /// <summary>
        /// Returned raw: no string formatting happens here, so any value a caller wants inserted
        /// must be added by that caller.
        /// </summary>
        public static string ConfigSavedAs
        {
            get
            {
                return _manager.GetString("ConfigSavedAs", Culture);
            }
        }
        public static string ConfigurationLoaded
        {
            get
            {
                return _manager.GetString("ConfigurationLoaded", Culture);
            }
        }
        public static string CouldNotLoadConfiguration
        {
            get
            {
                return _manager.GetString("CouldNotLoadConfiguration", Culture);
            }
        }
        public static string Create
        {
            get
            {
                return _manager.GetString("Create", Culture);
            }
        }
        /// <summary>
        /// This key lives in the ConfigDialogs resource set and has no link to the CustomSensors
        /// class; inside this class the bare name CustomSensors also resolves to this property
        /// rather than that type, so the type needs qualifying here.
        /// </summary>
        public static string CustomSensors
        {
            get
            {
                return _manager.GetString("CustomSensors", Culture);
            }
        }
        public static string DeselectAll
        {
            get
            {
                return _manager.GetString("DeselectAll", Culture);
            }
        }
        public static string FanCurves
        {
            get
            {
                return _manager.GetString("FanCurves", Culture);
            }
        }
        public static string Import
        {
            get
            {
                return _manager.GetString("Import", Culture);
            }
        }
        public static string ImportDialogText
        {
            get
            {
                return _manager.GetString("ImportDialogText", Culture);
            }
        }
        public static string Loading
        {
            get
            {
                return _manager.GetString("Loading", Culture);
            }
        }
        public static string Location
        {
            get
            {
                return _manager.GetString("Location", Culture);
            }
        }
        public static string MissingControlSensor
        {
            get
            {
                return _manager.GetString("MissingControlSensor", Culture);
            }
        }
        public static string MissingFanCurve
        {
            get
            {
                return _manager.GetString("MissingFanCurve", Culture);
            }
        }
        public static string MissingSpeedSensor
        {
            get
            {
                return _manager.GetString("MissingSpeedSensor", Culture);
            }
        }
        public static string MissingTemperatureSensor
        {
            get
            {
                return _manager.GetString("MissingTemperatureSensor", Culture);
            }
        }
        public static string NameConflicts
        {
            get
            {
                return _manager.GetString("NameConflicts", Culture);
            }
        }
        public static string NothingToImportIn
        {
            get
            {
                return _manager.GetString("NothingToImportIn", Culture);
            }
        }
        public static string RestoreErrorIncreaseDelay
        {
            get
            {
                return _manager.GetString("RestoreErrorIncreaseDelay", Culture);
            }
        }
        public static string RetryFailed
        {
            get
            {
                return _manager.GetString("RetryFailed", Culture);
            }
        }
        public static string SelectAll
        {
            get
            {
                return _manager.GetString("SelectAll", Culture);
            }
        }
        /// <summary>
        /// Adding an entry means adding a matching key to this class's resource set as well as a
        /// getter here; the property alone supplies no text.
        /// </summary>
        public static string SelectConfigFile
        {
            get
            {
                return _manager.GetString("SelectConfigFile", Culture);
            }
        }
    }
}

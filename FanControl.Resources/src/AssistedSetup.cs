/*
 * Exposes the assisted setup text as static read-only properties. Each property looks up one key
 * in a single JSON-backed resource manager, using the class-wide Culture. The properties cache
 * nothing, so strings already handed out keep the language they were read in, and a later read
 * picks up the new one.
 */
using System.Globalization;

namespace FanControl.Resources
{
    /// <summary>
    /// Static text for the assisted setup screens. Its keys come from a separate JSON file from
    /// ControlCard's, so StartPercent here can be translated differently from
    /// ControlCard.StartPercent.
    /// </summary>
    public class AssistedSetup
    {
        /// <summary>
        /// The embedded resource name must stay in step with the file's location under the i18n
        /// folder. A mismatch only shows up when a property is first read.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.AssistedSetup.AssistedSetup.json");
        /// <summary>
        /// Culture is specific to this class and is read on each access. Set it together with the
        /// other resource classes' Culture properties, or screens can show mixed languages.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        public static string AllControlsNoSensors
        {
            get
            {
                // Every key is a string literal rather than nameof, so the property name and the
                // JSON key match only by convention. Renaming either one on its own leaves the
                // lookup pointing at a different entry, with no compile-time error.
                return _manager.GetString("AllControlsNoSensors", Culture);
            }
        }
        public static string AllDone
        {
            get
            {
                // AllDone, Done and AssistedSetupAllComplete are three separate keys, so a
                // translation can word each differently even where one language uses the same
                // text.
                return _manager.GetString("AllDone", Culture);
            }
        }
        public static string AssistedSetupAllComplete
        {
            get
            {
                return _manager.GetString("AssistedSetupAllComplete", Culture);
            }
        }
        public static string AssistedSetupDescription
        {
            get
            {
                // The title and the description of the setup are separate keys, so the screen can
                // show them in different places.
                return _manager.GetString("AssistedSetupDescription", Culture);
            }
        }
        public static string AssistedSetupTitle
        {
            get
            {
                return _manager.GetString("AssistedSetupTitle", Culture);
            }
        }
        public static string AvoidRunningOtherPrograms
        {
            get
            {
                return _manager.GetString("AvoidRunningOtherPrograms", Culture);
            }
        }
        public static string Calibrating
        {
            get
            {
                return _manager.GetString("Calibrating", Culture);
            }
        }
        public static string CalibrationTitle
        {
            get
            {
                return _manager.GetString("CalibrationTitle", Culture);
            }
        }
        public static string ControlSensorPairsWithSpeedSensor
        {
            get
            {
                // ControlSensorPairsWithSpeedSensor, ControlSpeedCalibration and
                // ControlSpeedPairing differ only in their endings. A typo in any of these
                // literals silently reads another entry, or none.
                return _manager.GetString("ControlSensorPairsWithSpeedSensor", Culture);
            }
        }
        public static string ControlSpeedCalibration
        {
            get
            {
                return _manager.GetString("ControlSpeedCalibration", Culture);
            }
        }
        public static string ControlSpeedPairing
        {
            get
            {
                return _manager.GetString("ControlSpeedPairing", Culture);
            }
        }
        public static string Done
        {
            get
            {
                return _manager.GetString("Done", Culture);
            }
        }
        public static string ExceptionDuringSetup
        {
            get
            {
                // Nothing about the failure itself is added here. The getter returns only the text
                // stored under this key.
                return _manager.GetString("ExceptionDuringSetup", Culture);
            }
        }
        public static string FullSpeed
        {
            get
            {
                return _manager.GetString("FullSpeed", Culture);
            }
        }
        public static string IdentificationDescription
        {
            get
            {
                return _manager.GetString("IdentificationDescription", Culture);
            }
        }
        public static string IdentificationInstructions
        {
            get
            {
                // IdentificationDescription and IdentificationInstructions are fetched
                // independently. Changing the wording of one never affects the other.
                return _manager.GetString("IdentificationInstructions", Culture);
            }
        }
        public static string IncludeNonPaired
        {
            get
            {
                // IncludeNonPaired and PairedControlsOnly are separate entries. Each needs its own
                // key in every translated JSON file.
                return _manager.GetString("IncludeNonPaired", Culture);
            }
        }
        public static string NoControlPairedSensor
        {
            get
            {
                return _manager.GetString("NoControlPairedSensor", Culture);
            }
        }
        public static string NoSensor
        {
            get
            {
                return _manager.GetString("NoSensor", Culture);
            }
        }
        public static string NoSpeedSensorReacted
        {
            get
            {
                // This is the same lookup as the rest; no count or sensor name is inserted here.
                return _manager.GetString("NoSpeedSensorReacted", Culture);
            }
        }
        public static string PairedControlsOnly
        {
            get
            {
                return _manager.GetString("PairedControlsOnly", Culture);
            }
        }
        public static string PairingUtilityDescription
        {
            get
            {
                return _manager.GetString("PairingUtilityDescription", Culture);
            }
        }
        public static string ProceedQuestion
        {
            get
            {
                return _manager.GetString("ProceedQuestion", Culture);
            }
        }
        public static string Settings
        {
            get
            {
                return _manager.GetString("Settings", Culture);
            }
        }
        public static string ShowHiddenCardsExplanation
        {
            get
            {
                // Long explanatory text is stored under a single key like the short labels, so any
                // line breaks come from the JSON value itself.
                return _manager.GetString("ShowHiddenCardsExplanation", Culture);
            }
        }
        public static string StartPercent
        {
            get
            {
                // This reads from the AssistedSetup JSON file, not from the ControlCard file.
                return _manager.GetString("StartPercent", Culture);
            }
        }
        /// <summary>
        /// Step1 through Step7 are separate keys. Adding a step needs both a new property here and
        /// a matching key in the JSON.
        /// </summary>
        public static string Step1
        {
            get
            {
                // The step number is fixed in the literal. Reordering the steps means moving text
                // between Step keys in the JSON, not editing these getters.
                return _manager.GetString("Step1", Culture);
            }
        }
        public static string Step2
        {
            get
            {
                return _manager.GetString("Step2", Culture);
            }
        }
        public static string Step3
        {
            get
            {
                return _manager.GetString("Step3", Culture);
            }
        }
        public static string Step4
        {
            get
            {
                return _manager.GetString("Step4", Culture);
            }
        }
        public static string Step5
        {
            get
            {
                return _manager.GetString("Step5", Culture);
            }
        }
        public static string Step6
        {
            get
            {
                return _manager.GetString("Step6", Culture);
            }
        }
        public static string Step7
        {
            get
            {
                // Step7 is the last step key defined. Code asking for a step by number has no
                // lookup here beyond these seven properties.
                return _manager.GetString("Step7", Culture);
            }
        }
        public static string Testing
        {
            get
            {
                // Testing is a plain label. The percentage variants below are separate keys, not
                // this text with a number added.
                return _manager.GetString("Testing", Culture);
            }
        }
        public static string Testing100
        {
            get
            {
                // The members are sorted ordinally by name, so Testing100 comes before Testing40.
                // Position in this class carries no meaning.
                return _manager.GetString("Testing100", Culture);
            }
        }
        public static string Testing40
        {
            get
            {
                // Each test level has its own key with the number built into the key name. A new
                // level needs a new property and a matching JSON entry.
                return _manager.GetString("Testing40", Culture);
            }
        }
        public static string Testing50
        {
            get
            {
                return _manager.GetString("Testing50", Culture);
            }
        }
        /// <summary>
        /// Returned exactly as stored. Any value inserted into it is the caller's job.
        /// </summary>
        public static string TestingAt
        {
            get
            {
                // Culture is read at the moment of this call, the same as for every other
                // property.
                return _manager.GetString("TestingAt", Culture);
            }
        }
    }
}

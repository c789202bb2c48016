/*
 * Supplies the labels, tooltips, help texts and error messages used on control cards. Each is a
 * static read-only property that passes a literal key and this class's own static Culture to a
 * single JsonResourceManager bound to the ControlCard JSON resource name. The static field
 * initializer creates the manager the first time the class is touched, and every later property
 * read reuses it. Nothing is cached or combined here: each getter returns what GetString yields
 * for its key at the moment of the call, so a Culture change affects only reads made afterward.
 */
using System.Globalization;

namespace FanControl.Resources
{
    /// <summary>
    /// Text for control cards. The DiscrepancyPart1 to DiscrepancyPart8 keys are each looked up on
    /// their own, and no joining happens here.
    /// </summary>
    public class ControlCard
    {
        /// <summary>
        /// The embedded resource name must match the ControlCard JSON's location. A wrong name
        /// breaks every property below at first read.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.ControlCard.ControlCard.json");
        /// <summary>
        /// Per-class culture passed on each lookup. It defaults to null, like the other resource
        /// classes.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        /// <summary>
        /// Properties in this class differ only in the key literal. Adding a text means adding a
        /// JSON entry and a property whose literal matches that entry exactly.
        /// </summary>
        public static string Auto
        {
            get
            {
                return _manager.GetString("Auto", Culture);
            }
        }
        public static string AvoidModeEnabled
        {
            get
            {
                return _manager.GetString("AvoidModeEnabled", Culture);
            }
        }
        public static string Calibrate
        {
            get
            {
                return _manager.GetString("Calibrate", Culture);
            }
        }
        /// <summary>
        /// CalibrateAuto and RecalibrateAuto are two distinct keys, so the wording for a first
        /// calibration and a repeated one can differ.
        /// </summary>
        public static string CalibrateAuto
        {
            get
            {
                return _manager.GetString("CalibrateAuto", Culture);
            }
        }
        public static string Calibrated
        {
            get
            {
                return _manager.GetString("Calibrated", Culture);
            }
        }
        /// <summary>
        /// The text is returned as stored, with no argument substitution or formatting done in this
        /// class.
        /// </summary>
        public static string ControlNotRespond
        {
            get
            {
                return _manager.GetString("ControlNotRespond", Culture);
            }
        }
        public static string CurveToBeApplied
        {
            get
            {
                return _manager.GetString("CurveToBeApplied", Culture);
            }
        }
        public static string CurveToolTip
        {
            get
            {
                return _manager.GetString("CurveToolTip", Culture);
            }
        }
        /// <summary>
        /// This returns whatever the JSON holds for this key and culture. Any naming logic built on
        /// it is left to callers.
        /// </summary>
        public static string DefaultSensorName
        {
            get
            {
                return _manager.GetString("DefaultSensorName", Culture);
            }
        }
        /// <summary>
        /// DiscrepancyFanCurve and DiscrepancyManualValue are standalone keys, separate from the
        /// numbered DiscrepancyPart series below.
        /// </summary>
        public static string DiscrepancyFanCurve
        {
            get
            {
                return _manager.GetString("DiscrepancyFanCurve", Culture);
            }
        }
        public static string DiscrepancyManualValue
        {
            get
            {
                return _manager.GetString("DiscrepancyManualValue", Culture);
            }
        }
        /// <summary>
        /// Each part is a separate JSON key. Removing or reordering parts in the JSON needs
        /// matching changes to these properties.
        /// </summary>
        public static string DiscrepancyPart1
        {
            get
            {
                // Each part makes its own GetString call, so building the full message costs eight
                // lookups. If Culture changes between those calls, the parts can come back in
                // different languages.
                return _manager.GetString("DiscrepancyPart1", Culture);
            }
        }
        public static string DiscrepancyPart2
        {
            get
            {
                return _manager.GetString("DiscrepancyPart2", Culture);
            }
        }
        public static string DiscrepancyPart3
        {
            get
            {
                return _manager.GetString("DiscrepancyPart3", Culture);
            }
        }
        public static string DiscrepancyPart4
        {
            get
            {
                return _manager.GetString("DiscrepancyPart4", Culture);
            }
        }
        public static string DiscrepancyPart5
        {
            get
            {
                return _manager.GetString("DiscrepancyPart5", Culture);
            }
        }
        public static string DiscrepancyPart6
        {
            get
            {
                return _manager.GetString("DiscrepancyPart6", Culture);
            }
        }
        public static string DiscrepancyPart7
        {
            get
            {
                return _manager.GetString("DiscrepancyPart7", Culture);
            }
        }
        public static string DiscrepancyPart8
        {
            get
            {
                // DiscrepancyPart8 is the last numbered part. A ninth part would need both a new
                // key and a new property, because this class offers no way to list the series.
                return _manager.GetString("DiscrepancyPart8", Culture);
            }
        }
        public static string EditCalibration
        {
            get
            {
                return _manager.GetString("EditCalibration", Culture);
            }
        }
        public static string EnableDisableSoftwareControl
        {
            get
            {
                return _manager.GetString("EnableDisableSoftwareControl", Culture);
            }
        }
        public static string ForceApply
        {
            get
            {
                return _manager.GetString("ForceApply", Culture);
            }
        }
        /// <summary>
        /// ForceApply, ForceApplyEnabled and ForceApplyToolTip each map to their own key, so the
        /// three texts are translated separately.
        /// </summary>
        public static string ForceApplyEnabled
        {
            get
            {
                return _manager.GetString("ForceApplyEnabled", Culture);
            }
        }
        public static string ForceApplyToolTip
        {
            get
            {
                return _manager.GetString("ForceApplyToolTip", Culture);
            }
        }
        public static string InvalidCalibrationError
        {
            get
            {
                return _manager.GetString("InvalidCalibrationError", Culture);
            }
        }
        public static string Manual
        {
            get
            {
                return _manager.GetString("Manual", Culture);
            }
        }
        public static string ManualControl
        {
            get
            {
                return _manager.GetString("ManualControl", Culture);
            }
        }
        public static string ManualFanCalibration
        {
            get
            {
                return _manager.GetString("ManualFanCalibration", Culture);
            }
        }
        /// <summary>
        /// Despite its length, this is a single key, and the whole text comes from one GetString
        /// call.
        /// </summary>
        public static string ManualPairSingleFanDescription
        {
            get
            {
                return _manager.GetString("ManualPairSingleFanDescription", Culture);
            }
        }
        public static string MatchSpeedSensor
        {
            get
            {
                return _manager.GetString("MatchSpeedSensor", Culture);
            }
        }
        /// <summary>
        /// MaximumPercent and MaxPercentHelp use differently shortened stems. GetString receives
        /// the literal, not a pattern, so neither key can be derived from the other.
        /// </summary>
        public static string MaximumPercent
        {
            get
            {
                return _manager.GetString("MaximumPercent", Culture);
            }
        }
        public static string MaxPercentHelp
        {
            get
            {
                return _manager.GetString("MaxPercentHelp", Culture);
            }
        }
        public static string MinimumPercent
        {
            get
            {
                return _manager.GetString("MinimumPercent", Culture);
            }
        }
        public static string MinPercentHelp
        {
            get
            {
                return _manager.GetString("MinPercentHelp", Culture);
            }
        }
        /// <summary>
        /// Same key name as CustomSensors.Offset, but looked up in a different JSON file, so the
        /// texts are independent.
        /// </summary>
        public static string Offset
        {
            get
            {
                // Only the key name is shared with the other class. This getter reads
                // ControlCard.Culture, which can hold a different value from the Culture of the
                // class that has the other Offset.
                return _manager.GetString("Offset", Culture);
            }
        }
        public static string OffsetHelp
        {
            get
            {
                return _manager.GetString("OffsetHelp", Culture);
            }
        }
        public static string Overridden
        {
            get
            {
                return _manager.GetString("Overridden", Culture);
            }
        }
        /// <summary>
        /// PairAuto, PairManually, PairedSpeedSensor and RemovePaired are four unrelated keys, and
        /// no getter builds one text from another.
        /// </summary>
        public static string PairAuto
        {
            get
            {
                return _manager.GetString("PairAuto", Culture);
            }
        }
        public static string PairedSpeedSensor
        {
            get
            {
                return _manager.GetString("PairedSpeedSensor", Culture);
            }
        }
        public static string PairManually
        {
            get
            {
                return _manager.GetString("PairManually", Culture);
            }
        }
        public static string RecalibrateAuto
        {
            get
            {
                return _manager.GetString("RecalibrateAuto", Culture);
            }
        }
        public static string RemovePaired
        {
            get
            {
                return _manager.GetString("RemovePaired", Culture);
            }
        }
        public static string SelectCurve
        {
            get
            {
                return _manager.GetString("SelectCurve", Culture);
            }
        }
        /// <summary>
        /// Shares its key name with AssistedSetup.StartPercent, but the lookup goes to the
        /// ControlCard JSON.
        /// </summary>
        public static string StartPercent
        {
            get
            {
                // Because this getter reads ControlCard.Culture, it can resolve in a different
                // language from the same-named key elsewhere whenever the two classes' Culture
                // values differ.
                return _manager.GetString("StartPercent", Culture);
            }
        }
        public static string StartPercentHelp
        {
            get
            {
                return _manager.GetString("StartPercentHelp", Culture);
            }
        }
        public static string StepDown
        {
            get
            {
                return _manager.GetString("StepDown", Culture);
            }
        }
        public static string StepHelp
        {
            get
            {
                return _manager.GetString("StepHelp", Culture);
            }
        }
        public static string StepUp
        {
            get
            {
                return _manager.GetString("StepUp", Culture);
            }
        }
        public static string StopPercent
        {
            get
            {
                return _manager.GetString("StopPercent", Culture);
            }
        }
        /// <summary>
        /// StopPercentHelp is the last property. Culture is a plain static property with no change
        /// notification, so a card already showing these texts keeps them until its code reads the
        /// properties again.
        /// </summary>
        public static string StopPercentHelp
        {
            get
            {
                return _manager.GetString("StopPercentHelp", Culture);
            }
        }
    }
}

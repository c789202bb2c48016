/*
 * Supplies dialog, tooltip, error and help texts as static read-only properties. Each property
 * passes a literal key and this class's own static Culture to one JsonResourceManager bound to the
 * Dialogs JSON resource name. The static field initializer creates the manager when the class is
 * first used, and every getter shares it. Each read returns one key's text, with no caching and no
 * joining, so the caller decides how the numbered parts are combined.
 */
using System.Globalization;

namespace FanControl.Resources
{
    /// <summary>
    /// General dialog text. Multi-part messages (help, PawnIo, PayPal) are stored as separate keys,
    /// each resolved on its own with the current Culture.
    /// </summary>
    public class Dialogs
    {
        /// <summary>
        /// Must equal the embedded Dialogs JSON manifest name. A mismatch appears only when a
        /// property is read.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.Dialogs.Dialogs.json");
        /// <summary>
        /// Independent of the other classes' Culture values. Keep them in step so a dialog does not
        /// mix languages.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        /// <summary>
        /// Getters here differ only in their key literal. A new dialog text needs a JSON entry plus
        /// a property whose literal equals that entry exactly.
        /// </summary>
        public static string AscendingRpmValues
        {
            get
            {
                return _manager.GetString("AscendingRpmValues", Culture);
            }
        }
        public static string CalibrationAvoidColumn
        {
            get
            {
                return _manager.GetString("CalibrationAvoidColumn", Culture);
            }
        }
        public static string CalibrationAvoidColumnTooltip
        {
            get
            {
                return _manager.GetString("CalibrationAvoidColumnTooltip", Culture);
            }
        }
        public static string CalibrationAvoidPointsContiguous
        {
            get
            {
                return _manager.GetString("CalibrationAvoidPointsContiguous", Culture);
            }
        }
        public static string CalibrationAvoidPointTooltip
        {
            get
            {
                return _manager.GetString("CalibrationAvoidPointTooltip", Culture);
            }
        }
        /// <summary>
        /// This is only an error text. The check its name suggests is not performed anywhere in
        /// this class.
        /// </summary>
        public static string CalibrationAvoidSinglePointError
        {
            get
            {
                return _manager.GetString("CalibrationAvoidSinglePointError", Culture);
            }
        }
        public static string CalibrationCommand
        {
            get
            {
                return _manager.GetString("CalibrationCommand", Culture);
            }
        }
        public static string CalibrationControlCardInstructions
        {
            get
            {
                return _manager.GetString("CalibrationControlCardInstructions", Culture);
            }
        }
        public static string CalibrationPointPercent
        {
            get
            {
                return _manager.GetString("CalibrationPointPercent", Culture);
            }
        }
        public static string CalibrationRpmAscendingError
        {
            get
            {
                return _manager.GetString("CalibrationRpmAscendingError", Culture);
            }
        }
        public static string CalibrationSpeed
        {
            get
            {
                return _manager.GetString("CalibrationSpeed", Culture);
            }
        }
        public static string CalibrationTable
        {
            get
            {
                return _manager.GetString("CalibrationTable", Culture);
            }
        }
        /// <summary>
        /// ControlHelpPart1 to ControlHelpPart4 are four separate lookups. A caller showing the
        /// whole help reads all four, and if Culture is reassigned between those reads, the parts
        /// can differ in language.
        /// </summary>
        public static string ControlHelpPart1
        {
            get
            {
                return _manager.GetString("ControlHelpPart1", Culture);
            }
        }
        public static string ControlHelpPart2
        {
            get
            {
                return _manager.GetString("ControlHelpPart2", Culture);
            }
        }
        public static string ControlHelpPart3
        {
            get
            {
                return _manager.GetString("ControlHelpPart3", Culture);
            }
        }
        public static string ControlHelpPart4
        {
            get
            {
                return _manager.GetString("ControlHelpPart4", Culture);
            }
        }
        /// <summary>
        /// The CurveHelp series has three parts rather than four, so code that joins help texts
        /// cannot assume every series has the same length.
        /// </summary>
        public static string CurveHelpPart1
        {
            get
            {
                return _manager.GetString("CurveHelpPart1", Culture);
            }
        }
        public static string CurveHelpPart2
        {
            get
            {
                return _manager.GetString("CurveHelpPart2", Culture);
            }
        }
        public static string CurveHelpPart3
        {
            get
            {
                return _manager.GetString("CurveHelpPart3", Culture);
            }
        }
        /// <summary>
        /// CustomSensorsHelp also stops at Part3.
        /// </summary>
        public static string CustomSensorsHelpPart1
        {
            get
            {
                return _manager.GetString("CustomSensorsHelpPart1", Culture);
            }
        }
        public static string CustomSensorsHelpPart2
        {
            get
            {
                return _manager.GetString("CustomSensorsHelpPart2", Culture);
            }
        }
        public static string CustomSensorsHelpPart3
        {
            get
            {
                return _manager.GetString("CustomSensorsHelpPart3", Culture);
            }
        }
        /// <summary>
        /// A separate key from AboutPage.EULALicenses, so the two can be worded differently.
        /// </summary>
        public static string EULALicenses
        {
            get
            {
                return _manager.GetString("EULALicenses", Culture);
            }
        }
        /// <summary>
        /// ExitFully, ExitKeepService and ExitMessage are separate keys, so the message and each
        /// choice are translated independently.
        /// </summary>
        public static string ExitFully
        {
            get
            {
                return _manager.GetString("ExitFully", Culture);
            }
        }
        public static string ExitKeepService
        {
            get
            {
                return _manager.GetString("ExitKeepService", Culture);
            }
        }
        public static string ExitMessage
        {
            get
            {
                return _manager.GetString("ExitMessage", Culture);
            }
        }
        public static string FailedRefreshSleep
        {
            get
            {
                return _manager.GetString("FailedRefreshSleep", Culture);
            }
        }
        /// <summary>
        /// GraphCopy, GraphPaste and GraphSelectedPoint share a prefix in name only. Each is a
        /// plain lookup with no formatting here.
        /// </summary>
        public static string GraphCopy
        {
            get
            {
                return _manager.GetString("GraphCopy", Culture);
            }
        }
        public static string GraphPaste
        {
            get
            {
                return _manager.GetString("GraphPaste", Culture);
            }
        }
        public static string GraphSelectedPoint
        {
            get
            {
                return _manager.GetString("GraphSelectedPoint", Culture);
            }
        }
        /// <summary>
        /// HidePopup is a different key from Common.Hide. It resolves in the Dialogs JSON using
        /// Dialogs.Culture, which may differ from Common.Culture.
        /// </summary>
        public static string HidePopup
        {
            get
            {
                return _manager.GetString("HidePopup", Culture);
            }
        }
        /// <summary>
        /// This is returned unformatted, so any detail shown alongside it is added outside this
        /// class.
        /// </summary>
        public static string InitFailedRetry
        {
            get
            {
                return _manager.GetString("InitFailedRetry", Culture);
            }
        }
        public static string ManualPairingInstruction
        {
            get
            {
                return _manager.GetString("ManualPairingInstruction", Culture);
            }
        }
        public static string ManualPairingTip
        {
            get
            {
                return _manager.GetString("ManualPairingTip", Culture);
            }
        }
        /// <summary>
        /// This property only supplies text. Detecting another running instance happens outside
        /// this class.
        /// </summary>
        public static string OtherInstance
        {
            get
            {
                return _manager.GetString("OtherInstance", Culture);
            }
        }
        /// <summary>
        /// PawnIoInformationPart1 to Part4 form a four-key series. PawnIoInstallationRequired and
        /// PawnIoUpdate are separate keys and not part of it.
        /// </summary>
        public static string PawnIoInformationPart1
        {
            get
            {
                return _manager.GetString("PawnIoInformationPart1", Culture);
            }
        }
        public static string PawnIoInformationPart2
        {
            get
            {
                return _manager.GetString("PawnIoInformationPart2", Culture);
            }
        }
        public static string PawnIoInformationPart3
        {
            get
            {
                return _manager.GetString("PawnIoInformationPart3", Culture);
            }
        }
        public static string PawnIoInformationPart4
        {
            get
            {
                return _manager.GetString("PawnIoInformationPart4", Culture);
            }
        }
        public static string PawnIoInstallationRequired
        {
            get
            {
                return _manager.GetString("PawnIoInstallationRequired", Culture);
            }
        }
        public static string PawnIoUpdate
        {
            get
            {
                return _manager.GetString("PawnIoUpdate", Culture);
            }
        }
        /// <summary>
        /// The PaypalDialog series runs Part1, Part2, Part3a to Part3d, then Part4 to Part7, ten
        /// keys in all. Anything that lists the series by number must also handle the lettered
        /// parts.
        /// </summary>
        public static string PaypalDialogPart1
        {
            get
            {
                return _manager.GetString("PaypalDialogPart1", Culture);
            }
        }
        public static string PaypalDialogPart2
        {
            get
            {
                return _manager.GetString("PaypalDialogPart2", Culture);
            }
        }
        /// <summary>
        /// Part3a and Part3b are two keys. Each needs its own entry in every translation file.
        /// </summary>
        public static string PaypalDialogPart3a
        {
            get
            {
                return _manager.GetString("PaypalDialogPart3a", Culture);
            }
        }
        public static string PaypalDialogPart3b
        {
            get
            {
                return _manager.GetString("PaypalDialogPart3b", Culture);
            }
        }
        /// <summary>
        /// Part3c and Part3d work like Part3a and Part3b: each is its own key, and this class gives
        /// none of them a fallback to the others.
        /// </summary>
        public static string PaypalDialogPart3c
        {
            get
            {
                return _manager.GetString("PaypalDialogPart3c", Culture);
            }
        }
        public static string PaypalDialogPart3d
        {
            get
            {
                return _manager.GetString("PaypalDialogPart3d", Culture);
            }
        }
        public static string PaypalDialogPart4
        {
            get
            {
                return _manager.GetString("PaypalDialogPart4", Culture);
            }
        }
        public static string PaypalDialogPart5
        {
            get
            {
                return _manager.GetString("PaypalDialogPart5", Culture);
            }
        }
        public static string PaypalDialogPart6
        {
            get
            {
                return _manager.GetString("PaypalDialogPart6", Culture);
            }
        }
        public static string PaypalDialogPart7
        {
            get
            {
                return _manager.GetString("PaypalDialogPart7", Culture);
            }
        }
        /// <summary>
        /// This is only a message text. No platform check happens in this class.
        /// </summary>
        public static string PlatformNotSupported
        {
            get
            {
                return _manager.GetString("PlatformNotSupported", Culture);
            }
        }
        /// <summary>
        /// ReadEULA and EULALicenses both read Dialogs.Culture, so they match in language as long
        /// as Culture is not changed between the two reads.
        /// </summary>
        public static string ReadEULA
        {
            get
            {
                return _manager.GetString("ReadEULA", Culture);
            }
        }
        /// <summary>
        /// RefreshingAfterSleep and FailedRefreshSleep are separate keys, so the in-progress text
        /// and the failure text are translated independently.
        /// </summary>
        public static string RefreshingAfterSleep
        {
            get
            {
                return _manager.GetString("RefreshingAfterSleep", Culture);
            }
        }
        public static string RefreshRequested
        {
            get
            {
                return _manager.GetString("RefreshRequested", Culture);
            }
        }
        /// <summary>
        /// SpeedHelpPart1 to SpeedHelpPart4 are the last help series here, again with one GetString
        /// call per part.
        /// </summary>
        public static string SpeedHelpPart1
        {
            get
            {
                return _manager.GetString("SpeedHelpPart1", Culture);
            }
        }
        public static string SpeedHelpPart2
        {
            get
            {
                return _manager.GetString("SpeedHelpPart2", Culture);
            }
        }
        public static string SpeedHelpPart3
        {
            get
            {
                return _manager.GetString("SpeedHelpPart3", Culture);
            }
        }
        public static string SpeedHelpPart4
        {
            get
            {
                return _manager.GetString("SpeedHelpPart4", Culture);
            }
        }
        /// <summary>
        /// Fetched on each access, so changing Culture takes effect right away.
        /// </summary>
        public static string TwoPointsRequired
        {
            get
            {
                return _manager.GetString("TwoPointsRequired", Culture);
            }
        }
        public static string UnexpectedErrorOccurred
        {
            get
            {
                return _manager.GetString("UnexpectedErrorOccurred", Culture);
            }
        }
        /// <summary>
        /// UnexpectedErrorOccurred and UnexpectedErrorSeeLog are two keys. Which one is shown, and
        /// whether a log exists, is decided outside this class.
        /// </summary>
        public static string UnexpectedErrorSeeLog
        {
            get
            {
                return _manager.GetString("UnexpectedErrorSeeLog", Culture);
            }
        }
        /// <summary>
        /// WelcomeFanControl is the final property. Like every getter here, it reads the static
        /// Culture at call time and holds no state of its own, so it can be read at any time
        /// without setup beyond an optional Culture assignment.
        /// </summary>
        public static string WelcomeFanControl
        {
            get
            {
                return _manager.GetString("WelcomeFanControl", Culture);
            }
        }
    }
}

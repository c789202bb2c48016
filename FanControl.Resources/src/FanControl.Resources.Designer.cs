using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FanControl.Resources
{
    public class FanCurves
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string Auto
        {
            get
            {
                return _manager.GetString("Auto", Culture);
            }
        }
        public static string AutoDescription
        {
            get
            {
                return _manager.GetString("AutoDescription", Culture);
            }
        }
        public static string CantBeAddedToMix
        {
            get
            {
                return _manager.GetString("CantBeAddedToMix", Culture);
            }
        }
        public static string DuplicateIdentifiers
        {
            get
            {
                return _manager.GetString("DuplicateIdentifiers", Culture);
            }
        }
        public static string Flat
        {
            get
            {
                return _manager.GetString("Flat", Culture);
            }
        }
        public static string FlatDescription
        {
            get
            {
                return _manager.GetString("FlatDescription", Culture);
            }
        }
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
        public static string Graph
        {
            get
            {
                return _manager.GetString("Graph", Culture);
            }
        }
        public static string GraphClickAndDrag
        {
            get
            {
                return _manager.GetString("GraphClickAndDrag", Culture);
            }
        }
        public static string GraphDescription
        {
            get
            {
                return _manager.GetString("GraphDescription", Culture);
            }
        }
        public static string GraphLeftClick
        {
            get
            {
                return _manager.GetString("GraphLeftClick", Culture);
            }
        }
        public static string GraphRightClick
        {
            get
            {
                return _manager.GetString("GraphRightClick", Culture);
            }
        }
        public static string Linear
        {
            get
            {
                return _manager.GetString("Linear", Culture);
            }
        }
        public static string LinearDescription
        {
            get
            {
                return _manager.GetString("LinearDescription", Culture);
            }
        }
        public static string LinearMaximumDescription
        {
            get
            {
                return _manager.GetString("LinearMaximumDescription", Culture);
            }
        }
        public static string LinearMinimumDescription
        {
            get
            {
                return _manager.GetString("LinearMinimumDescription", Culture);
            }
        }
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
        public static string MixFanCurveRestoreError
        {
            get
            {
                return _manager.GetString("MixFanCurveRestoreError", Culture);
            }
        }
        public static string NameAlreadyTaken
        {
            get
            {
                return _manager.GetString("NameAlreadyTaken", Culture);
            }
        }
        public static string RpmModeWarning
        {
            get
            {
                return _manager.GetString("RpmModeWarning", Culture);
            }
        }
        public static string Sync
        {
            get
            {
                return _manager.GetString("Sync", Culture);
            }
        }
        public static string SyncDescription
        {
            get
            {
                return _manager.GetString("SyncDescription", Culture);
            }
        }
        public static string SyncLoopError
        {
            get
            {
                return _manager.GetString("SyncLoopError", Culture);
            }
        }
        public static string Trigger
        {
            get
            {
                return _manager.GetString("Trigger", Culture);
            }
        }
        public static string TriggerDescription
        {
            get
            {
                return _manager.GetString("TriggerDescription", Culture);
            }
        }
        public static string TriggerIdleDescription
        {
            get
            {
                return _manager.GetString("TriggerIdleDescription", Culture);
            }
        }
        public static string TriggerLoadDescription
        {
            get
            {
                return _manager.GetString("TriggerLoadDescription", Culture);
            }
        }
        public static string TypeFanCurveMissingSensor
        {
            get
            {
                return _manager.GetString("TypeFanCurveMissingSensor", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.FanCurves.FanCurves.json");
    }
    public class HomePage
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string About
        {
            get
            {
                return _manager.GetString("About", Culture);
            }
        }
        public static string AddCustomSensor
        {
            get
            {
                return _manager.GetString("AddCustomSensor", Culture);
            }
        }
        public static string AddFanCurve
        {
            get
            {
                return _manager.GetString("AddFanCurve", Culture);
            }
        }
        public static string AssistedSetup
        {
            get
            {
                return _manager.GetString("AssistedSetup", Culture);
            }
        }
        public static string AssistedSetupSteps
        {
            get
            {
                return _manager.GetString("AssistedSetupSteps", Culture);
            }
        }
        public static string CalibrateControls
        {
            get
            {
                return _manager.GetString("CalibrateControls", Culture);
            }
        }
        public static string CheckForUpdate
        {
            get
            {
                return _manager.GetString("CheckForUpdate", Culture);
            }
        }
        public static string ColumnsMode
        {
            get
            {
                return _manager.GetString("ColumnsMode", Culture);
            }
        }
        public static string Controls
        {
            get
            {
                return _manager.GetString("Controls", Culture);
            }
        }
        public static string CouldNotLoadCache
        {
            get
            {
                return _manager.GetString("CouldNotLoadCache", Culture);
            }
        }
        public static string CreateNewConfig
        {
            get
            {
                return _manager.GetString("CreateNewConfig", Culture);
            }
        }
        public static string Curves
        {
            get
            {
                return _manager.GetString("Curves", Culture);
            }
        }
        public static string CustomSensors
        {
            get
            {
                return _manager.GetString("CustomSensors", Culture);
            }
        }
        public static string Donate
        {
            get
            {
                return _manager.GetString("Donate", Culture);
            }
        }
        public static string Exit
        {
            get
            {
                return _manager.GetString("Exit", Culture);
            }
        }
        public static string Fahrenheit
        {
            get
            {
                return _manager.GetString("Fahrenheit", Culture);
            }
        }
        public static string Help
        {
            get
            {
                return _manager.GetString("Help", Culture);
            }
        }
        public static string HideCalibration
        {
            get
            {
                return _manager.GetString("HideCalibration", Culture);
            }
        }
        public static string HideSpeeds
        {
            get
            {
                return _manager.GetString("HideSpeeds", Culture);
            }
        }
        public static string Home
        {
            get
            {
                return _manager.GetString("Home", Culture);
            }
        }
        public static string IdentifyFans
        {
            get
            {
                return _manager.GetString("IdentifyFans", Culture);
            }
        }
        public static string ImportFromConfig
        {
            get
            {
                return _manager.GetString("ImportFromConfig", Culture);
            }
        }
        public static string LoadConfig
        {
            get
            {
                return _manager.GetString("LoadConfig", Culture);
            }
        }
        public static string OpenLog
        {
            get
            {
                return _manager.GetString("OpenLog", Culture);
            }
        }
        public static string PairControls
        {
            get
            {
                return _manager.GetString("PairControls", Culture);
            }
        }
        public static string RefreshSensors
        {
            get
            {
                return _manager.GetString("RefreshSensors", Culture);
            }
        }
        public static string SaveConfig
        {
            get
            {
                return _manager.GetString("SaveConfig", Culture);
            }
        }
        public static string SaveConfigAs
        {
            get
            {
                return _manager.GetString("SaveConfigAs", Culture);
            }
        }
        public static string Settings
        {
            get
            {
                return _manager.GetString("Settings", Culture);
            }
        }
        public static string Setup
        {
            get
            {
                return _manager.GetString("Setup", Culture);
            }
        }
        public static string ShowHiddenCards
        {
            get
            {
                return _manager.GetString("ShowHiddenCards", Culture);
            }
        }
        public static string Speeds
        {
            get
            {
                return _manager.GetString("Speeds", Culture);
            }
        }
        public static string TemperatureUnitQuestion
        {
            get
            {
                return _manager.GetString("TemperatureUnitQuestion", Culture);
            }
        }
        public static string Theme
        {
            get
            {
                return _manager.GetString("Theme", Culture);
            }
        }
        public static string TrayIcons
        {
            get
            {
                return _manager.GetString("TrayIcons", Culture);
            }
        }
        public static string ViewOptions
        {
            get
            {
                return _manager.GetString("ViewOptions", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.HomePage.HomePage.json");
    }
    public class Parameters
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string AddFanCurve
        {
            get
            {
                return _manager.GetString("AddFanCurve", Culture);
            }
        }
        public static string AddSensor
        {
            get
            {
                return _manager.GetString("AddSensor", Culture);
            }
        }
        public static string AdvancedHysteresis
        {
            get
            {
                return _manager.GetString("AdvancedHysteresis", Culture);
            }
        }
        public static string Average
        {
            get
            {
                return _manager.GetString("Average", Culture);
            }
        }
        public static string Deadband
        {
            get
            {
                return _manager.GetString("Deadband", Culture);
            }
        }
        public static string DeadbandDescription
        {
            get
            {
                return _manager.GetString("DeadbandDescription", Culture);
            }
        }
        public static string Down
        {
            get
            {
                return _manager.GetString("Down", Culture);
            }
        }
        public static string FanSpeed
        {
            get
            {
                return _manager.GetString("FanSpeed", Culture);
            }
        }
        public static string FileName
        {
            get
            {
                return _manager.GetString("FileName", Culture);
            }
        }
        public static string Function
        {
            get
            {
                return _manager.GetString("Function", Culture);
            }
        }
        public static string Hysteresis
        {
            get
            {
                return _manager.GetString("Hysteresis", Culture);
            }
        }
        public static string HysteresisDescription
        {
            get
            {
                return _manager.GetString("HysteresisDescription", Culture);
            }
        }
        public static string HysteresisDownOnly
        {
            get
            {
                return _manager.GetString("HysteresisDownOnly", Culture);
            }
        }
        public static string IdleSpeed
        {
            get
            {
                return _manager.GetString("IdleSpeed", Culture);
            }
        }
        public static string IdleTemp
        {
            get
            {
                return _manager.GetString("IdleTemp", Culture);
            }
        }
        public static string IgnoreHysteresis
        {
            get
            {
                return _manager.GetString("IgnoreHysteresis", Culture);
            }
        }
        public static string LoadSpeed
        {
            get
            {
                return _manager.GetString("LoadSpeed", Culture);
            }
        }
        public static string LoadTemp
        {
            get
            {
                return _manager.GetString("LoadTemp", Culture);
            }
        }
        public static string Max
        {
            get
            {
                return _manager.GetString("Max", Culture);
            }
        }
        public static string MaxSpeed
        {
            get
            {
                return _manager.GetString("MaxSpeed", Culture);
            }
        }
        public static string MaxTemp
        {
            get
            {
                return _manager.GetString("MaxTemp", Culture);
            }
        }
        public static string Min
        {
            get
            {
                return _manager.GetString("Min", Culture);
            }
        }
        public static string MinSpeed
        {
            get
            {
                return _manager.GetString("MinSpeed", Culture);
            }
        }
        public static string MinTemp
        {
            get
            {
                return _manager.GetString("MinTemp", Culture);
            }
        }
        public static string Mode
        {
            get
            {
                return _manager.GetString("Mode", Culture);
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
        public static string OffsetTemperatureDescription
        {
            get
            {
                return _manager.GetString("OffsetTemperatureDescription", Culture);
            }
        }
        public static string Path
        {
            get
            {
                return _manager.GetString("Path", Culture);
            }
        }
        public static string PathDescription
        {
            get
            {
                return _manager.GetString("PathDescription", Culture);
            }
        }
        public static string ProportionalOffset
        {
            get
            {
                return _manager.GetString("ProportionalOffset", Culture);
            }
        }
        public static string ProportionalOffsetDescription
        {
            get
            {
                return _manager.GetString("ProportionalOffsetDescription", Culture);
            }
        }
        public static string ResponseTime
        {
            get
            {
                return _manager.GetString("ResponseTime", Culture);
            }
        }
        public static string ResponseTimeDescription
        {
            get
            {
                return _manager.GetString("ResponseTimeDescription", Culture);
            }
        }
        public static string SelectControl
        {
            get
            {
                return _manager.GetString("SelectControl", Culture);
            }
        }
        public static string SelectedControl
        {
            get
            {
                return _manager.GetString("SelectedControl", Culture);
            }
        }
        public static string SelectedControlDescription
        {
            get
            {
                return _manager.GetString("SelectedControlDescription", Culture);
            }
        }
        public static string Step
        {
            get
            {
                return _manager.GetString("Step", Culture);
            }
        }
        public static string StepDescription
        {
            get
            {
                return _manager.GetString("StepDescription", Culture);
            }
        }
        public static string Subtract
        {
            get
            {
                return _manager.GetString("Subtract", Culture);
            }
        }
        public static string Sum
        {
            get
            {
                return _manager.GetString("Sum", Culture);
            }
        }
        public static string Symmetric
        {
            get
            {
                return _manager.GetString("Symmetric", Culture);
            }
        }
        public static string Temp
        {
            get
            {
                return _manager.GetString("Temp", Culture);
            }
        }
        public static string TemperatureSource
        {
            get
            {
                return _manager.GetString("TemperatureSource", Culture);
            }
        }
        public static string Time
        {
            get
            {
                return _manager.GetString("Time", Culture);
            }
        }
        public static string TimeDescription
        {
            get
            {
                return _manager.GetString("TimeDescription", Culture);
            }
        }
        public static string TwiceOnTheWayDown
        {
            get
            {
                return _manager.GetString("TwiceOnTheWayDown", Culture);
            }
        }
        public static string Up
        {
            get
            {
                return _manager.GetString("Up", Culture);
            }
        }
        public static string UpDown
        {
            get
            {
                return _manager.GetString("UpDown", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.Parameters.Parameters.json");
    }
    public class SensorSettings
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string ADLX
        {
            get
            {
                return _manager.GetString("ADLX", Culture);
            }
        }
        public static string ApplicationWillRefresh
        {
            get
            {
                return _manager.GetString("ApplicationWillRefresh", Culture);
            }
        }
        public static string BeforeRefreshingConfigurationChanged
        {
            get
            {
                return _manager.GetString("BeforeRefreshingConfigurationChanged", Culture);
            }
        }
        public static string Controller
        {
            get
            {
                return _manager.GetString("Controller", Culture);
            }
        }
        public static string CopyLHMLog
        {
            get
            {
                return _manager.GetString("CopyLHMLog", Culture);
            }
        }
        public static string CPU
        {
            get
            {
                return _manager.GetString("CPU", Culture);
            }
        }
        public static string EmbeddedEC
        {
            get
            {
                return _manager.GetString("EmbeddedEC", Culture);
            }
        }
        public static string Enabled
        {
            get
            {
                return _manager.GetString("Enabled", Culture);
            }
        }
        public static string EnabledWillOverrideLHM
        {
            get
            {
                return _manager.GetString("EnabledWillOverrideLHM", Culture);
            }
        }
        public static string ExcludeUsbStorage
        {
            get
            {
                return _manager.GetString("ExcludeUsbStorage", Culture);
            }
        }
        public static string GPU
        {
            get
            {
                return _manager.GetString("GPU", Culture);
            }
        }
        public static string InstallPlugin
        {
            get
            {
                return _manager.GetString("InstallPlugin", Culture);
            }
        }
        public static string LHM
        {
            get
            {
                return _manager.GetString("LHM", Culture);
            }
        }
        public static string LHMLogCopied
        {
            get
            {
                return _manager.GetString("LHMLogCopied", Culture);
            }
        }
        public static string Memory
        {
            get
            {
                return _manager.GetString("Memory", Culture);
            }
        }
        public static string MissingSensorWillThrow
        {
            get
            {
                return _manager.GetString("MissingSensorWillThrow", Culture);
            }
        }
        public static string Motherboard
        {
            get
            {
                return _manager.GetString("Motherboard", Culture);
            }
        }
        public static string NoPluginsLoaded
        {
            get
            {
                return _manager.GetString("NoPluginsLoaded", Culture);
            }
        }
        public static string NvAPIWrapper
        {
            get
            {
                return _manager.GetString("NvAPIWrapper", Culture);
            }
        }
        public static string NvdiaZeroRPMOverride
        {
            get
            {
                return _manager.GetString("NvdiaZeroRPMOverride", Culture);
            }
        }
        public static string PluginInstalledSuccess
        {
            get
            {
                return _manager.GetString("PluginInstalledSuccess", Culture);
            }
        }
        public static string Plugins
        {
            get
            {
                return _manager.GetString("Plugins", Culture);
            }
        }
        public static string PowerMonitor
        {
            get
            {
                return _manager.GetString("PowerMonitor", Culture);
            }
        }
        public static string PSU
        {
            get
            {
                return _manager.GetString("PSU", Culture);
            }
        }
        public static string SensorSettingsText
        {
            get
            {
                return _manager.GetString("SensorSettingsText", Culture);
            }
        }
        public static string Storage
        {
            get
            {
                return _manager.GetString("Storage", Culture);
            }
        }
        public static string UpdateInterval
        {
            get
            {
                return _manager.GetString("UpdateInterval", Culture);
            }
        }
        public static string WantToContinue
        {
            get
            {
                return _manager.GetString("WantToContinue", Culture);
            }
        }
        public static string Warning
        {
            get
            {
                return _manager.GetString("Warning", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart1
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart1", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart2
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart2", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart3
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart3", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart4
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart4", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart5
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart5", Culture);
            }
        }
        public static string ZeroRPMOverrideHelpPart6
        {
            get
            {
                return _manager.GetString("ZeroRPMOverrideHelpPart6", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.SensorSettings.SensorSettings.json");
    }
    public class ServiceTrayIcon
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string ChangeConfiguration
        {
            get
            {
                return _manager.GetString("ChangeConfiguration", Culture);
            }
        }
        public static string CurrentConfigFormat
        {
            get
            {
                return _manager.GetString("CurrentConfigFormat", Culture);
            }
        }
        public static string CurrentConfigNone
        {
            get
            {
                return _manager.GetString("CurrentConfigNone", Culture);
            }
        }
        public static string CurrentConfigUnavailable
        {
            get
            {
                return _manager.GetString("CurrentConfigUnavailable", Culture);
            }
        }
        public static string CurrentConfigUnknown
        {
            get
            {
                return _manager.GetString("CurrentConfigUnknown", Culture);
            }
        }
        public static string ExitClient
        {
            get
            {
                return _manager.GetString("ExitClient", Culture);
            }
        }
        public static string ExitService
        {
            get
            {
                return _manager.GetString("ExitService", Culture);
            }
        }
        public static string NoConfigsFound
        {
            get
            {
                return _manager.GetString("NoConfigsFound", Culture);
            }
        }
        public static string OpenFanControlStopService
        {
            get
            {
                return _manager.GetString("OpenFanControlStopService", Culture);
            }
        }
        public static string RestartSensorDetection
        {
            get
            {
                return _manager.GetString("RestartSensorDetection", Culture);
            }
        }
        public static string ServiceChecking
        {
            get
            {
                return _manager.GetString("ServiceChecking", Culture);
            }
        }
        public static string ServiceNotRunning
        {
            get
            {
                return _manager.GetString("ServiceNotRunning", Culture);
            }
        }
        public static string ServiceRunning
        {
            get
            {
                return _manager.GetString("ServiceRunning", Culture);
            }
        }
        public static string ServiceUnavailable
        {
            get
            {
                return _manager.GetString("ServiceUnavailable", Culture);
            }
        }
        public static string StartService
        {
            get
            {
                return _manager.GetString("StartService", Culture);
            }
        }
        public static string Tooltip
        {
            get
            {
                return _manager.GetString("Tooltip", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.ServiceTrayIcon.ServiceTrayIcon.json");
    }
    public class SettingsPage
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string CultureText
        {
            get
            {
                return _manager.GetString("CultureText", Culture);
            }
        }
        public static string Delay
        {
            get
            {
                return _manager.GetString("Delay", Culture);
            }
        }
        public static string EditSources
        {
            get
            {
                return _manager.GetString("EditSources", Culture);
            }
        }
        public static string Font
        {
            get
            {
                return _manager.GetString("Font", Culture);
            }
        }
        public static string General
        {
            get
            {
                return _manager.GetString("General", Culture);
            }
        }
        public static string InstallPawnIo
        {
            get
            {
                return _manager.GetString("InstallPawnIo", Culture);
            }
        }
        public static string InstallPlugin
        {
            get
            {
                return _manager.GetString("InstallPlugin", Culture);
            }
        }
        public static string LoadedPlugins
        {
            get
            {
                return _manager.GetString("LoadedPlugins", Culture);
            }
        }
        public static string Nicknames
        {
            get
            {
                return _manager.GetString("Nicknames", Culture);
            }
        }
        public static string NoPlugins
        {
            get
            {
                return _manager.GetString("NoPlugins", Culture);
            }
        }
        public static string NoPluginSensorsHelpText
        {
            get
            {
                return _manager.GetString("NoPluginSensorsHelpText", Culture);
            }
        }
        public static string NotifyForUpdate
        {
            get
            {
                return _manager.GetString("NotifyForUpdate", Culture);
            }
        }
        public static string OriginalName
        {
            get
            {
                return _manager.GetString("OriginalName", Culture);
            }
        }
        public static string Plugins
        {
            get
            {
                return _manager.GetString("Plugins", Culture);
            }
        }
        public static string PluginSensors
        {
            get
            {
                return _manager.GetString("PluginSensors", Culture);
            }
        }
        public static string SecondUnit
        {
            get
            {
                return _manager.GetString("SecondUnit", Culture);
            }
        }
        public static string SelectSensorNickname
        {
            get
            {
                return _manager.GetString("SelectSensorNickname", Culture);
            }
        }
        public static string SensorNickname
        {
            get
            {
                return _manager.GetString("SensorNickname", Culture);
            }
        }
        public static string Sensors
        {
            get
            {
                return _manager.GetString("Sensors", Culture);
            }
        }
        public static string ServiceConfigurationAdminRequired
        {
            get
            {
                return _manager.GetString("ServiceConfigurationAdminRequired", Culture);
            }
        }
        public static string StartMinimized
        {
            get
            {
                return _manager.GetString("StartMinimized", Culture);
            }
        }
        public static string StartServiceOnBoot
        {
            get
            {
                return _manager.GetString("StartServiceOnBoot", Culture);
            }
        }
        public static string StartUserLogon
        {
            get
            {
                return _manager.GetString("StartUserLogon", Culture);
            }
        }
        public static string Symbol
        {
            get
            {
                return _manager.GetString("Symbol", Culture);
            }
        }
        public static string TaskSchedulerAdminRequired
        {
            get
            {
                return _manager.GetString("TaskSchedulerAdminRequired", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.SettingsPage.SettingsPage.json");
    }
    public class ThemePage
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string Input
        {
            get
            {
                return _manager.GetString("Input", Culture);
            }
        }
        public static string Previews
        {
            get
            {
                return _manager.GetString("Previews", Culture);
            }
        }
        public static string Primary
        {
            get
            {
                return _manager.GetString("Primary", Culture);
            }
        }
        public static string SampleText
        {
            get
            {
                return _manager.GetString("SampleText", Culture);
            }
        }
        public static string Secondary
        {
            get
            {
                return _manager.GetString("Secondary", Culture);
            }
        }
        public static string SyncThemeWindows
        {
            get
            {
                return _manager.GetString("SyncThemeWindows", Culture);
            }
        }
        public static string Theme
        {
            get
            {
                return _manager.GetString("Theme", Culture);
            }
        }
        public static string ThemeDark
        {
            get
            {
                return _manager.GetString("ThemeDark", Culture);
            }
        }
        public static string ThemeLight
        {
            get
            {
                return _manager.GetString("ThemeLight", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.ThemePage.ThemePage.json");
    }
    public class TrayIconsPage
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string AddTrayIconSpeed
        {
            get
            {
                return _manager.GetString("AddTrayIconSpeed", Culture);
            }
        }
        public static string AddTrayIconTemp
        {
            get
            {
                return _manager.GetString("AddTrayIconTemp", Culture);
            }
        }
        public static string CustomTrayIcons
        {
            get
            {
                return _manager.GetString("CustomTrayIcons", Culture);
            }
        }
        public static string DefaultTrayIcon
        {
            get
            {
                return _manager.GetString("DefaultTrayIcon", Culture);
            }
        }
        public static string DefaultTrayIconColor
        {
            get
            {
                return _manager.GetString("DefaultTrayIconColor", Culture);
            }
        }
        public static string MissingTrayIconSensor
        {
            get
            {
                return _manager.GetString("MissingTrayIconSensor", Culture);
            }
        }
        public static string SelectColor
        {
            get
            {
                return _manager.GetString("SelectColor", Culture);
            }
        }
        public static string SyncIconColor
        {
            get
            {
                return _manager.GetString("SyncIconColor", Culture);
            }
        }
        public static string TrayIconOrderManagedByWindows
        {
            get
            {
                return _manager.GetString("TrayIconOrderManagedByWindows", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.TrayIconsPage.TrayIconsPage.json");
    }
    public class Update
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
        public static string CurrentVersionUpToDate
        {
            get
            {
                return _manager.GetString("CurrentVersionUpToDate", Culture);
            }
        }
        public static string DisableUpdatePopupStartup
        {
            get
            {
                return _manager.GetString("DisableUpdatePopupStartup", Culture);
            }
        }
        public static string DownloadingUpdater
        {
            get
            {
                return _manager.GetString("DownloadingUpdater", Culture);
            }
        }
        public static string NewVersion
        {
            get
            {
                return _manager.GetString("NewVersion", Culture);
            }
        }
        public static string UpdateAvailable
        {
            get
            {
                return _manager.GetString("UpdateAvailable", Culture);
            }
        }
        public static string UpdateText
        {
            get
            {
                return _manager.GetString("UpdateText", Culture);
            }
        }
        public static string VersionInfoError
        {
            get
            {
                return _manager.GetString("VersionInfoError", Culture);
            }
        }
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.Update.Update.json");
    }

    public class JsonResourceManager
    {
        public const string DEFAULT_CULTURE = "en";

        private string _resourcePath;
        private string _currentCultureCode = "";
        private JObject? _currentResource;
        private JObject? _defaultResource;

        public JsonResourceManager(string resourcePath)
        {
            _resourcePath = resourcePath;
        }

        public string GetString(string key, CultureInfo cultureInfo)
        {
            cultureInfo = cultureInfo ?? CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.CurrentUICulture;
            string name = cultureInfo.Name;
            string path;

            if (_currentResource == null || name != _currentCultureCode)
            {
                _currentResource = null;
                path = name == DEFAULT_CULTURE ? _resourcePath : _resourcePath.Replace(".json", $".{name}.json");
                LoadResource(path);
                _currentCultureCode = name;

                if (_currentResource == null && cultureInfo.Name.Contains("-"))
                {
                    name = cultureInfo.TwoLetterISOLanguageName;
                    path = name == DEFAULT_CULTURE ? _resourcePath : _resourcePath.Replace(".json", $".{name}.json");
                    LoadResource(path);
                }
            }

            if (_currentResource != null)
            {
                var currentString = _currentResource[key]?.ToString();
                if (!string.IsNullOrEmpty(currentString))
                    return currentString;
            }

            if (_defaultResource == null)
                LoadDefaultResource();

            var defaultString = _defaultResource![key]?.ToString();
            if (!string.IsNullOrEmpty(defaultString))
                return defaultString;

            throw new KeyNotFoundException(key);
        }

        private void LoadResource(string resourcePath)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            var resourceName = currentAssembly.GetManifestResourceNames()
                .FirstOrDefault(x => string.Compare(resourcePath, x, ignoreCase: true) == 0);

            if (string.IsNullOrEmpty(resourceName))
                return;

            using var resourceStream = currentAssembly.GetManifestResourceStream(resourceName);

            if (resourceStream == null)
            {
                _currentResource = null;
                return;
            }

            using var reader = new StreamReader(resourceStream);

            _currentResource = JObject.Parse(reader.ReadToEnd());
        }

        private void LoadDefaultResource()
        {
            using var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourcePath);
            if(resourceStream == null)
                throw new FileNotFoundException($"Default resource file '{_resourcePath}' not found.");

            using var reader = new StreamReader(resourceStream);
            _defaultResource = JObject.Parse(reader.ReadToEnd());
        }

    }
}

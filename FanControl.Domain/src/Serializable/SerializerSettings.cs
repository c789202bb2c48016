/*
 * Builds the one set of JSON settings that every configuration file is written and read with.
 * Sections read through interfaces are resolved by converters. The builder-made maps list, per
 * interface, the concrete serializable types a saved section may be read as, current and legacy
 * forms together. The contract converters cover the remaining config interfaces. Each call returns
 * a fresh settings object, so a caller may add converters of its own before use.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;
using System.Globalization;

namespace FanControl.Serializable;

/// <summary>
/// The configuration files' format, shared by the service and the desktop program: the saved sections are read back
/// through their interfaces, older formats included.
/// </summary>
public static class SerializerSettings
{
    /// <summary>
    /// Numbers are written and parsed with the invariant culture, so a file saved where the locale
    /// writes 1,5 still stores 1.5 and reads back the same anywhere; the output is indented.
    /// </summary>
    public static JsonSerializerSettings Create()
    {
        // No type names go into the files, so the converters alone decide which class a section
        // becomes. Members a class lacks are skipped rather than failing, which lets files of
        // other formats load.
        return new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters =
            {
                new G17DoubleConverter(),
                new G9FloatConverter(),
                new CalibrationPointJsonConverter(),
                InterfaceDeserializationMap<IFanCurveId>.GetBuilder()
                    .AddType<SerializableLinearFanCurveLegacy>()
                    .AddType<SerializableLinearFanCurve>()
                    .AddType<SerializableGraphFanCurveLegacy>()
                    .AddType<SerializableGraphFanCurve>()
                    .AddType<SerializableTriggerFanCurve>()
                    .AddType<SerializableTriggerFanCurveLegacy>()
                    .AddType<SerializableFlatFanCurve>()
                    .AddType<SerializableMixFanCurveLegacy>()
                    .AddType<SerializableMixFanCurve>()
                    .AddType<SerializableSyncFanCurve>()
                    .AddType<SerializableAutoFanCurveLegacy>()
                    .AddType<SerializableAutoFanCurve>()
                    .AddType<SerializableFanCurve>()
                    .Build(),
                InterfaceDeserializationMap<IControlConfig>.GetBuilder()
                    .AddType<SerializableControlConfig>()
                    .AddType<LegacySerializableControl>()
                    .Build(),
                new InterfaceDeserializationMap<SerializableSensorId, ISensorId>(),
                new InterfaceDeserializationMap<SerializableHysteresisConfig, IHysteresisConfig>(),
                new InterfaceDeserializationMap<SerializableResponseTimeConfig, IResponseTimeConfig>(),
                InterfaceDeserializationMap<ISensorConfig>.GetBuilder()
                    .AddType<SerializableSensorConfig>()
                    .AddType<SerializableMixSensor>()
                    .AddType<SerializableTimeAverageSensor>()
                    .AddType<SerializableFileSensor>()
                    .AddType<SerializableOffsetSensor>()
                    .Build(),
                new InterfaceContractJsonConverter<IGraphFanCurveConfig>(),
                new InterfaceContractJsonConverter<ILinearFanCurveConfig>(),
                new InterfaceContractJsonConverter<IFlatFanCurveConfig>(),
                new InterfaceContractJsonConverter<IMixFanCurveConfig>(),
                new InterfaceContractJsonConverter<ITriggerFanCurveConfig>(),
                new InterfaceContractJsonConverter<ISyncFanCurveConfig>(),
                new InterfaceContractJsonConverter<IAutoFanCurveConfig>(),
                new InterfaceContractJsonConverter<IMixSensorConfig>(),
                new InterfaceContractJsonConverter<ITimeAverageSensorConfig>(),
                new InterfaceContractJsonConverter<IFileSensorConfig>(),
                new InterfaceContractJsonConverter<IOffsetSensorConfig>(),
                new InterfaceContractJsonConverter<IControlConfig>(),
                new InterfaceContractJsonConverter<ISensorConfig>(),
                new InterfaceContractJsonConverter<ISensorId>(),
            },
            Culture = CultureInfo.InvariantCulture
        };
    }
}

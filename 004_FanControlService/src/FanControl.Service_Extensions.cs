using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Service.Domain;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Newtonsoft.Json;

using System.Globalization;
using System.Reflection;

namespace FanControl.Service
{
    public static class FanControlServiceExtension
    {
        public static IServiceCollection AddWorker(this IServiceCollection services)
        {
            return services.AddHostedService<Worker>()
                 .AddSingleton<IUserEventsHandler>(sp =>
                 {
                     if (sp.GetRequiredService<IHostedService>() is IUserEventsHandler handler)
                     {
                         return handler;
                     }
                     throw new InvalidOperationException("The registered hosted service does not handle user events.");
                 });
        }

        public static IServiceCollection AddFanControlServices(this IServiceCollection services)
        {
            FileLogger logger = new FileLogger("service_log");
            var plugins = new PluginService(logger);
            var applicationClock = new ApplicationClock(TimeSpan.FromSeconds(1));
            var computerAccessLayer = new ComputerAccessLayer(logger, plugins, applicationClock);
            string appVersion = Assembly.GetExecutingAssembly().GetName().Version?.Major.ToString() ?? "0";
            var serializerSettings = GetSerializerSettings();

            var applicationState = new ApplicationState(
                            "userConfig.json",
                            serializerSettings,
                            logger,
                            appVersion);

            return services
                .AddSingleton(serializerSettings)
                .AddSingleton<ILogger>(logger)
                .AddSingleton<IPluginService>(plugins)
                .AddSingleton<IApplicationClock>(applicationClock)
                .AddSingleton(applicationClock)
                .AddSingleton<IComputerAccessLayer>(computerAccessLayer)
                .AddSingleton(computerAccessLayer)
                .AddSingleton<IApplicationState>(applicationState)
                .AddSingleton<IFanControlEngine, FanControlEngine>()
                .AddSingleton<ServiceFanControlRPCService>()
                .AddSingleton<SensorsRPCService>();
        }

        public static JsonSerializerSettings GetSerializerSettings()
        {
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
}

/*
 * Wires the background service's object graph into the dependency-injection container.
 * AddFanControlServices eagerly builds one logger, plugin service, one-second clock, hardware
 * access layer and application state, and registers those exact instances, so every consumer
 * shares them. The engine and the two RPC services are instead constructed by the container on
 * first resolution, receiving those shared instances. AddWorker adds the Worker hosted service and
 * exposes that same object as IUserEventsHandler. GetSerializerSettings builds the JSON settings
 * that are handed to the application state together with "userConfig.json" and also registered for
 * injection.
 */
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Service.Domain;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Reflection;

namespace FanControl.Service
{
	public static class FanControlServiceExtension
	{
		public static IServiceCollection AddWorker(this IServiceCollection services)
		{
			services.AddHostedService<Worker>();

			// Register singleton for direct dependency injection
			services.AddSingleton<IUserEventsHandler>(sp =>
			{
				// GetRequiredService returns the most recently registered IHostedService, so this
				// only yields the Worker while no other hosted service is added after it;
				// otherwise the factory throws on its first resolution.
				if (sp.GetRequiredService<Microsoft.Extensions.Hosting.IHostedService>() is IUserEventsHandler handler)
					return handler;
				throw new InvalidOperationException("The hosted service does not handle user events.");
			});

			return services;
		}

		public static IServiceCollection AddFanControlServices(this IServiceCollection services)
		{
			var logger = new FileLogger("service_log");
			var pluginService = new PluginService(logger);
			var clock = new ApplicationClock(TimeSpan.FromSeconds(1));
			var computerAccessLayer = new ComputerAccessLayer(logger, pluginService, clock);

			var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version?.Major.ToString() ?? "0";

			var serializerSettings = GetSerializerSettings();
			var applicationState = new ApplicationState(
				"userConfig.json",
				serializerSettings,
				logger,
				assemblyVersion);

			// The clock and the access layer are registered under both their interface and their
			// concrete type with the same instance, so resolving either form returns one shared
			// object.
			return services
				.AddSingleton(serializerSettings)
				.AddSingleton<ILogger>(logger)
				.AddSingleton<IPluginService>(pluginService)
				.AddSingleton<IApplicationClock>(clock)
				.AddSingleton(clock)
				.AddSingleton<IComputerAccessLayer>(computerAccessLayer)
				.AddSingleton(computerAccessLayer)
				.AddSingleton<FanControl.Domain.IApplicationState>(applicationState)
				.AddSingleton<IFanControlEngine, FanControlEngine>()
				.AddSingleton<ServiceFanControlRPCService>()
				.AddSingleton<SensorsRPCService>();
		}

		public static JsonSerializerSettings GetSerializerSettings()
		{
			// Json.NET uses the first converter in this array whose CanConvert accepts a type. For
			// IControlConfig, ISensorConfig and ISensorId, the deserialization maps above
			// therefore take precedence over the contract converters listed later wherever both
			// accept the type.
			var jsonConverters = new JsonConverter[]
			{
				new G17DoubleConverter(),
				new G9FloatConverter(),
				new FanControl.Domain.CalibrationPointJsonConverter(),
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
			};

			// With TypeNameHandling.None, no type metadata is read or written, so concrete types
			// for interfaces come only from the converters. Unknown properties are skipped instead
			// of failing the load. The invariant culture keeps number formatting independent of
			// the machine locale.
			return new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.None,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				Formatting = Formatting.Indented,
				Converters = jsonConverters,
				Culture = CultureInfo.InvariantCulture
			};
		}
	}
}

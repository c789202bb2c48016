/*
 * Builds and registers the service's dependency graph. AddFanControlServices creates one logger,
 * plugin service, one-second clock, computer access layer and application state up front and
 * registers those exact instances. Because of this, the interface and concrete registrations of
 * the clock and the access layer resolve to the same object. AddWorker adds Worker as a hosted
 * service and exposes it as IUserEventsHandler, which is how power and session events reach the
 * worker.
 */
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Service.Domain;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Newtonsoft.Json;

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
                     // GetRequiredService for a type with several registrations returns the last
                     // one, so this relies on Worker being the last IHostedService added, which
                     // holds because Program calls AddWorker after every other AddHostedService.
                     // If another hosted service is added later, or the last one does not
                     // implement IUserEventsHandler, resolving the handler throws.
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

            // Passing instances means the container hands out these objects instead of
            // constructing new ones. FanControlEngine and the two RPC services are built by the
            // container on first request from the singletons above.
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
            return SerializerSettings.Create();
        }
    }
}

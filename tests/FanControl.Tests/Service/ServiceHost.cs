/*
 * Starts the service in-process on config files the test writes, and hands it back only once its
 * RPC server answers. ConfigFolder is wiped and refilled on every start, so tests that use it must
 * not run in parallel. WaitForAsync polls a read until a condition holds, and DisposeAsync stops
 * the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using FanControl.IPC;
using FanControl.Service;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;

namespace FanControl.Tests.Service
{
    /// <summary>The service's host as its Program joins it (console mode), started on the test's own config files.</summary>
    internal sealed class ServiceHost : IAsyncDisposable
    {
        public static readonly string ConfigFolder = Path.Combine(Path.GetDirectoryName(typeof(ServiceHost).Assembly.Location), "Configurations");

        private ServiceHost(IHost host) => Host = host;

        public IHost Host { get; }

        /// <summary>Writes the config files (name → key → value) and starts the service; returns once its RPC server answers.</summary>
        public static async Task<ServiceHost> StartAsync(Dictionary<string, Dictionary<string, object>> configs)
        {
            // Clearing first keeps configs from an earlier test out of this one.
            if (Directory.Exists(ConfigFolder))
                Directory.Delete(ConfigFolder, true);
            Directory.CreateDirectory(ConfigFolder);
            // Each key is a file name, and its value is an object of top-level keys written with
            // the service's own serializer settings.
            foreach (var config in configs)
                File.WriteAllText(Path.Combine(ConfigFolder, config.Key), JsonConvert.SerializeObject(config.Value, FanControlServiceExtension.GetSerializerSettings()));

            var host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    services.AddFanControlServices();
                    services.AddWorker();
                })
                .Build();
            await host.StartAsync();
            var started = DateTime.UtcNow;
            while (true)
            {
                try
                {
                    // Each attempt gets one second. Until 20 seconds have passed since the start,
                    // a failed call is retried after 100 ms; after that the exception filter no
                    // longer matches and the RpcException escapes.
                    await IPCFactory.GetFanControlClient().GetProcessInfoAsync(new ProcessInfoRequest(), deadline: DateTime.UtcNow.AddSeconds(1));
                    return new ServiceHost(host);
                }
                catch (RpcException) when (DateTime.UtcNow - started < TimeSpan.FromSeconds(20))
                {
                    await Task.Delay(100);
                }
            }
        }

        public static async Task<T> WaitForAsync<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            T value = await read();
            // At most 50 more reads, 200 ms apart, about ten seconds. The last value is returned
            // even if done never held, so the caller's assertions report the failure.
            for (int i = 0; i < 50 && !done(value); i++)
            {
                await Task.Delay(200);
                value = await read();
            }
            return value;
        }

        public async ValueTask DisposeAsync()
        {
            // The host gets ten seconds to shut down before it is disposed.
            await Host.StopAsync(TimeSpan.FromSeconds(10));
            Host.Dispose();
        }
    }
}

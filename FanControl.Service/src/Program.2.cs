/*
 * Builds the host with the fan control services and worker, then runs it either under SCM or as a
 * console process. In console mode it blocks until ApplicationStopping fires, which happens on
 * Ctrl+C or any StopApplication call (such as the Exit RPC), and then stops the host.
 */
using FanControl.Domain;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.ComponentModel.Design;
using System.ServiceProcess;
using System.Threading;

namespace FanControl.Service
{
	internal static class Program
	{
		public static void Main(string[] args)
		{
			// Environment.UserInteractive is false when the process is started by the Service
			// Control Manager.
			bool runAsWindowsService = !Environment.UserInteractive;

			using var host = Host.CreateDefaultBuilder(args)
				.ConfigureServices(services =>
				{
					services.AddFanControlServices();
					services.AddWorker();
				})
				.Build();

			if (runAsWindowsService)
			{
				using var service = new Net48WindowsService(host);
				ServiceBase.Run(service);
				return;
			}

			host.Start();
			Console.WriteLine("FanControl.Service (net48) running in console mode. Press Ctrl+C to exit.");

			var lifetime = host.Services.GetRequiredService<IHostApplicationLifetime>();
			using var done = new ManualResetEventSlim(false);
			// Registered before waiting, so a stop requested at any point after startup releases
			// the wait.
			using var stopRegistration = lifetime.ApplicationStopping.Register(() => done.Set());

			Console.CancelKeyPress += (s, e) =>
			{
				// Cancelling the default termination lets the graceful host stop below run
				// instead.
				e.Cancel = true;
				lifetime.StopApplication();
			};

			done.Wait();
			host.StopAsync().GetAwaiter().GetResult();
		}
	}
}

/*
 * Runs the generic host under the Windows Service Control Manager. OnStart starts the host, OnStop
 * stops it synchronously, and power and session notifications are forwarded to the registered
 * IUserEventsHandler. A flag that is set atomically by either OnStop or the host's
 * ApplicationStopping callback ensures only the first stop path acts. When the host stops on its
 * own, the service therefore asks SCM to stop it with exit code 1.
 */
using FanControl.Domain;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.Service
{
	public sealed class Net48WindowsService : ServiceBase
	{
		private readonly IHost _host;
		private readonly IDisposable _applicationStoppingRegistration;
		/// <summary>
		/// 0 until a stop has begun from either side, then 1; only changed through
		/// Interlocked.Exchange.
		/// </summary>
		private int _serviceStopRequested;

		public Net48WindowsService(IHost host)
		{
			_host = host;
			ServiceName = "FanControl.Service";

			var lifetime = _host.Services.GetService<IHostApplicationLifetime>();
			// Null when no lifetime service is registered, in which case host-initiated stops are
			// not mirrored to SCM.
			_applicationStoppingRegistration = lifetime?.ApplicationStopping.Register(OnHostApplicationStopping);

			// ServiceBase only delivers OnSessionChange and OnPowerEvent when these flags are set
			// before the service starts.
			CanHandleSessionChangeEvent = true;
			CanHandlePowerEvent = true;
		}

		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			var handler = _host.Services.GetService<IUserEventsHandler>();
			handler?.OnPowerEvent(powerStatus);

			return base.OnPowerEvent(powerStatus);
		}

		protected override void OnSessionChange(SessionChangeDescription changeDescription)
		{
			var handler = _host.Services.GetService<IUserEventsHandler>();
			handler?.OnSessionChange(changeDescription.Reason);

			base.OnSessionChange(changeDescription);
		}

		protected override void OnStart(string[] args)
		{
			_host.Start();
		}

		protected override void OnStop()
		{
			// Set before StopAsync, so the ApplicationStopping callback raised during that stop
			// sees 1 and does nothing.
			Interlocked.Exchange(ref _serviceStopRequested, 1);
			_host.StopAsync().GetAwaiter().GetResult();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_applicationStoppingRegistration?.Dispose();
			}

			base.Dispose(disposing);
		}

		private void OnHostApplicationStopping()
		{
			// If the host stops for reasons unrelated to a Windows Service stop request,
			// proactively stop the service so SCM can restart it via recovery policy.
			if (Interlocked.Exchange(ref _serviceStopRequested, 1) != 0)
				return;

			// Stop runs on a separate thread so the host's stopping callback is not blocked while
			// SCM drives OnStop.
			_ = Task.Run(() =>
			{
				try
				{
					ExitCode = 1;
					Stop();
				}
				catch
				{
					// If stopping through SCM throws, the process still ends with code 1.
					Environment.Exit(1);
				}
			});
		}
	}
}

/*
 * Answers the control RPCs sent to this background instance. Exit always ends the host through
 * IHostApplicationLifetime.StopApplication, while RequestTakeover does so only when the requester
 * reports a running UI. In both cases the reply is still returned. Config commands go to the
 * shared application state, and Refresh goes to the hardware access layer. Every reply carries the
 * account name the process runs under.
 */
using FanControl.Domain;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace FanControl.Service
{
	public class ServiceFanControlRPCService : FanControlRPC.FanControlRPCBase
	{
		private readonly IHostApplicationLifetime _lifetime;
		private readonly IApplicationState _applicationState;
		private readonly IComputerAccessLayer _computerAccessLayer;

		public ServiceFanControlRPCService(
			IHostApplicationLifetime lifetime,
			IApplicationState applicationState,
			IComputerAccessLayer computerAccessLayer)
		{
			_lifetime = lifetime;
			_applicationState = applicationState;
			_computerAccessLayer = computerAccessLayer;
		}

		public override Task<TakeoverReply> RequestTakeover(TakeoverRequest request, ServerCallContext context)
		{
			// This service instance is running in background. A UI client requesting takeover is considered valid.
			if (request.Requester == ProcessType.ProcessType_UiRunning)
			{
				// StopApplication only signals shutdown, so the reply below is still sent. Under
				// SCM this raises ApplicationStopping, and Net48WindowsService then stops the
				// service with exit code 1 because no SCM stop was requested.
				_lifetime.StopApplication();
				return Task.FromResult(new TakeoverReply
				{
					Status = CommandStatus.CommandStatus_Accepted,
					User = Environment.UserName
				});
			}

			// Any other requester type is refused and the service keeps running.
			return Task.FromResult(new TakeoverReply
			{
				Status = CommandStatus.CommandStatus_Error,
				User = Environment.UserName
			});
		}

		public override Task<ProcessInfoReply> GetProcessInfo(ProcessInfoRequest request, ServerCallContext context)
		{
			return Task.FromResult(new ProcessInfoReply
			{
				Process = ProcessType.ProcessType_ServiceRunning,
				User = Environment.UserName,
				Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty
			});
		}

		public override Task<CommandReply> Exit(ExitRequest request, ServerCallContext context)
		{
			// The requester is not checked; any caller can end the host.
			_lifetime.StopApplication();
			return Task.FromResult(new CommandReply
			{
				Status = CommandStatus.CommandStatus_Ok,
				User = Environment.UserName
			});
		}

		public override Task<CommandReply> ShowWindow(ShowWindowRequest request, ServerCallContext context)
		{
			// Background service does not have a UI window.
			return Task.FromResult(new CommandReply
			{
				Status = CommandStatus.CommandStatus_NotRunning,
				User = Environment.UserName
			});
		}

		public override Task<CommandReply> LoadConfig(LoadConfigRequest request, ServerCallContext context)
		{
			// A blank path returns Error without touching the application state.
			if (!string.IsNullOrWhiteSpace(request.Path))
			{
				if (_applicationState.LoadFromPath(request.Path))
				{
					// Records the newly loaded file name under the "CurrentConfigFileName" cache
					// key, and only after a successful load.
					_applicationState.SavePartialCache("CurrentConfigFileName", _applicationState.CurrentConfigFileName);
					return Task.FromResult(new CommandReply
					{
						Status = CommandStatus.CommandStatus_Ok,
						User = Environment.UserName
					});
				}
			}

			return Task.FromResult(new CommandReply { Status = CommandStatus.CommandStatus_Error, User = Environment.UserName });
		}

		public override Task<ListAvailableConfigsReply> ListAvailableConfigs(ListAvailableConfigsRequest request, ServerCallContext context)
		{
			var reply = new ListAvailableConfigsReply
			{
				CurrentConfig = _applicationState.CurrentConfigFileName ?? string.Empty,
				ConfigFolder = _applicationState.ConfigFolder ?? string.Empty
			};
			reply.Configs.AddRange(_applicationState.GetAvailableConfigs());
			return Task.FromResult(reply);
		}

		public override Task<CommandReply> Refresh(RefreshRequest request, ServerCallContext context)
		{
			// The reply is always Ok; the result of Refresh is not inspected.
			_computerAccessLayer.Refresh();
			return Task.FromResult(new CommandReply
			{
				Status = CommandStatus.CommandStatus_Ok,
				User = Environment.UserName
			});
		}
	}
}

/*
 * Answers control commands from other FanControl processes over gRPC on behalf of the service.
 * Commands that end the service call StopApplication, which begins host shutdown while the reply
 * is still returned. Config commands go to the shared IApplicationState, and Refresh goes to the
 * computer access layer. Every reply carries the account name the service process runs under.
 */
using FanControl.Domain;

using Grpc.Core;

using Microsoft.Extensions.Hosting;

using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using static FanControlRPC;

namespace FanControl.Service;

public class ServiceFanControlRPCService : FanControlRPCBase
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
        // Only a tray requester is accepted: the service stops itself and replies Accepted. Any
        // other requester gets Error, and the service keeps running.
        if (request.Requester == ProcessType.Tray)
        {
            _lifetime.StopApplication();
            return Task.FromResult(new TakeoverReply { Status = CommandStatus.Accepted, User = Environment.UserName });
        }

        return Task.FromResult(new TakeoverReply { Status = CommandStatus.Error, User = Environment.UserName });
    }

    public override Task<ProcessInfoReply> GetProcessInfo(ProcessInfoRequest request, ServerCallContext context)
    {
        return Task.FromResult(new ProcessInfoReply
        {
            Process = ProcessType.Service,
            User = Environment.UserName,
            Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty
        });
    }

    public override Task<CommandReply> Exit(ExitRequest request, ServerCallContext context)
    {
        _lifetime.StopApplication();
        return Task.FromResult(new CommandReply { Status = CommandStatus.Success, User = Environment.UserName });
    }

    public override Task<CommandReply> ShowWindow(ShowWindowRequest request, ServerCallContext context)
    {
        // Nothing is shown, and the reply is NoOp.
        return Task.FromResult(new CommandReply { Status = CommandStatus.NoOp, User = Environment.UserName });
    }

    public override Task<CommandReply> LoadConfig(LoadConfigRequest request, ServerCallContext context)
    {
        // A blank path fails without calling LoadFromPath. The cache write happens after a
        // successful load, so it stores the newly current file name under "CurrentConfigFileName".
        if (!string.IsNullOrWhiteSpace(request.Path) && _applicationState.LoadFromPath(request.Path))
        {
            _applicationState.SavePartialCache("CurrentConfigFileName", _applicationState.CurrentConfigFileName);
            return Task.FromResult(new CommandReply { Status = CommandStatus.Success, User = Environment.UserName });
        }

        return Task.FromResult(new CommandReply { Status = CommandStatus.Error, User = Environment.UserName });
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
        // Refresh runs on the request thread, so the Success reply is sent only after it returns.
        _computerAccessLayer.Refresh();
        return Task.FromResult(new CommandReply { Status = CommandStatus.Success, User = Environment.UserName });
    }
}

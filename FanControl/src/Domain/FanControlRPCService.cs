/*
 * Every call is answered with an already completed task. Calls that only read data reply at once.
 * Calls that touch the UI are handed to the dispatcher: waited for when the reply depends on the
 * result, as with loading a config, or queued when it does not, as with showing the window or
 * refreshing. Exits are delayed on a thread-pool timer so the reply leaves before the program
 * shuts down.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using FanControl.ViewModels;

using Grpc.Core;

using static FanControlRPC;

namespace FanControl.Domain;

/// <summary>
/// The program's side of the gRPC interface, served while the program runs the engine. The service asking to take
/// over is answered Success and the program ends, so the service gets the engine; a second start of the program
/// forwards its show, exit, refresh and load-config requests here.
/// </summary>
public sealed class FanControlRPCService : FanControlRPCBase
{
    private readonly IApplicationContext _context;
    private readonly IApplicationState _applicationState;
    private readonly IMainWindowService _mainWindowService;
    /// <summary>
    /// Resolved only when a refresh runs, so the view model need not exist when the service is
    /// built.
    /// </summary>
    private readonly Func<MainWindowViewModel> _viewModel;

    public FanControlRPCService(IApplicationContext context, IApplicationState applicationState, IMainWindowService mainWindowService, Func<MainWindowViewModel> viewModel)
    {
        _context = context;
        _applicationState = applicationState;
        _mainWindowService = mainWindowService;
        _viewModel = viewModel;
    }

    public override Task<TakeoverReply> RequestTakeover(TakeoverRequest request, ServerCallContext context)
    {
        if (request.Requester == ProcessType.Service)
        {
            // The program ends after the reply is sent; its engine mutex then goes to the service.
            ExitSoon();
            return Task.FromResult(new TakeoverReply { Status = CommandStatus.Success, User = Environment.UserName });
        }

        // Any other requester is refused with Error, and the program keeps running.
        return Task.FromResult(new TakeoverReply { Status = CommandStatus.Error, User = Environment.UserName });
    }

    public override Task<ProcessInfoReply> GetProcessInfo(ProcessInfoRequest request, ServerCallContext context)
    {
        // The reply carries the full assembly version, or an empty string when there is none.
        return Task.FromResult(new ProcessInfoReply
        {
            Process = ProcessType.Tray,
            User = Environment.UserName,
            Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty
        });
    }

    public override Task<CommandReply> Exit(ExitRequest request, ServerCallContext context)
    {
        ExitSoon();
        return Task.FromResult(new CommandReply { Status = CommandStatus.Success, User = Environment.UserName });
    }

    public override Task<CommandReply> ShowWindow(ShowWindowRequest request, ServerCallContext context)
    {
        // Queued rather than waited for, so the reply does not wait for the window to open.
        _context.BeginInvoke(_mainWindowService.ShowMainWindow);
        return Task.FromResult(new CommandReply { Status = CommandStatus.Success, User = Environment.UserName });
    }

    public override Task<CommandReply> LoadConfig(LoadConfigRequest request, ServerCallContext context)
    {
        // A blank path is refused without reaching the UI thread; otherwise the load runs on the
        // UI thread and its result sets the status.
        var loaded = !string.IsNullOrWhiteSpace(request.Path) && _context.Invoke(() => _applicationState.LoadFromPath(request.Path));
        return Task.FromResult(new CommandReply { Status = loaded ? CommandStatus.Success : CommandStatus.Error, User = Environment.UserName });
    }

    public override Task<ListAvailableConfigsReply> ListAvailableConfigs(ListAvailableConfigsRequest request, ServerCallContext context)
    {
        // Nulls become empty strings because protobuf string fields do not accept null.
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
        _context.BeginInvoke(() => _viewModel().RefreshCommand.Execute(null));
        // The status is Accepted rather than Success because the refresh is only queued when the
        // reply is sent.
        return Task.FromResult(new CommandReply { Status = CommandStatus.Accepted, User = Environment.UserName });
    }

    private void ExitSoon()
    {
        // The 200 ms delay lets the reply reach the caller. The exit then runs on the thread pool
        // and dispatches the shutdown to the UI thread through the context.
        _ = Task.Delay(TimeSpan.FromMilliseconds(200)).ContinueWith(_ => _context.Exit(), TaskScheduler.Default);
    }
}

using System;
using System.Threading.Tasks;

using FanControl.Plugins;
using FanControl.ViewModels;
using FanControl.Views;

using MaterialDesignThemes.Wpf;

namespace FanControl.Domain;

/// <summary>
/// The program's plugin loader: plugins get a logger, a message dialog and the main window through the plugin API.
/// Load errors are shown to the user.
/// </summary>
public sealed class PluginService : PluginServiceBase
{
    private readonly IPluginLogger _pluginLogger;
    private readonly IPluginDialog _pluginDialog;
    private readonly IPluginApplicationControl _pluginApplicationControl;

    /// <summary>
    /// The dialog service and the main window are taken lazily: plugins load while the container is still being
    /// resolved, and they only need these once they run.
    /// </summary>
    public PluginService(ILogger logger, IApplicationContext context, Lazy<IDialogService> dialogService, Lazy<IMainWindowService> mainWindowService) : base(logger, true)
    {
        _pluginLogger = new PluginLogger(logger);
        _pluginDialog = new PluginDialog(context, dialogService);
        _pluginApplicationControl = new PluginApplicationControl(context, mainWindowService);
    }

    protected override bool TryResolveDependency(Type parameterType, out object? dependency)
    {
        if (parameterType == typeof(IPluginLogger))
        {
            dependency = _pluginLogger;
            return true;
        }

        if (parameterType == typeof(IPluginDialog))
        {
            dependency = _pluginDialog;
            return true;
        }

        if (parameterType == typeof(IPluginApplicationControl))
        {
            dependency = _pluginApplicationControl;
            return true;
        }

        dependency = null;
        return false;
    }

    private sealed class PluginDialog : IPluginDialog
    {
        private readonly IApplicationContext _context;
        private readonly Lazy<IDialogService> _dialogService;

        public PluginDialog(IApplicationContext context, Lazy<IDialogService> dialogService)
        {
            _context = context;
            _dialogService = dialogService;
        }

        public Task ShowMessageDialog(string message)
        {
            var dialogService = _dialogService.Value;
            return _context.Invoke(() => dialogService.ShowDialog<MessageDialog>(new MessageViewModel(_context, dialogService)
            {
                Icon = PackIconKind.InformationOutline,
                Text = message
            }));
        }
    }

    private sealed class PluginApplicationControl : IPluginApplicationControl
    {
        private readonly IApplicationContext _context;
        private readonly Lazy<IMainWindowService> _mainWindowService;

        public PluginApplicationControl(IApplicationContext context, Lazy<IMainWindowService> mainWindowService)
        {
            _context = context;
            _mainWindowService = mainWindowService;
        }

        public void ShowMainWindow()
        {
            _context.Invoke(() => _mainWindowService.Value.ShowMainWindow());
        }
    }
}

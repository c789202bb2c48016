using System.Windows;

namespace FanControl;

/// <summary>
/// The WPF application: its start, session end and exit go to <see cref="Bootstrap"/>.
/// </summary>
public partial class App : Application
{
    private Bootstrap? _bootstrap;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        _bootstrap = new Bootstrap(this);
        await _bootstrap.Startup(e);
    }

    /// <summary>
    /// The session's end is held here: Bootstrap asks to save unsaved changes and then ends the program itself.
    /// </summary>
    protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
    {
        base.OnSessionEnding(e);
        if (_bootstrap == null)
        {
            return;
        }

        e.Cancel = true;
        _bootstrap.OnSessionEnding(e.ReasonSessionEnding == ReasonSessionEnding.Shutdown);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _bootstrap?.Dispose();
        base.OnExit(e);
    }
}

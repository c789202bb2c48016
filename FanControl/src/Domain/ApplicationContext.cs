/*
 * Forwards UI work and shutdown to the WPF application it wraps, and opens files and links through
 * the shell.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace FanControl.Domain;

/// <summary>
/// <see cref="IApplicationContext"/> over the WPF application: its dispatcher runs the UI work and its Shutdown ends
/// the program.
/// </summary>
public sealed class ApplicationContext : IApplicationContext
{
    private readonly Application _application;

    public ApplicationContext(Application application)
    {
        _application = application;
    }

    public bool IsExiting { get; private set; }

    public void Exit() => Exit(0);

    public void Exit(int exitCode)
    {
        // The flag is raised before the shutdown is dispatched, so code that checks it during
        // shutdown already sees it set.
        IsExiting = true;
        Invoke(() => _application.Shutdown(exitCode));
    }

    public void Invoke(Action action) => _application.Dispatcher.Invoke(action);

    public T Invoke<T>(Func<T> func) => _application.Dispatcher.Invoke(func);

    public DispatcherOperation BeginInvoke(Action action) => _application.Dispatcher.BeginInvoke(action);

    public DispatcherOperation<Task> InvokeAsync(Func<Task> action) => _application.Dispatcher.InvokeAsync(action);

    /// <summary>
    /// UseShellExecute makes the shell open the path or link with its associated program instead of
    /// starting it as an executable.
    /// </summary>
    public void OpenFile(string path) => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

    public void OpenURL(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    /// <summary>
    /// The clipboard is reached from the UI thread because WPF's clipboard needs that STA thread.
    /// </summary>
    public void SetClipboard(string text) => Invoke(() => Clipboard.SetText(text));
}

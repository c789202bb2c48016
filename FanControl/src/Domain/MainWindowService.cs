/*
 * Manages the single main window: it builds the window lazily from the view-model factory,
 * restores saved bounds, shows and activates it, and reports its visibility to subscribers.
 * Subscriptions store an attach callback in a shared list, run at once on an existing window and
 * again on every window CreateMainWindow makes, so they survive window recreation. Unless the
 * application is exiting, a close is cancelled and replaced by a dispatcher task that prompts to
 * save, then closes the window, detaches it from the application and trims memory, so the next
 * ShowMainWindow builds a fresh window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FanControl.Resources;
using FanControl.ViewModels;

namespace FanControl.Domain;

public sealed class MainWindowService : IMainWindowService
{
    private readonly Application _application;
    private readonly Func<MainWindowViewModel> _viewModelFactory;
    private readonly IApplicationState _state;
    private readonly IApplicationContext _applicationContext;

    /// <summary>
    /// One attach callback per live subscription; each is removed again when its subscription is
    /// disposed.
    /// </summary>
    private readonly List<Action<Window>> _windowAttachHandlers = [];
    /// <summary>
    /// Non-null and incomplete while a save prompt is running, which makes repeated close requests
    /// no-ops.
    /// </summary>
    private Task? _closingTask;

    [DllImport("kernel32.dll")]
    static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

    public MainWindowService(Application application, Func<MainWindowViewModel> viewModelFactory, IApplicationState state, IApplicationContext applicationContext)
    {
        _application = application;
        _viewModelFactory = viewModelFactory;
        _state = state;
        _applicationContext = applicationContext;
    }

    public event EventHandler? ClosingRequested;

    public bool MainWindowIsVisible => _application.MainWindow?.IsVisible ?? false;

    public void ShowMainWindow()
    {
        Window window = GetOrCreateMainWindow();

        if (!window.IsVisible)
        {
            window.Show();
        }

        // Show does not restore a minimized window, so the state is reset before Activate brings
        // it to the front.
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();
    }

    public void CloseMainWindow()
    {
        _application.MainWindow?.Close();
    }

    /// <summary>
    /// onLoaded fires when the window loads or comes back from minimized; onClosed fires when it is
    /// minimized or closed outside application exit.
    /// </summary>
    public IDisposable SubscribeToMainWindow(Action onLoaded, Action onClosed)
    {
        // Makes a restore raise onLoaded only after a minimize raised onClosed, so Normal to
        // Maximized changes are ignored.
        var wasMinimized = false;

        void OnAttachedWindowLoaded(object? sender, EventArgs args)
        {
            if (sender is not Window attachedWindow)
            {
                return;
            }

            attachedWindow.Loaded -= OnAttachedWindowLoaded;
            onLoaded();
        }

        void OnAttachedWindowClosed(object? sender, EventArgs args)
        {
            if (sender is not Window attachedWindow)
            {
                return;
            }

            attachedWindow.Loaded -= OnAttachedWindowLoaded;
            attachedWindow.Closed -= OnAttachedWindowClosed;
            attachedWindow.StateChanged -= OnAttachedWindowStateChanged;

            if (!_applicationContext.IsExiting)
            {
                onClosed();
            }
        }

        void AttachWindowHandlers(Window attachedWindow)
        {
            attachedWindow.Closed += OnAttachedWindowClosed;
            attachedWindow.StateChanged += OnAttachedWindowStateChanged;

            // An unloaded window defers onLoaded to its Loaded event; a loaded but minimized
            // window gets it later from the restore in OnAttachedWindowStateChanged.
            if (!attachedWindow.IsLoaded)
            {
                attachedWindow.Loaded += OnAttachedWindowLoaded;
                return;
            }

            if (attachedWindow.WindowState != WindowState.Minimized)
            {
                onLoaded();
            }
        }

        void OnAttachedWindowStateChanged(object? sender, EventArgs e)
        {
            if (sender is not Window attachedWindow)
            {
                return;
            }

            if (attachedWindow.WindowState == WindowState.Minimized)
            {
                wasMinimized = true;
                onClosed();
            }
            else if (wasMinimized)
            {
                wasMinimized = false;
                onLoaded();
                // After a restore the window has loaded, so a still-pending Loaded handler is
                // dropped to avoid a second onLoaded.
                attachedWindow.Loaded -= OnAttachedWindowLoaded;
            }
        }

        void OnSubscriptionDisposed()
        {
            // Each call has its own closure, so this delegate equals only this subscription's
            // entry.
            _windowAttachHandlers.Remove(AttachWindowHandlers);

            if (_application.MainWindow is not null)
            {
                _application.MainWindow.Loaded -= OnAttachedWindowLoaded;
                _application.MainWindow.Closed -= OnAttachedWindowClosed;
                _application.MainWindow.StateChanged -= OnAttachedWindowStateChanged;
            }
        }

        _windowAttachHandlers.Add(AttachWindowHandlers);

        if (_application.MainWindow is { } currentWindow)
        {
            // Seeds the flag so restoring a window that was already minimized still raises
            // onLoaded.
            wasMinimized = currentWindow.WindowState == WindowState.Minimized;
            AttachWindowHandlers(currentWindow);
        }

        return new Disposable(OnSubscriptionDisposed);
    }

    private MainWindow GetOrCreateMainWindow()
    {
        return _application.MainWindow as MainWindow ?? CreateMainWindow();
    }

    private MainWindow CreateMainWindow()
    {
        MainWindowViewModel viewModel = _viewModelFactory();
        MainWindow mainWindow = new()
        {
            DataContext = viewModel
        };

        mainWindow.Closing += MainWindow_Closing;
        SetWindowPosition(mainWindow, viewModel.WindowSettings);

        // Set before the callbacks run, so disposing a subscription can find and unhook this
        // window.
        _application.MainWindow = mainWindow;
        // Iterates a snapshot so callbacks that change the list cannot break the loop.
        foreach (Action<Window> attachWindowHandler in _windowAttachHandlers.ToArray())
        {
            attachWindowHandler(mainWindow);
        }

        return mainWindow;
    }

    private void MainWindow_Closing(object? sender, CancelEventArgs e)
    {
        if (_applicationContext.IsExiting)
        {
            return;
        }

        // The real close happens later in the dispatcher task, after the save prompt.
        e.Cancel = true;

        if (_closingTask is not null && !_closingTask.IsCompleted)
        {
            return;
        }

        ClosingRequested?.Invoke(this, EventArgs.Empty);

        // InvokeAsync yields a task of a task; Unwrap gives one that completes when the whole
        // async flow ends.
        DispatcherOperation<Task> task = _application.Dispatcher.InvokeAsync(async () =>
        {
            try
            {
                SaveResult saveResult = await _viewModelFactory().AskForSaveIfChanged(true);
                // Cancelling leaves the window open; finally still clears _closingTask so a later
                // close can retry.
                if (saveResult == SaveResult.Cancel)
                {
                    return;
                }

                _state.SaveCache();

                Window mainWindow = _application.MainWindow!;
                // Unhooked first, otherwise this Close would be cancelled again by this handler.
                mainWindow.Closing -= MainWindow_Closing;
                mainWindow.Close();

                // Dropping these references lets the window and view model be collected.
                mainWindow.DataContext = null;
                _application.MainWindow = null;

                GC.WaitForPendingFinalizers();
                GC.Collect();
                // Passing -1 for both sizes asks Windows to trim as many pages as possible from
                // the working set.
                EmptyWorkingSet();
            }
            finally
            {
                _closingTask = null;
            }
        });
        _closingTask = task.Task.Unwrap();
    }

    private static void SetWindowPosition(Window window, WindowSettingsViewModel settings)
    {
#pragma warning disable CS0618 // Type or member is obsolete
        // First launch centers the window and ignores saved bounds.
        if (settings.FirstLaunch)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return;
        }

        window.Top = settings.Top;
        window.Left = settings.Left;
        window.Width = settings.Width;
        window.Height = settings.Height;

        // Re-centers on the primary working area; a 1920-wide area and 800-wide window give Left =
        // 0 + (1920 - 800) / 2 = 560.
        if (IsOffScreen(window))
        {
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.PrimaryScreen;
            window.Left = screen.WorkingArea.Left + (screen.WorkingArea.Width - window.Width) / 2;
            window.Top = screen.WorkingArea.Top + (screen.WorkingArea.Height - window.Height) / 2;
        }
#pragma warning restore CS0618 // Type or member is obsolete
    }

    private static bool IsOffScreen(Window window)
    {
        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
        {
            // Only the top-left corner is tested, so a window is kept while that point lies inside
            // any screen's working area.
            if (screen.WorkingArea.Contains((int)window.Left, (int)window.Top))
            {
                return false;
            }
        }

        return true;
    }

    private static void EmptyWorkingSet()
    {
        SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
    }
}

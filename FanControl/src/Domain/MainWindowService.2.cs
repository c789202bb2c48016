/*
 * Creates, shows and tears down the application's main window, and lets other code follow when
 * that window becomes usable or goes away. The window is built on first use from a new view model,
 * placed from saved settings and stored as the application's main window. Every registered attach
 * handler then runs against it, so subscriptions made before the window existed still get wired.
 * Closing is intercepted: unless the application is exiting, the close is cancelled and a save
 * prompt runs on the dispatcher. Only if the user does not cancel is the window really closed,
 * released and its memory reclaimed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace FanControl.Domain
{
    public sealed class MainWindowService : IMainWindowService
    {
        private readonly Application _application;
        private readonly Func<ViewModels.MainWindowViewModel> _viewModelFactory;
        private readonly IApplicationState _state;
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Holds the running save-and-close sequence so close attempts made while the prompt is
        /// open are ignored; it is reset to null when that sequence ends.
        /// </summary>
        private Task _closingTask;

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// One attach callback per live subscription; each newly created window is passed to all of
        /// them.
        /// </summary>
        private readonly List<Action<Window>> _windowAttachHandlers = new List<Action<Window>>();

        public event EventHandler ClosingRequested;

        public MainWindowService(
            Application application,
            Func<ViewModels.MainWindowViewModel> viewModelFactory,
            IApplicationState state,
            IApplicationContext applicationContext)
        {
            _application = application;
            _viewModelFactory = viewModelFactory;
            _state = state;
            _applicationContext = applicationContext;
        }

        public bool MainWindowIsVisible => _application.MainWindow?.IsVisible ?? false;

        public void ShowMainWindow()
        {
            // Creates the window if needed; a hidden or minimized window is shown and restored
            // before it is activated.
            var window = GetOrCreateMainWindow();
            if (!window.IsVisible) window.Show();
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        }

        public void CloseMainWindow() => _application.MainWindow?.Close();

        /// <summary>
        /// Calls onLoaded when the window becomes usable (first load or restore from minimized) and
        /// onClosed when it is minimized or closed outside application exit. Handlers go on the
        /// current window now and on any window created later; disposing detaches them.
        /// </summary>
        public IDisposable SubscribeToMainWindow(Action onLoaded, Action onClosed)
        {
            // Shared by the local handlers below; it records a minimize so that only the restore
            // that follows fires onLoaded.
            bool wasMinimized = false;

            void OnWindowLoadedWhileHidden(object sender, EventArgs args)
            {
                if (sender is Window window)
                {
                    // Unsubscribes itself, so later Loaded events do not call onLoaded again.
                    window.Loaded -= OnWindowLoadedWhileHidden;
                    onLoaded();
                }
            }

            void OnWindowClosed(object sender, EventArgs args)
            {
                if (sender is Window window)
                {
                    window.Loaded -= OnWindowLoadedWhileHidden;
                    window.Closed -= OnWindowClosed;
                    window.StateChanged -= OnStateChanged;
                    // During exit onClosed is skipped, but the handlers are removed either way.
                    if (!_applicationContext.IsExiting) onClosed();
                }
            }

            void AttachHandlers(Window attachedWindow)
            {
                attachedWindow.Closed += OnWindowClosed;
                attachedWindow.StateChanged += OnStateChanged;
                // A window that is not loaded yet defers onLoaded to its Loaded event. An already
                // loaded window reports at once unless it is minimized.
                if (!attachedWindow.IsLoaded)
                {
                    attachedWindow.Loaded += OnWindowLoadedWhileHidden;
                    return;
                }
                if (attachedWindow.WindowState != WindowState.Minimized) onLoaded();
            }

            void OnStateChanged(object sender, EventArgs e)
            {
                if (sender is Window sourceWindow)
                {
                    if (sourceWindow.WindowState == WindowState.Minimized)
                    {
                        wasMinimized = true;
                        onClosed();
                    }
                    else if (wasMinimized)
                    {
                        wasMinimized = false;
                        onLoaded();
                        // Drops a still-pending Loaded handler so it cannot call onLoaded a second
                        // time after this restore.
                        sourceWindow.Loaded -= OnWindowLoadedWhileHidden;
                    }
                }
            }

            _windowAttachHandlers.Add(AttachHandlers);
            if (_application.MainWindow is Window existingWindow)
            {
                // Seeds the flag so that restoring an already minimized window later triggers
                // onLoaded.
                wasMinimized = existingWindow.WindowState == WindowState.Minimized;
                AttachHandlers(existingWindow);
            }
            return new Disposable(() =>
            {
                _windowAttachHandlers.Remove(AttachHandlers);
                // Only the current main window is unhooked; removing the attach handler stops
                // future windows from being wired.
                if (_application.MainWindow != null)
                {
                    _application.MainWindow.Loaded -= OnWindowLoadedWhileHidden;
                    _application.MainWindow.Closed -= OnWindowClosed;
                    _application.MainWindow.StateChanged -= OnStateChanged;
                }
            });
        }

        private MainWindow GetOrCreateMainWindow() => _application.MainWindow as MainWindow ?? CreateMainWindow();

        private MainWindow CreateMainWindow()
        {
            var viewModel = _viewModelFactory();
            var window = new MainWindow { DataContext = viewModel };
            window.Closing += MainWindow_Closing;
            SetWindowPosition(window, viewModel.WindowSettings);
            _application.MainWindow = window;
            // Iterates a copy, so a handler that subscribes or disposes during the loop does not
            // change the list being enumerated.
            foreach (var handler in _windowAttachHandlers.ToArray()) handler(window);
            return window;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // While the application is exiting, the close goes ahead normally.
            if (_applicationContext.IsExiting) return;

            e.Cancel = true;

            // If a close sequence is already running, this attempt is absorbed and the close stays
            // cancelled.
            if (_closingTask != null && !_closingTask.IsCompleted) return;

            ClosingRequested?.Invoke(this, EventArgs.Empty);

            // InvokeAsync with an async lambda yields a task of a task; Unwrap below gives the
            // task that ends when the whole sequence finishes.
            var task = _application.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var result = await _viewModelFactory().AskForSaveIfChanged(true);
                    // If the user cancels the save prompt, the window stays open.
                    if (result == ViewModels.SaveResult.Cancel) return;

                    _state.SaveCache();

                    var window = _application.MainWindow;
                    // Unhooked first so the Close call below is not intercepted again by this
                    // handler.
                    window.Closing -= MainWindow_Closing;

                    window.Close();
                    window.DataContext = null;

                    _application.MainWindow = null;

                    // With the window and its DataContext released, a collection runs and the
                    // working set is trimmed to return that memory.
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    EmptyWorkingSet();
                }
                finally
                {
                    // Cleared in finally, so even a failed sequence lets the next close attempt
                    // start a new one.
                    _closingTask = null;
                }
            });

            _closingTask = task.Task.Unwrap();
        }

        private static void SetWindowPosition(Window window, ViewModels.WindowSettingsViewModel settings)
        {
            // On first launch the window is centred and the stored bounds are ignored.
            if (settings.FirstLaunch)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            window.Top = settings.Top;
            window.Left = settings.Left;
            window.Width = settings.Width;
            window.Height = settings.Height;

            if (IsOffScreen(window))
            {
                var screen = Screen.PrimaryScreen;
                // Example: a working area at left 0 and 1920 wide with a window 800 wide gives
                // Left = 0 + (1920 - 800) / 2 = 560; Top is centred the same way.
                window.Left = screen.WorkingArea.Left + ((screen.WorkingArea.Width - window.Width) / 2);
                window.Top = screen.WorkingArea.Top + ((screen.WorkingArea.Height - window.Height) / 2);
            }
        }

        /// <summary>
        /// Only the top-left corner is tested, truncated to int; the window counts as on-screen if
        /// any screen's working area contains that point.
        /// </summary>
        private static bool IsOffScreen(Window window)
        {
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.Contains((int)window.Left, (int)window.Top)) return false;
            }
            return true;
        }

        private static void EmptyWorkingSet()
        {
            var process = Process.GetCurrentProcess();
            // Passing -1 for both sizes asks Windows to trim the process working set as far as it
            // can.
            SetProcessWorkingSetSize(process.Handle, -1, -1);
        }
    }
}

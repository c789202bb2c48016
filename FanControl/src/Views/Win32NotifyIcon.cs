/*
 * Shows a Windows notification-area icon through Shell_NotifyIcon, owned by a hidden tool window
 * whose message hook receives the shell's callbacks. Setting Visible adds or deletes the icon,
 * while Icon and SetText push changes through a modify call once it has been added. Clicks on the
 * icon come back as callback messages: they raise MouseUp, and a right-button-up or context-menu
 * message also opens the WPF ContextMenu, placed at the cursor using that monitor's DPI. When the
 * shell restarts, the icon is registered again. Dispose deletes the icon and tears down the
 * window, after which the public setters and ShowContextMenu throw.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Interop = System.Windows.Interop;

namespace FanControl.Views
{
    internal sealed class Win32NotifyIcon : IDisposable
    {
        /// <summary>
        /// Sequential Unicode layout with fixed-size inline strings, so the marshaled struct has
        /// the layout Shell_NotifyIcon reads; CreateData fills cbSize from Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NotifyIconData
        {
            public uint cbSize;
            public IntPtr hWnd;
            public uint uID;
            public uint uFlags;
            public uint uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public uint dwState;
            public uint dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            public uint uVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public uint dwInfoFlags;
            public Guid guidItem;
            public IntPtr hBalloonIcon;
        }

        /// <summary>
        /// cbSize has to be set before GetMonitorInfo is called, as PositionContextMenu does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MonitorInfo
        {
            public int cbSize;
            public Rectangle rcMonitor;
            public Rectangle rcWork;
            public uint dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Point
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Rectangle
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private const int WmUser = 0x400;
        private const int WmRButtonUp = 517;
        private const int WmContextMenu = 123;
        private const uint NimAdd = 0;
        private const uint NimModify = 1;
        private const uint NimDelete = 2;
        private const uint NimSetVersion = 4;
        private const uint NifMessage = 1;
        private const uint NifIcon = 2;
        private const uint NifTip = 4;
        private const uint NifShowTip = 128;
        private const uint NifGuid = 32;
        private const uint NotifyIconVersion = 4;
        private const uint CallbackMessage = WmUser + 1;
        private const uint MouseLeft = 0x0201;
        private const uint MouseRight = 0x0204;
        private const int ExtendedWindowStyleToolWindow = 0x00000080;
        private const int ExtendedWindowStyleNoActivate = 0x08000000;
        /// <summary>
        /// Registered once, when the type is initialized; the window hook compares incoming message
        /// ids against it.
        /// </summary>
        private static readonly uint TaskbarCreatedMessage = RegisterWindowMessage("TaskbarCreated");
        private readonly HwndSource _window;
        private readonly Guid _id;
        private readonly FanControl.Domain.ILogger _logger;
        private Icon _icon;
        /// <summary>
        /// The visibility the caller asked for, which can differ from _added when a shell call
        /// fails.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// True only between a successful add and the next Remove; Update and Remove do nothing
        /// while it is false.
        /// </summary>
        private bool _added;
        private bool _disposed;
        private ContextMenu _contextMenu;

        public Win32NotifyIcon(Guid id, FanControl.Domain.ILogger logger)
        {
            _id = id;
            _logger = logger;

            // The handle of this window goes into every NotifyIconData, so the shell sends the
            // icon's callback messages here.
            _window = new HwndSource(new HwndSourceParameters("FanControlTrayIcon")
            {
                // Do not show a taskbar or alt-tab button for this window.
                WindowStyle = 0,
                ExtendedWindowStyle = ExtendedWindowStyleToolWindow | ExtendedWindowStyleNoActivate
            });

            _window.AddHook(Window_MessageReceived);
        }

        public event MouseButtonEventHandler MouseUp;

        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool Shell_NotifyIcon(uint message, ref NotifyIconData data);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Point point);

        private const uint MonitorDefaultToNearest = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(Point point, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo monitorInfo);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr monitor, int dpiType, out uint dpiX, out uint dpiY);

        public Icon Icon
        {
            get => _icon;
            set
            {
                // The new icon reaches the shell only while visible; otherwise it is picked up on
                // the next add.
                _icon = value;
                if (_visible)
                {
                    int error;
                    Update(out error);
                }
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                ThrowIfDisposed();
                // Setting the same value again makes no shell call, and the Add or Remove result
                // is ignored, so _visible follows the request even when the call fails.
                if (_visible == value) return;
                int error;
                if (value)
                    Add(out error);
                else
                    Remove(out error);
                _visible = value;
            }
        }

        public ContextMenu ContextMenu
        {
            get => _contextMenu;
            set
            {
                ThrowIfDisposed();
                _contextMenu = value;
            }
        }

        public void ShowContextMenu()
        {
            ThrowIfDisposed();
            if (_contextMenu == null) return;

            // The hidden window is brought to the foreground before the menu opens.
            SetForegroundWindow(_window.Handle);
            _contextMenu.IsOpen = true;
            // Positioning waits until Input priority so the opened menu has been laid out and its
            // ActualWidth and ActualHeight are available.
            _contextMenu.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)PositionContextMenu);
        }

        private void PositionContextMenu()
        {
            // The menu may have closed before this deferred call runs.
            if (!_contextMenu.IsOpen) return;

            GetCursorPos(out Point cursor);

            var monitor = new MonitorInfo { cbSize = Marshal.SizeOf(typeof(MonitorInfo)) };
            var monitorHandle = MonitorFromPoint(cursor, MonitorDefaultToNearest);
            GetMonitorInfo(monitorHandle, ref monitor);

            // Use per-monitor DPI so the popup sits on the cursor instead of being scaled by
            // the primary display's DPI when the icon lives on a monitor with a different
            // scaling factor.
            double scale = GetMonitorScale(monitorHandle);

            // Cursor and work area are in physical pixels and are divided by scale to get the
            // device-independent units of the menu's size and offsets.
            var workArea = monitor.rcWork;
            double menuWidth = _contextMenu.ActualWidth;
            double menuHeight = _contextMenu.ActualHeight;

            // Center horizontally around x, clamped to the work area.
            double x = Math.Max(workArea.Left / scale,
                       Math.Min(cursor.X / scale - menuWidth / 2, workArea.Right / scale - menuWidth));

            // Show the popup above the tray icon (typically at the bottom), falling back to
            // below the cursor when there isn't enough room above it.
            double y = cursor.Y / scale - menuHeight - 8;
            if (y < workArea.Top / scale)
                y = Math.Min(cursor.Y / scale + 8, workArea.Bottom / scale - menuHeight);

            _contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;
            _contextMenu.HorizontalOffset = x;
            // A final clamp keeps the top edge inside the work area even if the menu is taller
            // than the space below.
            _contextMenu.VerticalOffset = Math.Max(workArea.Top / scale, y);
        }

        private static double GetMonitorScale(IntPtr monitor)
        {
            // Returns dpiX / 96 when GetDpiForMonitor returns 0, such as 1.5 for 144 DPI, and 1.0
            // for any other result.
            return GetDpiForMonitor(monitor, 0 /* Effective */, out uint dpiX, out _) == 0
                ? dpiX / 96.0
                : 1.0;
        }

        public void Dispose()
        {
            // Repeat calls do nothing.
            if (_disposed) return;

            if (_added)
            {
                int _;
                // The icon is deleted while the window handle it refers to still exists, before
                // the window is disposed.
                Remove(out _);
            }

            _visible = false;
            _disposed = true;
            _window.RemoveHook(Window_MessageReceived);
            _window.Dispose();
            _contextMenu = null;
            // Clearing the handlers and menu drops references to subscribers.
            MouseUp = null;
        }

        private bool Add(out int win32Error)
        {
            // Adds the icon, then asks for version 4 behaviour; a win32Error of -1 means success.
            var data = CreateData();

            if (!Shell_NotifyIcon(NimAdd, ref data))
            {
                win32Error = Marshal.GetLastWin32Error();
                return false;
            }

            // Set as soon as the add succeeds, so a failed version call still leaves the icon
            // marked as added and Remove will delete it.
            _added = true;

            // NIF_SHOWTIP support is only available with version 4
            data.uVersion = NotifyIconVersion;
            if (!Shell_NotifyIcon(NimSetVersion, ref data))
            {
                win32Error = Marshal.GetLastWin32Error();
                return false;
            }

            win32Error = -1;
            return true;
        }

        private bool Remove(out int win32Error)
        {
            win32Error = -1;
            // Returns false with error -1 when there is nothing to delete.
            if (!_added) return false;

            var data = CreateData();
            try
            {
                if (!Shell_NotifyIcon(NimDelete, ref data))
                {
                    win32Error = Marshal.GetLastWin32Error();
                    return false;
                }
            }
            finally
            {
                // Cleared even when the delete fails or throws, so a later Remove or Update will
                // not target this icon again.
                _added = false;
            }

            return true;
        }

        private bool Update(out int win32Error)
        {
            win32Error = -1;
            // Modifying an icon the shell does not hold is skipped, returning false with error -1.
            if (!_added) return false;

            var data = CreateData();

            if (!Shell_NotifyIcon(NimModify, ref data))
            {
                win32Error = Marshal.GetLastWin32Error();
                return false;
            }

            return true;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Win32NotifyIcon));
        }

        /// <summary>
        /// Built fresh on each call from the current _icon, _text and _id, so add, modify and
        /// delete all describe the same icon by its GUID; a null icon sends IntPtr.Zero, and szTip
        /// holds at most 128 characters in the marshaled struct.
        /// </summary>
        private NotifyIconData CreateData() => new NotifyIconData
        {
            cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData)),
            hWnd = _window.Handle,
            uFlags = NifTip | NifIcon | NifMessage | NifGuid | NifShowTip,
            uCallbackMessage = CallbackMessage,
            hIcon = _icon?.Handle ?? IntPtr.Zero,
            szTip = _text ?? string.Empty,
            guidItem = _id
        };

        private IntPtr Window_MessageReceived(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((uint)message == TaskbarCreatedMessage)
            {
                // The shell restarted; the existing notification area icon is gone. Re-add it.
                if (_visible && !Add(out _) && !Update(out _))
                    _added = false;

                return IntPtr.Zero;
            }

            if (message != CallbackMessage)
                return IntPtr.Zero;

            // The lParam of the callback, cast to uint, is compared with the click message
            // constants.
            uint uMsg = unchecked((uint)lParam.ToInt64());

            if (uMsg == WmRButtonUp || uMsg == WmContextMenu)
            {
                RaiseMouseUp(MouseButton.Right);
                // Show our own popup instead of the window's framework context menu.
                ShowContextMenu();
                // Marked handled so the window does no further processing of this message.
                handled = true;
                return IntPtr.Zero;
            }

            if (uMsg == MouseLeft || uMsg == MouseRight)
                RaiseMouseUp(uMsg == MouseLeft ? MouseButton.Left : MouseButton.Right);

            return IntPtr.Zero;
        }

        private void RaiseMouseUp(MouseButton button)
        {
            // The arguments are passed directly to subscribers, not routed through the element
            // tree; the timestamp is Environment.TickCount.
            var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button)
            { RoutedEvent = Mouse.MouseUpEvent };
            MouseUp?.Invoke(this, args);
        }

        private string _text = string.Empty;
        public void SetText(string text)
        {
            ThrowIfDisposed();
            // Null becomes an empty tooltip, and the shell is updated only if the icon is
            // currently added.
            _text = text ?? string.Empty;
            if (_added)
            {
                int error;
                Update(out error);
            }
        }
    }
}

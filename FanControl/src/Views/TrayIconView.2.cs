using FanControl.Domain;
using FanControl.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using Windows.UI.ViewManagement;
using Color = System.Windows.Media.Color;

namespace FanControl.Views
{
    /// <summary>
    /// Picks the colour used to draw tray icon glyphs, either the user's choice or black/white
    /// contrasted against the Windows background.
    /// </summary>
    internal static class TrayIconColorResolver
    {
        /// <summary>
        /// Overload for icon drawing: a missing selection falls back to white and the result is
        /// converted to a System.Drawing colour.
        /// </summary>
        public static System.Drawing.Color Resolve(UISettings uiSettings, bool syncTrayIconColorWithWindows, Color selectedTrayIconColor)
        {
            return Resolve(uiSettings, syncTrayIconColorWithWindows, selectedTrayIconColor, Colors.White)
                .ToDrawingColor();
        }

        public static Color Resolve(UISettings uiSettings, bool syncTrayIconColorWithWindows, Color? selectedTrayIconColor, Color fallbackColor)
        {
            // When syncing is off the Windows theme is ignored entirely; a null selection yields
            // the fallback.
            if (!syncTrayIconColorWithWindows)
            {
                return selectedTrayIconColor ?? fallbackColor;
            }

            var background = uiSettings.GetColorValue(Windows.UI.ViewManagement.UIColorType.Background);
            // Dark backgrounds get white glyphs and light ones black, so the icon stays readable
            // in either theme.
            return MaterialDesignColors.ColorManipulation.ColorAssist.IsDarkColor(Color.FromArgb(background.A, background.R, background.G, background.B))
                ? Colors.White
                : Colors.Black;
        }
    }

    internal static class TrayIconFormatting
    {
        /// <summary>
        /// The icon tooltip is cut to this many characters before it is set; longer titles are
        /// truncated, not rejected.
        /// </summary>
        public const int MaxNotifyIconTextLength = 127;

        private static readonly char[] ValueStopCharacters = { ' ', '.', ',' };

        /// <summary>
        /// Returns the leading token of a display name for drawing on the icon, e.g. "45.5 °C"
        /// gives "45", "1,200 RPM" gives "1".
        /// </summary>
        public static string GetIconTextFromDisplayName(string? displayName)
        {
            // Null, empty or whitespace names show "--" so the icon is never blank.
            if (string.IsNullOrWhiteSpace(displayName))
                return "--";

            var trimmedName = displayName.Trim();
            var stopIndex = trimmedName.IndexOfAny(ValueStopCharacters);
            if (stopIndex < 0)
                return trimmedName;

            // A name starting with a space, dot or comma after trimming (e.g. ".5") has no leading
            // digits, so a single dash is shown.
            return stopIndex == 0
                ? "-"
                : trimmedName.Substring(0, stopIndex);
        }

        /// <summary>
        /// Truncates toward zero rather than rounding: 59.9 shows "59" and -3.7 shows "-3".
        /// Invariant culture keeps the text free of separators.
        /// </summary>
        public static string GetIconValueText(float? value)
        {
            if (value == null)
                return "-";

            return Math.Truncate(value.Value).ToString("0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Derives a GUID that is the same on every run for the same sensor, so each icon keeps its
        /// identity across restarts; the main icon uses a fixed key.
        /// </summary>
        public static Guid CreateStableId(string? sensorIdentifier = null)
        {
            var identity = string.IsNullOrEmpty(sensorIdentifier)
                ? "Main"
                : "Sensor." + sensorIdentifier;
            var idSource = "FanControl.TrayIcon." + identity;
            // MD5 is used only because its 16-byte hash fills a Guid exactly.
            using var md5 = System.Security.Cryptography.MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(idSource)));
        }

        public static void SetNotifyIconText(Win32NotifyIcon notifyIcon, string text)
        {
            notifyIcon.SetText(text.Length <= MaxNotifyIconTextLength
                ? text
                : text.Substring(0, MaxNotifyIconTextLength));
        }
    }

    public class TrayIconView : IDisposable
    {
        private readonly IconFactory _iconFactory;
        private readonly IApplicationState _state;
        private readonly ILogger _logger;
        private readonly IApplicationContext _context;
        private readonly Action _show;
        private readonly Func<Task> _exit;
        private readonly Dictionary<string, Action> _propertyChangedActions;
        private WindowSettingsViewModel? _dataContext;
        private TrayIcon _defaultNotifyIcon;
        private TrayIcon[] _notifyIcons = Array.Empty<TrayIcon>();
        private UISettings _uiSettings = new UISettings();

        public TrayIconView(Action show, Func<Task> exit, IApplicationContext context, IApplicationState state, ILogger logger)
        {
            _show = show;
            _exit = exit;
            _state = state;
            _logger = logger;
            _context = context;

            _iconFactory = new IconFactory();
            // The main icon has no sensor view model; it is shown only while no per-sensor icons
            // exist.
            _defaultNotifyIcon = new TrayIcon(null, _state, _context, show, exit, _iconFactory, logger);

            // Maps each view model property to the refresh it needs; several properties share
            // RefreshContextMenus.
            _propertyChangedActions = new()
            {
                [nameof(WindowSettingsViewModel.Title)] = UpdateText,
                [nameof(WindowSettingsViewModel.SelectedTrayIconColor)] = UpdateTrayIconColor,
                [nameof(WindowSettingsViewModel.SelectedBaseTheme)] = RefreshContextMenus,
                [nameof(WindowSettingsViewModel.CultureSymbol)] = RefreshContextMenus,
                [nameof(WindowSettingsViewModel.SelectedFont)] = RefreshContextMenus
            };
        }

        public void SetDataContext(WindowSettingsViewModel dataContext)
        {
            if (_dataContext != null)
            {
                _dataContext.PropertyChanged -= DataContext_PropertyChanged;
            }

            _dataContext = dataContext;

            // Icons are built in reverse order of the collection, so the tray lists them in the
            // same order as the collection.
            _notifyIcons = _dataContext.TrayIcons.Reverse()
                .Select(vm => new TrayIcon(vm, _state, _context, _show, _exit, _iconFactory, _logger))
                .ToArray();

            // Text and colour are applied before subscribing, so the first state is drawn even if
            // no property changes.
            UpdateText();
            UpdateTrayIconColor();
            UpdateMainIconVisibility();

            _dataContext.PropertyChanged += DataContext_PropertyChanged;
            _dataContext.TrayIcons.CollectionChanged += TrayIcons_CollectionChanged;
        }

        private void TrayIcons_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reconciles icons with the collection: icons whose view model is gone are hidden and
            // disposed, and survivors are reused so they are not recreated.
            var viewModels = _dataContext!.TrayIcons.ToArray();
            var remainingIcons = _notifyIcons.ToList();

            foreach (var notifyIcon in _notifyIcons)
            {
                if (!viewModels.Any(notifyIcon.HasSameViewModel))
                {
                    // Hidden before disposing so the icon leaves the tray at once.
                    notifyIcon.Visible = false;
                    notifyIcon.Dispose();
                    remainingIcons.Remove(notifyIcon);
                }
            }

            // Rebuilt in reverse order, as in SetDataContext; view models with no matching icon
            // get a new one.
            _notifyIcons = viewModels.Reverse()
                .Select(viewModel =>
                    remainingIcons.FirstOrDefault(icon => icon.HasSameViewModel(viewModel)) ??
                    new TrayIcon(viewModel, _state, _context, _show, _exit, _iconFactory, _logger))
                .ToArray();

            UpdateText();
            UpdateMainIconVisibility();
        }

        private void UpdateMainIconVisibility()
        {
            _defaultNotifyIcon.Visible = _notifyIcons.Length == 0;
        }

        private void DataContext_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null or empty property name means every property changed; Distinct runs
            // RefreshContextMenus once, not three times.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (var action in _propertyChangedActions.Values.Distinct())
                {
                    action();
                }
                return;
            }

            if (_propertyChangedActions.TryGetValue(e.PropertyName, out var propertyAction))
            {
                propertyAction();
            }
        }

        private void UpdateTrayIconColor()
        {
            if (_dataContext == null) return;

            var color = TrayIconColorResolver.Resolve(
                _uiSettings,
                _dataContext.SyncTrayIconColorWithWindows,
                _dataContext.SelectedTrayIconColor);

            _iconFactory.SetDefaultColor(color);
        }

        private void RefreshContextMenus()
        {
            if (_dataContext == null) return;

            foreach (var notifyIcon in _notifyIcons)
            {
                notifyIcon.RefreshContextMenu();
            }
            _defaultNotifyIcon.RefreshContextMenu();
        }

        private void UpdateText()
        {
            foreach (var notifyIcon in _notifyIcons)
            {
                notifyIcon.UpdateText(_dataContext!.Title);
            }
            _defaultNotifyIcon.UpdateText(_dataContext!.Title);
        }

        public void Dispose()
        {
            _iconFactory.Dispose();
            foreach (var notifyIcon in _notifyIcons)
            {
                notifyIcon.Dispose();
            }
            _defaultNotifyIcon.Dispose();

            if (_dataContext != null)
            {
                _dataContext.PropertyChanged -= DataContext_PropertyChanged;
                _dataContext.TrayIcons.CollectionChanged -= TrayIcons_CollectionChanged;
            }
        }
    }
}

/*
 * Runs a tray client for a separately running fan-control service and talks to it over gRPC. A
 * one-second DispatcherTimer calls RefreshServiceStateAsync, which lists the service's configs and
 * sets the menu to running or stopped. It then loads the service's current config file into the
 * application state when that file changes. Finally it replaces the app icon with one tray icon
 * per sensor listed in the config's MainWindow section. Settings pushed through that subscription
 * and the cached sensor metadata are shared under _lock, and a generation counter keeps a slow
 * metadata fetch from overwriting a later clear. Any failed refresh reverts to the stopped state
 * and clears the sensor icons.
 */
using Autofac.Core;
using FanControl.Domain;
using FanControl.IPC;
using FanControl.Resources;
using FanControl.Serializable;
using FanControl.ViewModels;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Windows.UI.ViewManagement;
using ServiceTrayIconRes = FanControl.Resources.ServiceTrayIcon;

namespace FanControl.Views;

internal sealed partial class ServiceTrayIcon : IDisposable
{
    /// <summary>
    /// App icon that carries the service menu; it is visible only while no sensor icons are shown.
    /// </summary>
    private readonly Win32NotifyIcon _notifyIcon;
    private readonly MenuItem _serviceStatusItem;
    private readonly MenuItem _currentConfigItem;
    private readonly MenuItem _configsMenuItem;
    private readonly MenuItem _startServiceItem;
    private readonly MenuItem _exitServiceItem;
    private readonly MenuItem _restartSensorsItem;
    private readonly MenuItem _openAppItem;
    private readonly MenuItem _exitClientItem;
    private readonly DispatcherTimer _refreshTimer;
    private readonly IconFactory _iconFactory;
    private readonly UISettings _uiSettings;

    /// <summary>
    /// These three fields and _fahrenheit mirror the config's MainWindow section.
    /// OnMainWindowConfigChanged fills them, and ResetCachedConfiguration restores their defaults.
    /// </summary>
    private bool _syncTrayIconColorWithWindows;
    private bool _fahrenheit;
    private System.Windows.Media.Color _selectedTrayIconColor;
    private readonly Func<bool> _startService;
    private readonly Func<Task> _openStandaloneApp;
    private readonly Action _exitClient;
    private readonly ILogger _logger;
    private readonly IApplicationState _applicationState;
    private readonly IDispatcher _dispatcher;
    private readonly IWindowsNotificationService _windowsNotificationService;
    private readonly IDisposable _mainWindowConfigSubscription;

    /// <summary>
    /// Folder and file name of the config last loaded, compared case-insensitively, so the file is
    /// reloaded only when either one changes.
    /// </summary>
    private string? _lastConfigFolder;
    private string? _lastConfigFileName;
    /// <summary>
    /// Stops refreshes from overlapping, since the timer ticks every second while one refresh can
    /// await a 10 second call and then 2 second calls.
    /// </summary>
    private bool _refreshInProgress;
    private bool _disposed;
    /// <summary>
    /// Set while the standalone app is being opened; refreshes return at once during that time.
    /// </summary>
    private bool _transitioning;
    /// <summary>
    /// One menu instance is shared by the app icon and every sensor icon.
    /// </summary>
    private ContextMenu? _menu;
    /// <summary>
    /// Sensor icons currently shown, keyed case-insensitively by sensor identifier.
    /// </summary>
    private readonly Dictionary<string, TraySensorIconEntry> _traySensorIcons;
    private readonly object _lock;
    /// <summary>
    /// Pairs of sensor identifier and optional colour, in the reverse of the order stored in the
    /// config.
    /// </summary>
    private IReadOnlyList<(string Id, System.Windows.Media.Color? Color)> _cachedTrayIconSettings;
    /// <summary>
    /// Replaced as a whole rather than changed in place, so a snapshot taken under the lock stays
    /// consistent after the lock is released.
    /// </summary>
    private SensorMetadataState _sensorMetadata;

    /// <summary>
    /// Used by the sensor reads. RefreshServiceStateAsync instead asks IPCFactory for a client on
    /// every call.
    /// </summary>
    private SensorsRPC.SensorsRPCClient? _sensorClient;
    private FanControlRPC.FanControlRPCClient? _fanControlClient;

    /// <summary>
    /// The tray client of the Windows service: the app icon with the service menu, then one icon per
    /// sensor of the service's current config. The state is polled from the service once a second.
    /// </summary>
    public ServiceTrayIcon(
        Func<bool> startService,
        Func<Task> openStandaloneApp,
        Action exitClient,
        IApplicationState applicationState,
        IDispatcher dispatcher,
        IWindowsNotificationService windowsNotificationService,
        ILogger logger)
    {
        _startService = startService;
        _openStandaloneApp = openStandaloneApp;
        _exitClient = exitClient;
        _applicationState = applicationState;
        _dispatcher = dispatcher;
        _windowsNotificationService = windowsNotificationService;
        _logger = logger;

        _lock = new object();
        // Case-insensitive, to match the comparer used for the metadata map and for the ids kept
        // in ApplyTraySensorIconUpdates.
        _traySensorIcons = new Dictionary<string, TraySensorIconEntry>(StringComparer.OrdinalIgnoreCase);
        _sensorMetadata = SensorMetadataState.Empty;
        _cachedTrayIconSettings = Array.Empty<(string Id, System.Windows.Media.Color? Color)>();
        _syncTrayIconColorWithWindows = true;
        _selectedTrayIconColor = System.Windows.Media.Colors.White;

        _fanControlClient = IPCFactory.GetFanControlClient();
        _sensorClient = IPCFactory.GetSensorsClient();

        // Until the first refresh answers, only the client's own items can be used.
        _serviceStatusItem = new MenuItem { Header = ServiceTrayIconRes.ServiceChecking, IsEnabled = false };
        _currentConfigItem = new MenuItem { Header = ServiceTrayIconRes.CurrentConfigUnknown, IsEnabled = false };
        _configsMenuItem = new MenuItem { Header = ServiceTrayIconRes.ChangeConfiguration, IsEnabled = false };
        _startServiceItem = new MenuItem { Header = ServiceTrayIconRes.StartService, IsEnabled = false };
        _exitServiceItem = new MenuItem { Header = ServiceTrayIconRes.ExitService, IsEnabled = false };
        _restartSensorsItem = new MenuItem { Header = ServiceTrayIconRes.RestartSensorDetection, IsEnabled = false };
        _openAppItem = new MenuItem { Header = ServiceTrayIconRes.OpenFanControlStopService, IsEnabled = false };
        _exitClientItem = new MenuItem { Header = ServiceTrayIconRes.ExitClient };

        _startServiceItem.Click += StartServiceItem_Click;
        _exitServiceItem.Click += ExitServiceItem_Click;
        _restartSensorsItem.Click += RestartSensorsItem_Click;
        _openAppItem.Click += OpenAppItem_Click;
        _exitClientItem.Click += ExitClientItem_Click;

        _menu = new ContextMenu();
        // Bound as a resource reference, so the menu follows later changes to the app's
        // GlobalFontFamily resource.
        _menu.SetResourceReference(System.Windows.Controls.Control.FontFamilyProperty, "GlobalFontFamily");
        _menu.Items.Add(_serviceStatusItem);
        _menu.Items.Add(_currentConfigItem);
        _menu.Items.Add(new Separator());
        _menu.Items.Add(_configsMenuItem);
        _menu.Items.Add(_startServiceItem);
        _menu.Items.Add(_exitServiceItem);
        _menu.Items.Add(_restartSensorsItem);
        _menu.Items.Add(new Separator());
        _menu.Items.Add(_openAppItem);
        _menu.Items.Add(_exitClientItem);

        _uiSettings = new UISettings();
        _iconFactory = new IconFactory();
        // The app icon must exist before ApplyTrayIconAppearance runs, because that method sets
        // its icon.
        _notifyIcon = CreateNotifyIcon(_iconFactory.GetAppIcon(), ServiceTrayIconRes.Tooltip);
        ApplyTrayIconAppearance();

        _uiSettings.ColorValuesChanged += UiSettings_ColorValuesChanged;
        _windowsNotificationService.NotificationActivated += WindowsNotificationService_NotificationActivated;
        // Subscribed once the icon exists, since the current config's window settings recolour it.
        _mainWindowConfigSubscription = _applicationState.SubscribeToCurrentConfig<SerializableMainWindow>("MainWindow", OnMainWindowConfigChanged);

        _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _refreshTimer.Tick += RefreshTimer_Tick;
        _refreshTimer.Start();
        // Runs a first refresh immediately instead of waiting one interval. The handler is async
        // void, so the constructor returns before the refresh ends.
        RefreshTimer_Tick(_refreshTimer, EventArgs.Empty);
    }

    public void Dispose()
    {
        // Makes Dispose idempotent.
        if (_disposed)
        {
            return;
        }

        // Set before any teardown, so ApplyTraySensorIconUpdates, OnMainWindowConfigChanged and
        // ApplyTrayIconAppearance return early if a pending refresh reaches them afterwards.
        _disposed = true;

        _windowsNotificationService.NotificationActivated -= WindowsNotificationService_NotificationActivated;
        _uiSettings.ColorValuesChanged -= UiSettings_ColorValuesChanged;

        _startServiceItem.Click -= StartServiceItem_Click;
        _exitServiceItem.Click -= ExitServiceItem_Click;
        _restartSensorsItem.Click -= RestartSensorsItem_Click;
        _openAppItem.Click -= OpenAppItem_Click;
        _exitClientItem.Click -= ExitClientItem_Click;

        // Detaches the handlers of the per-config sub-items, which are not among the fixed items
        // above.
        RemoveConfigurationItemHandlers();

        _refreshTimer.Tick -= RefreshTimer_Tick;
        _refreshTimer.Stop();

        // Disposes every sensor icon; the app icon it makes visible is hidden and disposed just
        // below.
        ClearTraySensorIcons();
        _mainWindowConfigSubscription.Dispose();

        DisposeNotifyIcon(_notifyIcon);
        _iconFactory.Dispose();
    }

    /// <summary>
    /// Does nothing when the user picked a fixed colour, because only the Windows-synced colour
    /// depends on system colour changes.
    /// </summary>
    private void UiSettings_ColorValuesChanged(UISettings sender, object args)
    {
        if (_disposed || !_syncTrayIconColorWithWindows)
        {
            return;
        }

        // Rebuilds the app icon in the resolved colour. Sensor icons pick up their colours on the
        // next refresh.
        var defaultColor = TrayIconColorResolver.Resolve(_uiSettings, _syncTrayIconColorWithWindows, _selectedTrayIconColor);

        _iconFactory.SetDefaultColor(defaultColor);
        _notifyIcon.Icon = _iconFactory.GetAppIcon();
    }

    private async Task RefreshServiceStateAsync()
    {
        // The check and the flag are set together under the lock. A tick that arrives while a
        // refresh is running, disposed or transitioning returns without doing anything.
        lock (_lock)
        {
            if (_disposed || _transitioning || _refreshInProgress)
            {
                return;
            }

            _refreshInProgress = true;
        }

        try
        {
            // Listing configs doubles as the liveness check: any failure of this call, or of the
            // steps after it, is shown as the service not running.
            var reply = await IPCFactory.GetFanControlClient().ListAvailableConfigsAsync(
                new ListAvailableConfigsRequest(),
                deadline: DateTime.UtcNow.AddSeconds(10));

            // Order matters: the menu is updated first, then the config file is loaded, then the
            // sensor icons are built from the cached tray settings.
            SetServiceRunningState(reply);
            EnsureTrayConfiguration(reply);
            await RefreshTraySensorIconsAsync();
        }
        catch (Exception ex)
        {
            // A timed-out call is not logged, so a stopped service does not fill the log every
            // second; every other exception is logged.
            if (ex is not RpcException { StatusCode: StatusCode.DeadlineExceeded })
            {
                _logger.Log(ex, nameof(RefreshServiceStateAsync));
            }

            // Resets everything taken from the service, so the next successful refresh starts from
            // scratch and loads the config again.
            SetServiceStoppedState();
            ClearTraySensorIcons();
            ClearSensorMetadata();
            ResetCachedConfiguration();
        }
        finally
        {
            // Released in finally, so a failed refresh does not block every later tick.
            lock (_lock)
            {
                _refreshInProgress = false;
            }
        }
    }

    private void SetServiceRunningState(ListAvailableConfigsReply reply)
    {
        _serviceStatusItem.Header = ServiceTrayIconRes.ServiceRunning;

        // A blank current-config name is shown as the "none" text.
        _currentConfigItem.Header = string.Format(
            ServiceTrayIconRes.CurrentConfigFormat,
            string.IsNullOrWhiteSpace(reply.CurrentConfig)
                ? ServiceTrayIconRes.CurrentConfigNone
                : reply.CurrentConfig);

        _configsMenuItem.IsEnabled = true;
        _startServiceItem.IsEnabled = false;
        _exitServiceItem.IsEnabled = true;
        _restartSensorsItem.IsEnabled = true;
        _openAppItem.IsEnabled = true;

        // Handlers are detached before the items are dropped, because all sub-items are rebuilt on
        // every successful refresh, once a second.
        RemoveConfigurationItemHandlers();
        _configsMenuItem.Items.Clear();

        // Sorted case-insensitively, e.g. "b.json", "A.json" becomes "A.json", "b.json". The check
        // mark uses exact, case-sensitive equality with CurrentConfig.
        foreach (var config in reply.Configs.OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
        {
            var item = new MenuItem
            {
                Header = config == reply.CurrentConfig ? "✓ " + config : config,
                Tag = config
            };
            item.Click += ConfigurationItem_Click;
            _configsMenuItem.Items.Add(item);
        }

        // A disabled placeholder keeps the submenu from being empty when the service reports no
        // configs.
        if (_configsMenuItem.Items.Count == 0)
        {
            _configsMenuItem.Items.Add(new MenuItem
            {
                Header = ServiceTrayIconRes.NoConfigsFound,
                IsEnabled = false
            });
        }
    }

    private void SetServiceStoppedState()
    {
        _serviceStatusItem.Header = ServiceTrayIconRes.ServiceNotRunning;
        _currentConfigItem.Header = ServiceTrayIconRes.CurrentConfigUnavailable;

        _startServiceItem.IsEnabled = true;
        _exitServiceItem.IsEnabled = false;
        _configsMenuItem.IsEnabled = false;
        _restartSensorsItem.IsEnabled = false;
        _openAppItem.IsEnabled = false;

        RemoveConfigurationItemHandlers();
        _configsMenuItem.Items.Clear();
        // In the stopped state the submenu holds only this disabled placeholder.
        _configsMenuItem.Items.Add(new MenuItem
        {
            Header = ServiceTrayIconRes.ServiceUnavailable,
            IsEnabled = false
        });
    }

    private void RemoveConfigurationItemHandlers()
    {
        foreach (var item in _configsMenuItem.Items.OfType<MenuItem>())
        {
            item.Click -= ConfigurationItem_Click;
        }
    }

    private async Task RefreshTraySensorIconsAsync()
    {
        IReadOnlyList<(string Id, System.Windows.Media.Color? Color)> settings;
        bool fahrenheit;

        // The settings and unit flag are read as one snapshot, since OnMainWindowConfigChanged can
        // replace them during the awaits below.
        lock (_lock)
        {
            settings = _cachedTrayIconSettings;
            fahrenheit = _fahrenheit;
        }

        // With no sensors configured, the sensor icons are removed and the app icon returns.
        if (settings.Count == 0)
        {
            ClearTraySensorIcons();
            return;
        }

        try
        {
            SensorMetadataState sensorMetadataState;
            lock (_lock)
            {
                sensorMetadataState = _sensorMetadata;
            }

            var sensorMetadata = sensorMetadataState.Metadata;

            // Metadata is fetched only when a configured id is missing from the cache, so normally
            // only sensor values are read each second.
            if (settings.Any(setting => !sensorMetadata.ContainsKey(setting.Id)))
            {
                var refreshedMetadata = await RefreshAllSensorsMetadataAsync();

                lock (_lock)
                {
                    // The fetch result is kept only if no clear happened while it ran. Example:
                    // snapshot at generation 3, ClearSensorMetadata makes it 4, so the fetch
                    // result is dropped and the empty map is used. Every setting is then skipped
                    // this round, and the next tick fetches again.
                    if (sensorMetadataState.Generation == _sensorMetadata.Generation)
                    {
                        _sensorMetadata = new SensorMetadataState(
                            refreshedMetadata,
                            sensorMetadataState.Generation + 1);
                    }

                    sensorMetadata = _sensorMetadata.Metadata;
                }
            }

            var request = new ReadSensorValuesRequest();
            foreach (var setting in settings)
            {
                request.Ids.Add(setting.Id);
            }

            // One request reads every configured sensor, with a 2 second deadline.
            var reply = await _sensorClient!.ReadSensorValuesAsync(
                request,
                deadline: DateTime.UtcNow.AddSeconds(2));

            var trayIcons = new List<TraySensorIconState>(settings.Count);
            foreach (var setting in settings)
            {
                // Ids the service does not report get no icon.
                if (!sensorMetadata.TryGetValue(setting.Id, out var sensor))
                {
                    continue;
                }

                // Sensors configured without a colour are drawn in white.
                var color = (setting.Color ?? System.Windows.Media.Colors.White).ToDrawingColor();

                // A value that is missing or has no value becomes null, and null is what gets
                // formatted for the icon.
                float? sensorValue = reply.Values.TryGetValue(setting.Id, out var value) && value.HasValue ? value.Value : null;
                // Only temperature values are converted, and only when Fahrenheit is on, e.g. 50
                // becomes 122.
                if (sensor.Type is SensorMessageType.Celcius && fahrenheit && sensorValue.HasValue)
                {
                    sensorValue = (float)TemperatureConversion.CelsiusToFahrenheit(sensorValue.Value);
                }
                var iconValueText = TrayIconFormatting.GetIconValueText(sensorValue);
                var icon = _iconFactory.GetIcon(iconValueText, color);
                trayIcons.Add(new TraySensorIconState(
                    setting.Id,
                    icon,
                    iconValueText,
                    color,
                    GetSensorTooltip(sensor, fahrenheit)));
            }

            ApplyTraySensorIconUpdates(trayIcons);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(RefreshTraySensorIconsAsync));
            ClearTraySensorIcons();
            ClearSensorMetadata();
        }
    }

    private async Task<IReadOnlyDictionary<string, SensorMessage>> RefreshAllSensorsMetadataAsync()
    {
        var reply = await _sensorClient!.GetAllSensorsAsync(
            new GetAllSensorsRequest(),
            deadline: DateTime.UtcNow.AddSeconds(2));

        // Keyed case-insensitively; entries with a blank identifier are dropped, and for duplicate
        // identifiers the last one wins.
        var metadata = new Dictionary<string, SensorMessage>(reply.Sensors.Count, StringComparer.OrdinalIgnoreCase);

        foreach (var sensor in reply.Sensors)
        {
            if (string.IsNullOrWhiteSpace(sensor.Identifier))
            {
                continue;
            }

            metadata[sensor.Identifier] = sensor;
        }

        return metadata;
    }

    /// <summary>
    /// A new map is assigned instead of clearing the old one, so callers holding the old reference
    /// are unaffected. Raising the generation makes any fetch still running discard its result.
    /// </summary>
    private void ClearSensorMetadata()
    {
        lock (_lock)
        {
            _sensorMetadata = new SensorMetadataState(
                new Dictionary<string, SensorMessage>(StringComparer.OrdinalIgnoreCase),
                _sensorMetadata.Generation + 1);
        }
    }


    /// <summary>
    /// A metadata map paired with the generation it was stored under; a map and its generation are
    /// always replaced together.
    /// </summary>
    private sealed class SensorMetadataState
    {
        public static readonly SensorMetadataState Empty = new(
            new Dictionary<string, SensorMessage>(StringComparer.OrdinalIgnoreCase),
            0);

        public SensorMetadataState(
            IReadOnlyDictionary<string, SensorMessage> metadata,
            int generation)
        {
            Metadata = metadata;
            Generation = generation;
        }

        public IReadOnlyDictionary<string, SensorMessage> Metadata { get; }

        public int Generation { get; }
    }

    /// <summary>
    /// Desired state of one sensor icon, built for each refresh.
    /// </summary>
    private sealed class TraySensorIconState
    {
        public TraySensorIconState(
            string sensorIdentifier,
            System.Drawing.Icon icon,
            string iconText,
            System.Drawing.Color iconColor,
            string tooltip)
        {
            SensorIdentifier = sensorIdentifier;
            Icon = icon;
            IconText = iconText;
            IconColor = iconColor;
            Tooltip = tooltip;
        }

        public string SensorIdentifier { get; }

        public System.Drawing.Icon Icon { get; }

        public string IconText { get; }

        public System.Drawing.Color IconColor { get; }

        public string Tooltip { get; }
    }

    /// <summary>
    /// State of a displayed sensor icon. The values last applied are kept so that unchanged icons
    /// and tooltips are not set again.
    /// </summary>
    private sealed class TraySensorIconEntry
    {
        public TraySensorIconEntry(
            Win32NotifyIcon notifyIcon,
            string iconText,
            System.Drawing.Color iconColor,
            string tooltip)
        {
            NotifyIcon = notifyIcon;
            IconText = iconText;
            IconColor = iconColor;
            Tooltip = tooltip;
        }

        public Win32NotifyIcon NotifyIcon { get; }

        public string IconText { get; set; }

        public System.Drawing.Color IconColor { get; set; }

        public string Tooltip { get; set; }
    }


    private void ExitClientItem_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        _exitClient();
    }

    /// <summary>
    /// The click handlers are async void, so each one catches and logs; an exception escaping async
    /// void would be raised on the dispatcher.
    /// </summary>
    private async void StartServiceItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await StartServiceAsync();
        }
        catch (Exception ex)
        {
            LogStartServiceItemError(ex);
        }
    }

    private async void ExitServiceItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await ExitServiceAsync();
        }
        catch (Exception ex)
        {
            LogExitServiceItemError(ex);
        }
    }

    private async void RestartSensorsItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await RefreshSensorsAsync();
        }
        catch (Exception ex)
        {
            LogRestartSensorsItemError(ex);
        }
    }

    private async void OpenAppItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await OpenStandaloneAppAsync();
        }
        catch (Exception ex)
        {
            LogOpenAppItemError(ex);
        }
    }

    /// <summary>
    /// Each configuration item carries its file name in Tag.
    /// </summary>
    private async void ConfigurationItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is MenuItem { Tag: string config })
            {
                await ChangeConfigAsync(config);
            }
        }
        catch (Exception ex)
        {
            LogConfigurationItemError(ex);
        }
    }

    private async void RefreshTimer_Tick(object? sender, EventArgs e)
    {
        try
        {
            await RefreshServiceStateAsync();
        }
        catch (Exception ex)
        {
            LogRefreshTimerError(ex);
        }
    }

    /// <summary>
    /// A click on one of the program's notifications (its action is handled by the service that
    /// showed it) refreshes the menu at once. Notifications are activated off the UI thread.
    /// </summary>
    private async void WindowsNotificationService_NotificationActivated(object? sender, string action)
    {
        try
        {
            // The outer await waits for the refresh to start on the dispatcher, and the inner one
            // waits for the refresh itself, so its exceptions reach the catch below.
            await await _dispatcher.InvokeAsync(RefreshServiceStateAsync);
        }
        catch (Exception ex)
        {
            LogNotificationActivatedError(ex);
        }
    }

    /// <summary>
    /// Each helper logs under the name of the handler that caught the exception.
    /// </summary>
    private void LogNotificationActivatedError(Exception ex) { _logger.Log(ex, nameof(WindowsNotificationService_NotificationActivated)); }
    private void LogStartServiceItemError(Exception ex) { _logger.Log(ex, nameof(StartServiceItem_Click)); }
    private void LogExitServiceItemError(Exception ex) { _logger.Log(ex, nameof(ExitServiceItem_Click)); }
    private void LogRestartSensorsItemError(Exception ex) { _logger.Log(ex, nameof(RestartSensorsItem_Click)); }
    private void LogOpenAppItemError(Exception ex) { _logger.Log(ex, nameof(OpenAppItem_Click)); }
    private void LogRefreshTimerError(Exception ex) { _logger.Log(ex, nameof(RefreshTimer_Tick)); }
    private void LogConfigurationItemError(Exception ex) { _logger.Log(ex, nameof(ConfigurationItem_Click)); }

    private void ApplyTraySensorIconUpdates(IReadOnlyCollection<TraySensorIconState> updates)
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            // The app icon is shown only when there are no sensor icons, for example when every
            // configured id was skipped.
            _notifyIcon.Visible = updates.Count == 0;

            var idsToKeep = new HashSet<string>(updates.Select(x => x.SensorIdentifier), StringComparer.OrdinalIgnoreCase);

            // Copied with ToArray, so entries can be removed from the dictionary while looping.
            foreach (var id in _traySensorIcons.Keys.Where(id => !idsToKeep.Contains(id)).ToArray())
            {
                DisposeNotifyIcon(_traySensorIcons[id].NotifyIcon);
                _traySensorIcons.Remove(id);
            }

            foreach (var update in updates)
            {
                if (_traySensorIcons.TryGetValue(update.SensorIdentifier, out var entry))
                {
                    // The icon image is replaced only when its text or colour changed, e.g. a
                    // reading that stays at "45" keeps its image.
                    if (entry.IconText != update.IconText || entry.IconColor != update.IconColor)
                    {
                        entry.NotifyIcon.Icon = update.Icon;
                    }

                    if (entry.Tooltip != update.Tooltip)
                    {
                        TrayIconFormatting.SetNotifyIconText(entry.NotifyIcon, update.Tooltip);
                    }

                    // Restores the shared menu on an existing icon whose ContextMenu is null.
                    if (entry.NotifyIcon.ContextMenu is null)
                    {
                        entry.NotifyIcon.ContextMenu = _notifyIcon.ContextMenu;
                    }

                    entry.NotifyIcon.Visible = true;
                    entry.IconText = update.IconText;
                    entry.IconColor = update.IconColor;
                    entry.Tooltip = update.Tooltip;
                    continue;
                }

                // A new sensor gets its own icon, with a stable id derived from the sensor
                // identifier. Icons are created in list order.
                var notifyIcon = CreateNotifyIcon(update.Icon, update.Tooltip, update.SensorIdentifier);
                _traySensorIcons.Add(update.SensorIdentifier, new TraySensorIconEntry(
                    notifyIcon,
                    update.IconText,
                    update.IconColor,
                    update.Tooltip));
            }
        }
    }

    private Win32NotifyIcon CreateNotifyIcon(System.Drawing.Icon icon, string toolTip, string? id = null)
    {
        // A null id is passed for the app icon; sensor icons pass their sensor identifier.
        var notifyIcon = new Win32NotifyIcon(TrayIconFormatting.CreateStableId(id), _logger)
        {
            Icon = icon,
            Visible = true,
            ContextMenu = _menu!,
        };
        // Each icon gets this handler, which DisposeNotifyIcon removes again.
        notifyIcon.MouseUp += NotifyIcon_MouseUp;
        TrayIconFormatting.SetNotifyIconText(notifyIcon, toolTip);
        return notifyIcon;
    }

    private void DisposeNotifyIcon(Win32NotifyIcon notifyIcon)
    {
        // Unhooked and hidden before disposal, so a disposed icon neither raises clicks nor stays
        // in the tray.
        notifyIcon.MouseUp -= NotifyIcon_MouseUp;
        notifyIcon.Visible = false;
        notifyIcon.Dispose();
    }

    private void ClearTraySensorIcons()
    {
        lock (_lock)
        {
            foreach (var entry in _traySensorIcons.Values)
            {
                DisposeNotifyIcon(entry.NotifyIcon);
            }

            _traySensorIcons.Clear();
            // Shows the app icon again, so the tray is not left empty after the sensor icons go.
            _notifyIcon.Visible = true;
        }
    }

    private static string GetSensorTooltip(SensorMessage sensor, bool fahrenheit)
    {
        var sensorDetails = GetSensorTooltipDetails(sensor, fahrenheit);
        // The app tooltip, plus a second line with the sensor details when there are any.
        var tooltip = string.IsNullOrWhiteSpace(sensorDetails)
            ? ServiceTrayIconRes.Tooltip
            : ServiceTrayIconRes.Tooltip + Environment.NewLine + sensorDetails;

        // Cut to the notify icon's maximum text length. Only the end is cut, so the app tooltip at
        // the start is kept.
        return tooltip.Length <= TrayIconFormatting.MaxNotifyIconTextLength
            ? tooltip
            : tooltip[..TrayIconFormatting.MaxNotifyIconTextLength];
    }

    private static string GetSensorTooltipDetails(SensorMessage sensor, bool fahrenheit)
    {
        // Without both a name and an origin there are no details, and the tooltip is just the app
        // tooltip.
        if (string.IsNullOrWhiteSpace(sensor.Name) || string.IsNullOrWhiteSpace(sensor.Origin))
        {
            return string.Empty;
        }

        var unit = GetUnit(sensor.Type, fahrenheit);

        // E.g. name "Core", origin "CPU" and a temperature in Celsius give "Core - CPU (°C)".
        // Types with no unit omit the brackets.
        return string.IsNullOrWhiteSpace(unit)
            ? $"{sensor.Name} - {sensor.Origin}"
            : $"{sensor.Name} - {sensor.Origin} ({unit})";
    }

    private static string GetUnit(SensorMessageType type, bool fahrenheit)
    {
        return type switch
        {
            SensorMessageType.Celcius => fahrenheit ? "°F" : "°C",
            SensorMessageType.Fan => "RPM",
            SensorMessageType.Control => "%",
            SensorMessageType.Load => "%",
            SensorMessageType.Clock => "MHz",
            SensorMessageType.Voltage => "V",
            SensorMessageType.Power => "W",
            SensorMessageType.Data => "GB",
            _ => string.Empty,
        };
    }

    private void EnsureTrayConfiguration(ListAvailableConfigsReply reply)
    {
        // Null becomes empty, so the comparisons and blank checks below treat a missing value as
        // blank.
        var configFolder = reply.ConfigFolder ?? string.Empty;
        var currentConfig = reply.CurrentConfig ?? string.Empty;

        // Case-insensitive, so a name that differs only in case does not trigger a reload.
        if (string.Equals(_lastConfigFolder, configFolder, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(_lastConfigFileName, currentConfig, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _lastConfigFolder = configFolder;
        _lastConfigFileName = currentConfig;
        // A different config can name different sensors, so cached metadata is dropped.
        ClearSensorMetadata();

        // Without a folder or a file name there is nothing to load, and the cached settings fall
        // back to defaults.
        if (string.IsNullOrWhiteSpace(configFolder) || string.IsNullOrWhiteSpace(currentConfig))
        {
            ResetCachedConfiguration();
            return;
        }

        var configPath = System.IO.Path.Combine(configFolder, currentConfig);

        // On a failed load the reset also sets _lastConfigFolder and _lastConfigFileName to null,
        // so the load is tried again on the next refresh.
        if (!_applicationState.LoadFromPath(configPath))
        {
            ResetCachedConfiguration();
        }
    }

    private void OnMainWindowConfigChanged(SerializableMainWindow? state)
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            // A null section gives the defaults: synced colour, Celsius, white and no sensor
            // icons.
            _syncTrayIconColorWithWindows = state?.SyncTrayIconColorWithWindows ?? true;
            _fahrenheit = state?.Fahrenheit ?? false;
            _selectedTrayIconColor = state?.TrayIconColor ?? System.Windows.Media.Colors.White;
            // Entries without a sensor identifier are dropped, and the rest are reversed, e.g. A,
            // B, C becomes C, B, A.
            _cachedTrayIconSettings = (state?.TrayIcons ?? Array.Empty<TrayIconSettings>())
                .Where(icon => !string.IsNullOrWhiteSpace(icon?.SensorId?.Identifier))
                .Select(icon => (icon.SensorId.Identifier, icon.Color))
                .Reverse()
                .ToArray();
        }

        // Applied after the lock is released; ApplyTrayIconAppearance takes the lock itself.
        ApplyTrayIconAppearance();
    }

    private void ApplyTrayIconAppearance()
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            // Resolves the default colour from the Windows UI settings or the chosen colour,
            // depending on the sync flag, then redraws the app icon in it.
            var defaultColor = TrayIconColorResolver.Resolve(_uiSettings, _syncTrayIconColorWithWindows, _selectedTrayIconColor);

            _iconFactory.SetDefaultColor(defaultColor);
            _notifyIcon.Icon = _iconFactory.GetAppIcon();
        }
    }

    private void ResetCachedConfiguration()
    {
        // These defaults match the ones set in the constructor. Clearing the folder and file name
        // forces a reload on the next refresh that names a config.
        _lastConfigFolder = null;
        _lastConfigFileName = null;
        _cachedTrayIconSettings = Array.Empty<(string Id, System.Windows.Media.Color? Color)>();
        _syncTrayIconColorWithWindows = true;
        _fahrenheit = false;
        _selectedTrayIconColor = System.Windows.Media.Colors.White;
        ApplyTrayIconAppearance();
    }

    private async Task StartServiceAsync()
    {
        try
        {
            // The bool returned by the start callback is ignored. The refresh below decides what
            // the menu shows.
            _startService?.Invoke();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(StartServiceAsync));
        }

        // Runs even when starting failed, so the menu always shows the state the service is
        // actually in.
        await RefreshServiceStateAsync();
    }

    private async Task ExitServiceAsync()
    {
        try
        {
            await _fanControlClient!.ExitAsync(
                new ExitRequest(),
                deadline: DateTime.UtcNow.AddSeconds(2));
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(ExitServiceAsync));
        }

        // The follow-up refresh shows whatever state the service is in after the exit request.
        await RefreshServiceStateAsync();
    }

    private async Task ChangeConfigAsync(string config)
    {
        try
        {
            await _fanControlClient!.LoadConfigAsync(
                new LoadConfigRequest { Path = config },
                deadline: DateTime.UtcNow.AddSeconds(2));
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(ChangeConfigAsync));
        }

        await RefreshServiceStateAsync();
    }

    private async Task RefreshSensorsAsync()
    {
        // Cleared before the service re-detects sensors, so the refresh below fetches fresh
        // metadata.
        ClearSensorMetadata();

        try
        {
            await _fanControlClient!.RefreshAsync(
                new RefreshRequest(),
                deadline: DateTime.UtcNow.AddSeconds(2));
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(RefreshSensorsAsync));
        }

        await RefreshServiceStateAsync();
    }

    private async Task OpenStandaloneAppAsync()
    {
        // Ignores repeated clicks while opening; the flag also pauses refreshes until the callback
        // ends.
        if (_transitioning)
        {
            return;
        }

        _transitioning = true;

        try
        {
            await _openStandaloneApp();
        }
        finally
        {
            // Cleared in finally, so refreshes resume even when opening the app throws.
            _transitioning = false;
        }
    }

    private void NotifyIcon_MouseUp(object? sender, MouseButtonEventArgs e)
    {
        // A left click opens the shared menu from whichever icon raised the event.
        if (e.ChangedButton == MouseButton.Left && sender is Win32NotifyIcon notifyIcon)
        {
            notifyIcon.ShowContextMenu();
        }
    }
}

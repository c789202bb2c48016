/*
 * Keeps a tray icon and its context menu in step with a fan-control service reached over gRPC, and
 * shows optional extra tray icons with live sensor readings. A periodic refresh asks the service
 * for its configs and switches the menu between running and stopped states. It also reloads the
 * active config file when the folder or file name changes, then redraws the sensor icons. Sensor
 * icons come from a cached list of tray settings, filled by a main-window config callback, and
 * from a generation-stamped sensor metadata cache that is refetched only when a needed identifier
 * is missing. Shared state is read and swapped under one lock, and each menu command ends by
 * triggering another refresh.
 */
using FanControl.Domain;
using FanControl.Helpers;
using FanControl.IPC;
using FanControl.Serializable;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace FanControl.Views
{
    internal sealed partial class ServiceTrayIcon : IDisposable
    {
        /// <summary>
        /// The main application icon. It is hidden while at least one sensor icon is shown, and
        /// visible again whenever the sensor icons are cleared.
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
        private readonly System.Windows.Threading.DispatcherTimer _refreshTimer;
        private readonly IconFactory _iconFactory;
        private readonly Windows.UI.ViewManagement.UISettings _uiSettings;
        private bool _syncTrayIconColorWithWindows;
        private Color _selectedTrayIconColor;
        private readonly Func<bool> _startService;
        private readonly Func<Task> _openStandaloneApp;
        private readonly Action _exitClient;
        private readonly ILogger _logger;
        private readonly IApplicationState _applicationState;
        private readonly IDispatcher _dispatcher;
        private readonly IWindowsNotificationService _windowsNotificationService;
        private readonly IDisposable _mainWindowConfigSubscription;
        /// <summary>
        /// One live tray icon per sensor identifier, together with the text, colour and tooltip
        /// last applied to it, so unchanged icons are not redrawn.
        /// </summary>
        private readonly Dictionary<string, TraySensorIconEntry> _traySensorIcons;
        /// <summary>
        /// Guards the refresh and dispose flags, the cached tray settings, the sensor metadata
        /// snapshot and the sensor icon dictionary.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Identifier and optional colour for each sensor icon, stored in the reverse of the saved
        /// order and replaced as a whole array rather than mutated.
        /// </summary>
        private IReadOnlyList<(string SensorIdentifier, Color? Color)> _cachedTrayIconSettings;
        /// <summary>
        /// Immutable snapshot that is swapped wholesale. Its generation number lets an in-flight
        /// metadata fetch tell whether the cache was cleared while it was awaiting.
        /// </summary>
        private SensorMetadataState _sensorMetadata;
        /// <summary>
        /// Folder and file name of the config last handled by EnsureTrayConfiguration. They are
        /// used to skip reloading when a refresh reports the same config again.
        /// </summary>
        private string _lastConfigFolder;
        private string _lastConfigFileName;
        /// <summary>
        /// Set while a refresh is running, so timer ticks and menu actions that overlap it return
        /// at once instead of stacking gRPC calls.
        /// </summary>
        private bool _refreshInProgress;
        private bool _disposed;
        /// <summary>
        /// Set while the standalone app is being opened. Refreshes are skipped during that time.
        /// </summary>
        private bool _transitioning;
        private ContextMenu _menu;
        private SensorsRPC.SensorsRPCClient _sensorClient;
        private FanControlRPC.FanControlRPCClient _fanControlClient;

        /// <summary>
        /// Reacts to a Windows colour change only when the tray colour follows Windows. Otherwise
        /// the user's chosen colour must stay in place.
        /// </summary>
        private void UiSettings_ColorValuesChanged(Windows.UI.ViewManagement.UISettings sender, object args)
        {
            if (_disposed || !_syncTrayIconColorWithWindows)
                return;

            var iconColor = TrayIconColorResolver.Resolve(_uiSettings, _syncTrayIconColorWithWindows, _selectedTrayIconColor);
            _iconFactory.SetDefaultColor(iconColor);
            _notifyIcon.Icon = _iconFactory.GetAppIcon();
        }

        /// <summary>
        /// The lock check and set are done together, so two callers cannot both pass the guard.
        /// Only one refresh runs at a time, and others are dropped rather than queued.
        /// </summary>
        private async Task RefreshServiceStateAsync()
        {
            lock (_lock)
            {
                if (_disposed || _transitioning || _refreshInProgress)
                    return;

                _refreshInProgress = true;
            }

            try
            {
                // A fresh client is taken from IPCFactory for this probe. A reply within 10
                // seconds means the service is running, and any failure is treated as stopped.
                var reply = await IPCFactory.GetFanControlClient().ListAvailableConfigsAsync(
                    new ListAvailableConfigsRequest(),
                    deadline: DateTime.UtcNow.AddSeconds(10));

                SetServiceRunningState(reply);
                EnsureTrayConfiguration(reply);

                await RefreshTraySensorIconsAsync();
            }
            catch (Exception ex)
            {
                // Timeouts are expected while the service is down, so they are not logged. The
                // menu and icons are still reset as for any other failure.
                if (ex is not RpcException { StatusCode: StatusCode.DeadlineExceeded })
                {
                    _logger.Log(ex, nameof(RefreshServiceStateAsync));
                }

                // Resets the menu and drops the sensor icons, the metadata and the config cache.
                // When the service comes back, the next successful refresh rebuilds everything
                // from scratch.
                SetServiceStoppedState();
                ClearTraySensorIcons();
                ClearSensorMetadata();
                ResetCachedConfiguration();
            }
            finally
            {
                // Cleared in finally, so an exception cannot leave refreshes blocked for good.
                lock (_lock)
                {
                    _refreshInProgress = false;
                }
            }
        }

        private void SetServiceRunningState(ListAvailableConfigsReply reply)
        {
            _serviceStatusItem.Header = Resources.ServiceTrayIcon.ServiceRunning;
            _currentConfigItem.Header = string.Format(
                Resources.ServiceTrayIcon.CurrentConfigFormat,
                string.IsNullOrWhiteSpace(reply.CurrentConfig)
                    ? Resources.ServiceTrayIcon.CurrentConfigNone
                    : reply.CurrentConfig);

            _configsMenuItem.IsEnabled = true;
            _startServiceItem.IsEnabled = false;
            _exitServiceItem.IsEnabled = true;
            _restartSensorsItem.IsEnabled = true;
            _openAppItem.IsEnabled = true;

            // Detaches the click handler from the old config items before they are thrown away, so
            // discarded items keep no subscription to this instance.
            RemoveConfigurationItemHandlers();

            _configsMenuItem.Items.Clear();

            // Configs are sorted case-insensitively. The check-mark prefix uses an exact,
            // case-sensitive match against CurrentConfig.
            foreach (var config in reply.Configs.OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
            {
                // Tag holds the bare config name, while Header may carry the check-mark prefix.
                var item = new MenuItem
                {
                    Header = config == reply.CurrentConfig ? "✓ " + config : config,
                    Tag = config
                };

                item.Click += ConfigurationItem_Click;
                _configsMenuItem.Items.Add(item);
            }

            // A disabled placeholder stops the submenu from being empty when the service reports
            // no configs.
            if (_configsMenuItem.Items.Count == 0)
            {
                _configsMenuItem.Items.Add(new MenuItem
                {
                    Header = Resources.ServiceTrayIcon.NoConfigsFound,
                    IsEnabled = false
                });
            }
        }

        private void SetServiceStoppedState()
        {
            _serviceStatusItem.Header = Resources.ServiceTrayIcon.ServiceNotRunning;
            _currentConfigItem.Header = Resources.ServiceTrayIcon.CurrentConfigUnavailable;
            _startServiceItem.IsEnabled = true;
            _exitServiceItem.IsEnabled = false;
            _configsMenuItem.IsEnabled = false;
            _restartSensorsItem.IsEnabled = false;
            _openAppItem.IsEnabled = false;

            RemoveConfigurationItemHandlers();

            _configsMenuItem.Items.Clear();
            _configsMenuItem.Items.Add(new MenuItem
            {
                Header = Resources.ServiceTrayIcon.ServiceUnavailable,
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

        /// <summary>
        /// Builds one icon state per configured sensor: the sensor's value as text in its colour,
        /// plus a tooltip from its metadata. The result is handed to ApplyTraySensorIconUpdates.
        /// </summary>
        private async Task RefreshTraySensorIconsAsync()
        {
            IReadOnlyList<(string SensorIdentifier, Color? Color)> settings;

            lock (_lock)
            {
                settings = _cachedTrayIconSettings;
            }

            // With no sensor icons configured, clearing them puts the main icon back in the tray.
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

                // Metadata is fetched for all sensors only when at least one wanted identifier is
                // missing, so steady-state ticks make a single ReadSensorValues call.
                if (settings.Any(setting => !sensorMetadata.ContainsKey(setting.SensorIdentifier)))
                {
                    var refreshedMetadata = await RefreshAllSensorsMetadataAsync();

                    lock (_lock)
                    {
                        // The fetched result is stored only if nothing cleared the cache during
                        // the await. For example, snapshot generation 3 is read, then
                        // ClearSensorMetadata moves it to 4 while the fetch runs. The fetch is
                        // discarded and this pass uses the empty generation-4 dictionary. Every
                        // setting is skipped, the sensor icons are removed, and the next tick
                        // fetches again.
                        if (sensorMetadataState.Generation == _sensorMetadata.Generation)
                        {
                            _sensorMetadata = new SensorMetadataState(refreshedMetadata, sensorMetadataState.Generation + 1);
                        }

                        sensorMetadata = _sensorMetadata.Metadata;
                    }
                }

                var request = new ReadSensorValuesRequest();

                foreach (var setting in settings)
                {
                    request.Ids.Add(setting.SensorIdentifier);
                }

                // Requests the values for all configured identifiers in a single call with a
                // 2-second deadline.
                var readSensorValuesReply = await _sensorClient.ReadSensorValuesAsync(
                    request,
                    deadline: DateTime.UtcNow.AddSeconds(2));

                var updates = new List<TraySensorIconState>(settings.Count);

                foreach (var setting in settings)
                {
                    // Sensors the service does not know are skipped, so an icon with a stale
                    // identifier simply does not appear.
                    if (!sensorMetadata.TryGetValue(setting.SensorIdentifier, out var sensor))
                        continue;

                    var hasValue = readSensorValuesReply.Values
                        .TryGetValue(setting.SensorIdentifier, out var value);

                    // Falls back to white when a setting has no colour of its own.
                    var iconColor = (setting.Color ?? Colors.White).ToDrawingColor();

                    // A missing reading becomes null rather than zero, so GetIconValueText can
                    // show that no value exists.
                    float? iconValue = hasValue
                        ? value
                        : null;

                    var iconText = TrayIconFormatting.GetIconValueText(iconValue);
                    var icon = _iconFactory.GetIcon(iconText, iconColor);
                    var tooltip = GetSensorTooltip(sensor);

                    updates.Add(new TraySensorIconState(
                        setting.SensorIdentifier,
                        icon,
                        iconText,
                        iconColor,
                        tooltip));
                }

                // An empty update list here, with every sensor unknown, removes all sensor icons
                // and shows the main icon again.
                ApplyTraySensorIconUpdates(updates);
            }
            catch (Exception ex)
            {
                // Any failure drops the icons and the metadata, so the next pass starts over.
                _logger.Log(ex, nameof(RefreshTraySensorIconsAsync));
                ClearTraySensorIcons();
                ClearSensorMetadata();
            }
        }

        private async Task<IReadOnlyDictionary<string, SensorMessage>> RefreshAllSensorsMetadataAsync()
        {
            var reply = await _sensorClient.GetAllSensorsAsync(
                new GetAllSensorsRequest(),
                deadline: DateTime.UtcNow.AddSeconds(2));

            // Keyed case-insensitively. Sensors with blank identifiers are skipped, and a repeated
            // identifier keeps the last sensor in the reply.
            var sensors = new Dictionary<string, SensorMessage>(
                reply.Sensors.Count,
                StringComparer.OrdinalIgnoreCase);

            foreach (var sensor in reply.Sensors)
            {
                if (string.IsNullOrWhiteSpace(sensor.Identifier))
                    continue;

                sensors[sensor.Identifier] = sensor;
            }

            return sensors;
        }

        /// <summary>
        /// Replaces the cache with an empty one and bumps the generation. This forces a refetch and
        /// stops any fetch already in flight from storing its older result.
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

        private void ExitClientItem_Click(object sender, RoutedEventArgs e)
        {
            _exitClient();
        }

        /// <summary>
        /// Brings the tray in line with the update list. Icons whose sensors are gone are disposed,
        /// existing icons get only the fields that changed, and new sensors get a new icon.
        /// </summary>
        private void ApplyTraySensorIconUpdates(IReadOnlyCollection<TraySensorIconState> updates)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                // The main icon is shown only when no sensor icon will be shown, so the tray
                // always has at least one icon.
                _notifyIcon.Visible = updates.Count == 0;

                var idsToKeep = new HashSet<string>(
                    updates.Select(x => x.SensorIdentifier),
                    StringComparer.OrdinalIgnoreCase);

                // Takes a copy with ToArray, because removing entries while enumerating the
                // dictionary's keys would throw.
                foreach (var id in _traySensorIcons.Keys
                    .Where(id => !idsToKeep.Contains(id))
                    .ToArray())
                {
                    var notifyIcon = _traySensorIcons[id].NotifyIcon;

                    DisposeNotifyIcon(notifyIcon);

                    _traySensorIcons.Remove(id);
                }

                foreach (var state in updates)
                {
                    if (_traySensorIcons.TryGetValue(state.SensorIdentifier, out var entry))
                    {
                        // The icon is reassigned only when its text or colour differs from the
                        // last value applied.
                        if (entry.IconText != state.IconText || entry.IconColor != state.IconColor)
                        {
                            entry.NotifyIcon.Icon = state.Icon;
                        }

                        if (entry.Tooltip != state.Tooltip)
                        {
                            TrayIconFormatting.SetNotifyIconText(entry.NotifyIcon, state.Tooltip);
                        }

                        // Reattaches the main icon's context menu if this icon has none, so every
                        // sensor icon opens the same menu.
                        if (entry.NotifyIcon.ContextMenu is null)
                        {
                            entry.NotifyIcon.ContextMenu = _notifyIcon.ContextMenu;
                        }

                        entry.NotifyIcon.Visible = true;
                        entry.IconText = state.IconText;
                        entry.IconColor = state.IconColor;
                        entry.Tooltip = state.Tooltip;
                    }
                    else
                    {
                        var notifyIcon = CreateNotifyIcon(state.Icon, state.Tooltip, state.SensorIdentifier);
                        _traySensorIcons.Add(
                            state.SensorIdentifier,
                            new TraySensorIconEntry(notifyIcon, state.IconText, state.IconColor, state.Tooltip));
                    }
                }
            }
        }

        /// <summary>
        /// The icon's id comes from the sensor identifier through CreateStableId. Left-click
        /// handling is wired here and removed in DisposeNotifyIcon.
        /// </summary>
        private Win32NotifyIcon CreateNotifyIcon(Icon icon, string toolTip, string id = null)
        {
            var notifyIcon = new Win32NotifyIcon(TrayIconFormatting.CreateStableId(id), _logger)
            {
                Icon = icon,
                Visible = true,
                ContextMenu = _menu,
            };

            notifyIcon.MouseUp += NotifyIcon_MouseUp;
            TrayIconFormatting.SetNotifyIconText(notifyIcon, toolTip);

            return notifyIcon;
        }

        /// <summary>
        /// Unsubscribes before disposing, so the disposed icon holds no reference to this instance.
        /// The icon is hidden first.
        /// </summary>
        private void DisposeNotifyIcon(Win32NotifyIcon notifyIcon)
        {
            notifyIcon.MouseUp -= NotifyIcon_MouseUp;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        /// <summary>
        /// Disposes every sensor icon and makes the main icon visible again.
        /// </summary>
        private void ClearTraySensorIcons()
        {
            lock (_lock)
            {
                foreach (var entry in _traySensorIcons.Values)
                {
                    DisposeNotifyIcon(entry.NotifyIcon);
                }

                _traySensorIcons.Clear();
                _notifyIcon.Visible = true;
            }
        }

        /// <summary>
        /// The tooltip is the resource tooltip plus a second line of details, cut to
        /// MaxNotifyIconTextLength. If the details are blank, only the resource tooltip is used.
        /// </summary>
        private static string GetSensorTooltip(SensorMessage sensor)
        {
            var details = GetSensorTooltipDetails(sensor);

            var tooltip = string.IsNullOrWhiteSpace(details)
                ? Resources.ServiceTrayIcon.Tooltip
                : Resources.ServiceTrayIcon.Tooltip + Environment.NewLine + details;

            return tooltip.Length > TrayIconFormatting.MaxNotifyIconTextLength
                ? tooltip.Substring(0, TrayIconFormatting.MaxNotifyIconTextLength)
                : tooltip;
        }

        /// <summary>
        /// Both name and origin are required, and otherwise no detail line is added. For example, a
        /// temperature sensor named CPU from origin Board gives "CPU - Board (°C)".
        /// </summary>
        private static string GetSensorTooltipDetails(SensorMessage sensor)
        {
            if (string.IsNullOrWhiteSpace(sensor.Name) || string.IsNullOrWhiteSpace(sensor.Origin))
                return string.Empty;

            var unit = GetUnit(sensor.Type);

            return string.IsNullOrWhiteSpace(unit)
                ? sensor.Name + " - " + sensor.Origin
                : sensor.Name + " - " + sensor.Origin + " (" + unit + ")";
        }

        /// <summary>
        /// Types without a listed unit get an empty string, and the caller then leaves out the
        /// parenthesised part.
        /// </summary>
        private static string GetUnit(SensorMessageType type)
        {
            return type switch
            {
                SensorMessageType.Clock => "MHz",
                SensorMessageType.Control => "%",
                SensorMessageType.Data => "GB",
                SensorMessageType.Fan => "RPM",
                SensorMessageType.Level => "%",
                SensorMessageType.Power => "W",
                SensorMessageType.Temperature => "°C",
                SensorMessageType.Voltage => "V",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Reloads the active config only when the folder or file name differs case-insensitively
        /// from the last one seen. A change also clears the sensor metadata, since the new config
        /// may refer to other sensors.
        /// </summary>
        private void EnsureTrayConfiguration(ListAvailableConfigsReply reply)
        {
            var configFolder = reply.ConfigFolder ?? string.Empty;
            var currentConfig = reply.CurrentConfig ?? string.Empty;

            if (string.Equals(_lastConfigFolder, configFolder, StringComparison.OrdinalIgnoreCase)
                && string.Equals(_lastConfigFileName, currentConfig, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _lastConfigFolder = configFolder;
            _lastConfigFileName = currentConfig;
            ClearSensorMetadata();

            // A blank folder or file name resets the cache. The reset sets the last-seen fields to
            // null, while the new values are empty strings. Null and an empty string never compare
            // equal, so a blank reply is processed again on every refresh.
            if (string.IsNullOrWhiteSpace(configFolder) || string.IsNullOrWhiteSpace(currentConfig))
            {
                ResetCachedConfiguration();
                return;
            }

            var configPath = System.IO.Path.Combine(configFolder, currentConfig);

            // When LoadFromPath returns false, the cache is reset. This also nulls the last-seen
            // fields, so the next refresh tries the load again.
            if (!_applicationState.LoadFromPath(configPath))
            {
                ResetCachedConfiguration();
            }
        }

        /// <summary>
        /// A null state falls back to following the Windows colour, white as the chosen colour, and
        /// no sensor icons. Entries without a sensor identifier are dropped, and the rest are
        /// stored in reverse order.
        /// </summary>
        private void OnMainWindowConfigChanged(SerializableMainWindow state)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                _syncTrayIconColorWithWindows = state?.SyncTrayIconColorWithWindows ?? true;
                _selectedTrayIconColor = state?.TrayIconColor ?? Colors.White;
                _cachedTrayIconSettings = (state?.TrayIcons ?? Array.Empty<TrayIconSettings>())
                .Where(icon => icon?.SensorId is not null && !string.IsNullOrWhiteSpace(icon.SensorId.Identifier))
                .Select(icon => (icon.SensorId.Identifier, icon.Color))
                .Reverse()
                .ToArray();
            }

            // Called outside the lock above because ApplyTrayIconAppearance takes the same lock
            // itself.
            ApplyTrayIconAppearance();
        }

        /// <summary>
        /// Resolves the default icon colour from the current sync flag and chosen colour, then
        /// rebuilds the main icon with it. Disposal is checked under the lock.
        /// </summary>
        private void ApplyTrayIconAppearance()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                var iconColor = TrayIconColorResolver.Resolve(_uiSettings, _syncTrayIconColorWithWindows, _selectedTrayIconColor);
                _iconFactory.SetDefaultColor(iconColor);
                _notifyIcon.Icon = _iconFactory.GetAppIcon();
            }
        }

        /// <summary>
        /// Puts the tray back to its defaults: no sensor icons, white, and following Windows. The
        /// main icon is redrawn right away.
        /// </summary>
        private void ResetCachedConfiguration()
        {
            _lastConfigFolder = null;
            _lastConfigFileName = null;
            _cachedTrayIconSettings = Array.Empty<(string SensorIdentifier, Color? Color)>();
            _syncTrayIconColorWithWindows = true;
            _selectedTrayIconColor = Colors.White;
            ApplyTrayIconAppearance();
        }

        /// <summary>
        /// The boolean result of _startService is ignored. The refresh that follows reads the
        /// service's real state, whether or not the start succeeded or threw.
        /// </summary>
        private async Task StartServiceAsync()
        {
            try
            {
                _startService?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(StartServiceAsync));
            }

            await RefreshServiceStateAsync();
        }

        /// <summary>
        /// A failed exit request is only logged. The refresh afterwards shows whether the service
        /// actually stopped.
        /// </summary>
        private async Task ExitServiceAsync()
        {
            try
            {
                await _fanControlClient.ExitAsync(
                    new ExitRequest(),
                    deadline: DateTime.UtcNow.AddSeconds(2));
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(ExitServiceAsync));
            }

            await RefreshServiceStateAsync();
        }

        /// <summary>
        /// Asks the service to load the named config. The refresh afterwards picks up the new
        /// current config, and EnsureTrayConfiguration then reloads the tray settings for it.
        /// </summary>
        private async Task ChangeConfigAsync(string config)
        {
            try
            {
                await _fanControlClient.LoadConfigAsync(
                    new LoadConfigRequest
                    {
                        Path = config
                    },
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
            // Cleared before the service call, so the refresh afterwards refetches sensor metadata
            // even if the call fails.
            ClearSensorMetadata();

            try
            {
                await _fanControlClient.RefreshAsync(
                    new RefreshRequest(),
                    deadline: DateTime.UtcNow.AddSeconds(2));
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(RefreshSensorsAsync));
            }

            await RefreshServiceStateAsync();
        }

        /// <summary>
        /// The flag is checked and set without the lock, so a second call made during the await
        /// returns at once. RefreshServiceStateAsync also skips refreshes while the flag is set.
        /// finally clears it even when opening throws.
        /// </summary>
        private async Task OpenStandaloneAppAsync()
        {
            if (_transitioning)
                return;

            _transitioning = true;

            try
            {
                await _openStandaloneApp.Invoke();
            }
            finally
            {
                _transitioning = false;
            }
        }

        /// <summary>
        /// Only left-button releases open the context menu here. Other buttons are ignored by this
        /// handler.
        /// </summary>
        private void NotifyIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            if (sender is Win32NotifyIcon notifyIcon)
            {
                notifyIcon.ShowContextMenu();
            }
        }

        /// <summary>
        /// Each of these helpers logs an exception under the name of the handler or task it belongs
        /// to, so log entries show which action failed.
        /// </summary>
        private void LogRefreshServiceStateError(Exception ex) { _logger.Log(ex, nameof(RefreshServiceStateAsync)); }
        private void LogOpenStandaloneAppError(Exception ex) { _logger.Log(ex, nameof(OpenStandaloneAppAsync)); }
        private void LogNotificationActivatedError(Exception ex) { _logger.Log(ex, nameof(WindowsNotificationService_NotificationActivated)); }
        private void LogStartServiceItemError(Exception ex) { _logger.Log(ex, nameof(StartServiceItem_Click)); }
        private void LogExitServiceItemError(Exception ex) { _logger.Log(ex, nameof(ExitServiceItem_Click)); }
        private void LogRestartSensorsItemError(Exception ex) { _logger.Log(ex, nameof(RestartSensorsItem_Click)); }
        private void LogOpenAppItemError(Exception ex) { _logger.Log(ex, nameof(OpenAppItem_Click)); }
        private void LogRefreshTimerError(Exception ex) { _logger.Log(ex, nameof(RefreshTimer_Tick)); }
        private void LogConfigurationItemError(Exception ex) { _logger.Log(ex, nameof(ConfigurationItem_Click)); }
        /// <summary>
        /// Mutable record of what was last applied to a sensor icon. ApplyTraySensorIconUpdates
        /// compares it with incoming state to skip redraws.
        /// </summary>
        private sealed class TraySensorIconEntry
        {
            public TraySensorIconEntry(Win32NotifyIcon notifyIcon, string iconText, System.Drawing.Color iconColor, string tooltip)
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

        /// <summary>
        /// Immutable description of what one sensor icon should show. It is built off-lock in
        /// RefreshTraySensorIconsAsync and applied under the lock.
        /// </summary>
        private sealed class TraySensorIconState
        {
            public TraySensorIconState(string sensorIdentifier, Icon icon, string iconText, System.Drawing.Color iconColor, string tooltip)
            {
                SensorIdentifier = sensorIdentifier;
                Icon = icon;
                IconText = iconText;
                IconColor = iconColor;
                Tooltip = tooltip;
            }

            public string SensorIdentifier { get; }
            public Icon Icon { get; }
            public string IconText { get; }
            public System.Drawing.Color IconColor { get; }
            public string Tooltip { get; }
        }

        /// <summary>
        /// Metadata paired with a generation number. Every clear or successful fetch replaces the
        /// whole object and moves to a higher generation, which keeps stale fetches out.
        /// </summary>
        private sealed class SensorMetadataState
        {
            public SensorMetadataState(IReadOnlyDictionary<string, SensorMessage> metadata, int generation)
            {
                Metadata = metadata;
                Generation = generation;
            }

            /// <summary>
            /// Generation 0 with an empty case-insensitive dictionary, serving as a starting point
            /// before any fetch.
            /// </summary>
            public static readonly SensorMetadataState Empty = new(
                new Dictionary<string, SensorMessage>(StringComparer.OrdinalIgnoreCase),
                0);

            public IReadOnlyDictionary<string, SensorMessage> Metadata { get; }
            public int Generation { get; }
        }
    }
}

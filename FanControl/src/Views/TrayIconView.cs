/*
 * Keeps the tray icons in step with the settings view model. A default application icon is shown
 * only while there are no sensor icons, and there is one TrayIcon per TrayIcons entry, built in
 * reverse collection order. Collection changes dispose icons whose view model is gone and reuse
 * the rest. Selected settings changes are routed to title, color or context-menu refreshes. Every
 * icon shares one IconFactory, whose default color is set from here.
 */
using FanControl.Domain;
using FanControl.Domain.Service;
using FanControl.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace FanControl.Views;

public class TrayIconView : ITrayIcon
{
    private readonly IconFactory _iconFactory;
    private readonly IApplicationState _state;
    private readonly ILogger _logger;
    private readonly IApplicationContext _context;
    private readonly Action _show;
    private readonly Func<Task> _exit;
    /// <summary>
    /// Maps settings property names to refresh actions. Theme, culture and font all map to the same
    /// RefreshContextMenus delegate.
    /// </summary>
    private readonly Dictionary<string, Action> _propertyChangedActions;

    private WindowSettingsViewModel? _dataContext;
    private TrayIcon? _defaultNotifyIcon;
    private TrayIcon[] _notifyIcons = [];
    private Windows.UI.ViewManagement.UISettings _uiSettings = new Windows.UI.ViewManagement.UISettings();

    public TrayIconView(Action show, Func<Task> exit, IApplicationContext context, IApplicationState state, ILogger logger)
    {
        _show = show;
        _exit = exit;
        _state = state;
        _logger = logger;
        _context = context;
        _iconFactory = new IconFactory();
        // The default icon exists from construction, before any data context is assigned, and is
        // never replaced.
        _defaultNotifyIcon = new TrayIcon(null, _state, _context, show, exit, _iconFactory, logger);

        _propertyChangedActions = new() {
            { nameof(WindowSettingsViewModel.Title), UpdateText },
            { nameof(WindowSettingsViewModel.SelectedTrayIconColor), UpdateTrayIconColor },
            { nameof(WindowSettingsViewModel.SelectedBaseTheme), RefreshContextMenus },
            { nameof(WindowSettingsViewModel.CultureSymbol), RefreshContextMenus },
            { nameof(WindowSettingsViewModel.SelectedFont), RefreshContextMenus },
        };
    }

    public void SetDataContext(WindowSettingsViewModel dataContext)
    {
        if (_dataContext != null)
        {
            _dataContext.PropertyChanged -= DataContext_PropertyChanged;
        }

        // Icons built for the previous data context are hidden and disposed before new ones are
        // created.
        foreach (var icon in _notifyIcons)
        {
            icon.Visible = false;
            icon.Dispose();
        }

        _dataContext = dataContext;
        // TrayIcons_CollectionChanged uses the same reversed order, so both paths produce matching
        // array layouts.
        _notifyIcons = _dataContext.TrayIcons
            .Reverse()
            .Select(vm => new TrayIcon(vm, _state, _context, _show, _exit, _iconFactory, _logger))
            .ToArray();

        // The initial refreshes run before PropertyChanged is subscribed, so the new context's
        // current title, color and icon visibility are applied once up front.
        UpdateText();
        UpdateTrayIconColor();
        UpdateMainIconVisibility();

        _dataContext.PropertyChanged += DataContext_PropertyChanged;
        _dataContext.TrayIcons.CollectionChanged += TrayIcons_CollectionChanged;
    }

    private void TrayIcons_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // The collection is snapshotted first, so the survivors are matched against its final
        // state rather than against the event's change details.
        var viewModels = _dataContext!.TrayIcons.ToArray();
        var remainingIcons = _notifyIcons.ToList();

        foreach (var icon in _notifyIcons)
        {
            if (viewModels.Any(icon.HasSameViewModel))
            {
                continue;
            }

            icon.Visible = false;
            icon.Dispose();
            remainingIcons.Remove(icon);
        }

        // Survivors are reused by reference and only new view models get new icons. For example,
        // changing from [A, B, C] to [A, C] disposes B's icon and keeps the icons for A and C.
        _notifyIcons = viewModels.AsEnumerable().
            Reverse().
            Select(viewModel => remainingIcons.FirstOrDefault(icon => icon.HasSameViewModel(viewModel)) ?? new TrayIcon(viewModel, _state, _context, _show, _exit, _iconFactory, _logger))
            .ToArray();

        UpdateText();
        UpdateMainIconVisibility();
    }

    private void UpdateMainIconVisibility()
    {
        // The main icon is hidden as soon as any sensor icon exists, and shown again when the last
        // one is removed.
        _defaultNotifyIcon!.Visible = _notifyIcons.Length == 0;
    }

    private void DataContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // An empty property name means every property changed. Distinct runs RefreshContextMenus
        // once even though three keys map to it, because delegates for the same method and target
        // compare equal.
        if (e.PropertyName == string.Empty)
        {
            foreach (var action in _propertyChangedActions.Values.Distinct())
            {
                action();
            }
        }
        else if (_propertyChangedActions.TryGetValue(e.PropertyName!, out var action))
        {
            action();
        }
    }

    private void UpdateTrayIconColor()
    {
        if (_dataContext == null)
        {
            return;
        }

        // The color is handed to the shared factory; TrayIcon instances redraw through their
        // ColorChanged subscription.
        var color = TrayIconColorResolver.Resolve(_uiSettings, _dataContext.SyncTrayIconColorWithWindows, _dataContext.SelectedTrayIconColor);

        _iconFactory.SetDefaultColor(color);
    }

    private void RefreshContextMenus()
    {
        // Context-menu refreshes are skipped until a data context has been set.
        if (_dataContext == null)
        {
            return;
        }

        foreach (var icon in _notifyIcons)
        {
            icon.RefreshContextMenu();
        }

        _defaultNotifyIcon!.RefreshContextMenu();
    }

    private void UpdateText()
    {
        // Assumes _dataContext is set; the property handler and SetDataContext only call this
        // after it has been assigned.
        foreach (var icon in _notifyIcons)
        {
            icon.UpdateText(_dataContext!.Title);
        }

        _defaultNotifyIcon!.UpdateText(_dataContext!.Title);
    }

    public void Dispose()
    {
        _iconFactory.Dispose();

        // Sensor icons and the default icon are each disposed, which hides them and releases their
        // own subscriptions.
        foreach (var icon in _notifyIcons)
        {
            icon.Dispose();
        }

        _defaultNotifyIcon!.Dispose();

        if (_dataContext != null)
        {
            _dataContext.PropertyChanged -= DataContext_PropertyChanged;
            _dataContext.TrayIcons.CollectionChanged -= TrayIcons_CollectionChanged;
        }
    }
}

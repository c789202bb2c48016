/*
 * Manages Windows notification-area icons. A TrayIcon wraps one Win32NotifyIcon. Without a view
 * model it is the main application icon; with one it is a sensor icon drawn from the sensor's
 * display name in the view model's color, with a tooltip combining a title and the view model
 * text. Each icon owns a three-item menu: Open, Configurations and Exit. The Configurations
 * submenu is rebuilt from the application state whenever the available configs or the current
 * config change. TrayIconColorResolver picks the icon color, and TrayIconFormatting holds the text
 * and id helpers.
 */
using FanControl.Domain;
using FanControl.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace FanControl.Views;

public class TrayIcon : IDisposable
{
    private readonly Action _show;
    private readonly Func<Task> _exitDelegate;
    private readonly IconFactory _iconFactory;
    /// <summary>
    /// Null for the main application icon; this decides how the icon is drawn and what the tooltip
    /// shows.
    /// </summary>
    private readonly TrayIconViewModel? _vm;
    private readonly IApplicationState _state;
    private readonly IApplicationContext _applicationContext;
    private readonly Win32NotifyIcon _notifyIcon;
    /// <summary>
    /// Assigned only through UpdateText(string), so it holds no title until the owner calls that.
    /// </summary>
    private string _title;

    public TrayIcon(TrayIconViewModel? vm, IApplicationState state, IApplicationContext applicationContext, Action show, Func<Task> exitDelegate, IconFactory iconFactory, ILogger logger)
    {
        _show = show;
        _exitDelegate = exitDelegate;
        _iconFactory = iconFactory;
        _vm = vm;
        _state = state;
        _applicationContext = applicationContext;
        // The id is derived from the sensor identifier, so the same sensor always gets the same
        // Guid, while the main icon uses a fixed discriminator.
        _notifyIcon = new Win32NotifyIcon(TrayIconFormatting.CreateStableId(_vm?.Sensor.Identifier), logger);
        _notifyIcon.MouseUp += NotifyIcon_MouseUp;
        _notifyIcon.Visible = true;
        _iconFactory.ColorChanged += UpdateIcon;
        // Draws the initial icon. Later redraws come from the factory's ColorChanged event and
        // from view model property changes.
        UpdateIcon();

        ContextMenu contextMenu = CreateContextMenu();
        // Fills the Configurations submenu once here; the two state events keep it current
        // afterwards.
        UpdateConfigMenu(contextMenu);

        _notifyIcon.ContextMenu = contextMenu;

        if (vm != null)
        {
            // Both objects use the same handler, and Dispose removes both subscriptions.
            vm.PropertyChanged += PropertyChanged;
            vm.Sensor.PropertyChanged += PropertyChanged;
        }

        _state.AvailableConfigsChanged += State_AvailableConfigsChanged;
        _state.CurrentConfigFileNameChanged += State_CurrentApplicationStateFileNameChanged;
    }

    /// <summary>
    /// Item order is a contract: UpdateConfigMenu and DisposeContextMenu address the items by
    /// index, with 0 as Open, 1 as Configurations and 2 as Exit, so inserting an item would break
    /// them.
    /// </summary>
    private ContextMenu CreateContextMenu()
    {
        var contextMenu = new ContextMenu();

        // A resource reference rather than a fixed value makes the menu font follow later changes
        // to GlobalFontFamily.
        contextMenu.SetResourceReference(
                    System.Windows.Controls.Control.FontFamilyProperty,
                    "GlobalFontFamily");

        MenuItem openMenuItem = new()
        {
            Header = Resources.Common.Open
        };
        openMenuItem.Click += NotifyIcon_Open;

        MenuItem configurationsMenuItem = new()
        {
            Header = Resources.Common.Configurations
        };

        MenuItem exitMenuItem = new()
        {
            Header = Resources.Common.Exit
        };
        exitMenuItem.Click += NotifyIcon_Exit;

        contextMenu.Items.Add(openMenuItem);
        contextMenu.Items.Add(configurationsMenuItem);
        contextMenu.Items.Add(exitMenuItem);

        return contextMenu;
    }

    /// <summary>
    /// Reference identity is what TrayIconView uses to match existing icons to view models after
    /// the collection changes.
    /// </summary>
    public bool HasSameViewModel(TrayIconViewModel vm)
    {
        return ReferenceEquals(vm, _vm);
    }

    private void UpdateIcon()
    {
        if (_vm == null)
        {
            _notifyIcon.Icon = _iconFactory.GetAppIcon();
            return;
        }

        // For example, a display name of "45.5 °C" gives "45".
        var valueText = TrayIconFormatting.GetIconTextFromDisplayName(_vm.Sensor.DisplayName);
        _notifyIcon.Icon = _iconFactory.GetIcon(valueText, _vm.Color.ToDrawingColor());
    }
    private void State_CurrentApplicationStateFileNameChanged(string obj)
    {
        UpdateConfigMenu(_notifyIcon.ContextMenu!);
    }
    private void State_AvailableConfigsChanged(IEnumerable<string> obj)
    {
        UpdateConfigMenu(_notifyIcon.ContextMenu!);
    }

    private void PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // nameof here evaluates to "DisplayName", so this case matches whether the view model
            // or its sensor raises the change, since both are subscribed.
            case nameof(TrayIconViewModel.Sensor.DisplayName):
                {
                    UpdateIcon();
                    UpdateText();
                    break;
                }
            // A color change redraws only the icon, because the tooltip does not depend on the
            // color.
            case nameof(TrayIconViewModel.Color):
                {
                    UpdateIcon();
                    break;
                }
        }
    }
    private void UpdateText()
    {
        // The main icon shows just the title; a sensor icon adds the view model text on a second
        // line. SetNotifyIconText then cuts the result to 127 characters.
        var text = _vm == null ?
            _title :
            $"{_title}{Environment.NewLine}{_vm.GetText()}";

        TrayIconFormatting.SetNotifyIconText(_notifyIcon, text);
    }
    public void UpdateText(string title)
    {
        _title = title;
        UpdateText();
    }

    private void UpdateConfigMenu(ContextMenu contextMenu)
    {
        // The config list is read before Invoke, and only the menu rebuild runs inside the
        // application context.
        var configs = _state.GetAvailableConfigs();

        _applicationContext.Invoke(() =>
        {
            var configsMenu = contextMenu.Items[1] as MenuItem;

            foreach (var item in configsMenu!.Items.OfType<MenuItem>())
            {
                // Handlers are detached before Clear so the discarded items stop referencing this
                // instance.
                item.Click -= MenuItem_Click;
            }

            configsMenu.Items.Clear();

            foreach (var config in configs)
            {
                // An exact string match with the current file name decides which entry gets the
                // check mark.
                bool current = config == _state.CurrentConfigFileName;
                var header = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

                // checkmark column (fixed width)
                header.Children.Add(new TextBlock
                {
                    Width = 18,
                    Text = current ? "✓" : string.Empty,
                    TextAlignment = System.Windows.TextAlignment.Left
                });

                // config name
                header.Children.Add(new TextBlock
                {
                    Text = config
                });

                // Tag carries the config name, which MenuItem_Click hands to _state.Load.
                var item = new MenuItem
                {
                    Header = header,
                    Tag = config
                };


                configsMenu.Items.Add(item);
                item.Click += MenuItem_Click;
            }
        });
    }

    public bool Visible
    {
        get
        {
            return _notifyIcon.Visible;
        }
        set
        {
            _notifyIcon.Visible = value;
        }
    }

    #region IDisposable Support
    public void Dispose()
    {
        if (_vm != null)
        {
            _vm.PropertyChanged -= PropertyChanged;
            _vm.Sensor.PropertyChanged -= PropertyChanged;
        }

        // Menu handlers are detached first, and then the icon is hidden and disposed, before the
        // state and factory subscriptions are dropped.
        DisposeContextMenu(_notifyIcon.ContextMenu!);

        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();

        _state.AvailableConfigsChanged -= State_AvailableConfigsChanged;
        _state.CurrentConfigFileNameChanged -= State_CurrentApplicationStateFileNameChanged;
        _iconFactory.ColorChanged -= UpdateIcon;
    }

    private void DisposeContextMenu(ContextMenu contextMenu)
    {
        // Relies on the fixed item order set up by CreateContextMenu.
        var openMenuItem = contextMenu.Items[0] as MenuItem;
        openMenuItem!.Click -= NotifyIcon_Open;

        var exitMenuItem = contextMenu.Items[2] as MenuItem;
        exitMenuItem!.Click -= NotifyIcon_Exit;

        var configsMenu = contextMenu.Items[1] as MenuItem;
        foreach (var item in configsMenu!.Items.OfType<MenuItem>())
        {
            item.Click -= MenuItem_Click;
        }
    }

    #endregion IDisposable Support


    private void MenuItem_Click(object? sender, EventArgs e)
    {
        var menu = sender as MenuItem;

        if (menu == null)
            return;

        // Clicks on items without a string Tag are ignored.
        if (menu.Tag is not string path)
            return;

        _state.Load(path);
    }


    private void NotifyIcon_MouseUp(object? sender, MouseButtonEventArgs e)
    {
        // Only a left-button release opens the window. BeginInvoke queues _show without waiting
        // for it.
        if (e.ChangedButton == MouseButton.Left && sender is Win32NotifyIcon)
        {
            _applicationContext.BeginInvoke(_show);
        }
    }

    private void NotifyIcon_Open(object? sender, EventArgs e)
    {
        // The menu's Open item calls _show directly, unlike the left-click path.
        _show();
    }

    private void NotifyIcon_Exit(object? sender, EventArgs e)
    {
        _exitDelegate();
    }

    /// <summary>
    /// Builds a new menu rather than patching the old one, so the headers are read again from
    /// Resources.Common and the font reference is set again. The old menu's handlers are released
    /// first.
    /// </summary>
    internal void RefreshContextMenu()
    {
        DisposeContextMenu(_notifyIcon.ContextMenu!);
        _notifyIcon.ContextMenu = CreateContextMenu();
        UpdateConfigMenu(_notifyIcon.ContextMenu);
    }
}

static class TrayIconColorResolver
{
    public static System.Drawing.Color Resolve(Windows.UI.ViewManagement.UISettings uiSettings, bool syncTrayIconColorWithWindows, System.Windows.Media.Color selectedTrayIconColor)
    {
        // Takes a non-nullable selected color, so the white fallback is never used here; the
        // result is converted for System.Drawing.
        return Resolve(uiSettings, syncTrayIconColorWithWindows, selectedTrayIconColor, System.Windows.Media.Colors.White).ToDrawingColor();
    }

    public static System.Windows.Media.Color Resolve(Windows.UI.ViewManagement.UISettings uiSettings, bool syncTrayIconColorWithWindows, System.Windows.Media.Color? selectedTrayIconColor, System.Windows.Media.Color fallbackColor)
    {
        // When syncing, a dark Windows background gives a white icon and a light one gives black,
        // keeping the icon readable. Otherwise the selected color is used, or the fallback when it
        // is null.
        if (syncTrayIconColorWithWindows)
        {
            var c = uiSettings.GetColorValue(Windows.UI.ViewManagement.UIColorType.Background);
            // The Windows.UI color is copied channel by channel into a WPF color because
            // ColorAssist takes a WPF color.
            return MaterialDesignColors.ColorManipulation.ColorAssist.IsDarkColor(
                System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B))
                ? System.Windows.Media.Colors.White
                : System.Windows.Media.Colors.Black;
        }

        return selectedTrayIconColor ?? fallbackColor;
    }
}

static class TrayIconFormatting
{
    public const int MaxNotifyIconTextLength = 127;
    /// <summary>
    /// Only the first of these characters matters. For example, "3.5 GHz" gives "3", "62 °C" gives
    /// "62", and ".5" gives "-" because the stop character is at index 0.
    /// </summary>
    private static readonly char[] ValueStopCharacters = [' ', '.', ','];

    public static string GetIconTextFromDisplayName(string? displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            // Null, empty or whitespace-only names show "--", which is distinct from the single
            // "-" of a leading stop character.
            return "--";
        }

        var normalized = displayName.Trim();
        var stopIndex = normalized.IndexOfAny(ValueStopCharacters);
        if (stopIndex < 0)
        {
            return normalized;
        }

        return stopIndex == 0 ? "-" : normalized[..stopIndex];
    }

    public static string GetIconValueText(float? value)
    {
        if (!value.HasValue)
        {
            return "-";
        }

        // Truncation goes toward zero, and invariant culture keeps the text free of
        // culture-specific formatting. For example, 45.9 gives "45", -3.7 gives "-3", and null
        // gives "-".
        return Math.Truncate(value.Value).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static Guid CreateStableId(string? sensorIdentifier = null)
    {
        var discriminator = string.IsNullOrEmpty(sensorIdentifier) ? "Main" : $"Sensor.{sensorIdentifier}";
        var input = $"FanControl.TrayIcon.{discriminator}";
        // MD5 serves only to turn the string into exactly 16 deterministic bytes, the length the
        // Guid constructor requires. A null or empty identifier maps to the "Main" id.
        using var md5 = MD5.Create();
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
    }

    public static void SetNotifyIconText(Win32NotifyIcon notifyIcon, string text)
    {
        // Longer text is cut to its first 127 UTF-16 code units. For example, a 200-character
        // tooltip keeps characters 0 to 126.
        notifyIcon.SetText(text.Length <= MaxNotifyIconTextLength
            ? text
            : text[..MaxNotifyIconTextLength]);
    }
}
